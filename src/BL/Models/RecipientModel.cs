using System;
using ObvoTor.Common;

namespace ObvoTor.BL.Models
{
    /// <summary>
    /// Recipient name and address, normalised to SMTP where possible, with a display form built
    /// from both.
    /// </summary>
    public class RecipientModel
    {
        private string _name;
        public string Name
        {
            get { return _name; }
        }

        private string _address;
        public string Address {
            get { return _address; }
        }

        private string _formattedName;
        public string FormattedName {
            get { return _formattedName; }
        }

        public RecipientModel(string name, string address)
        {
            _name = name;
            _address = address;
            FormatName();
        }

// ReSharper disable once SuggestBaseTypeForParameter
        public RecipientModel(Microsoft.Office.Interop.Outlook.Recipient recipient)
        {
            try
            {
                // Reads the SMTP address MAPI property; when reading it throws, the recipient's
                // own Address is used instead.
                _address = ((string)recipient.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E"));
            }
            catch (Exception ex)
            {
                LogWrapper.Error("RecipientModel Recipient constructor error", ex);
                _address = recipient.Address;
            }
            _name = recipient.Name;
            FormatName();
        }
        
        private void FormatName()
        {
            // With neither name nor address the recipient is taken to be the current user.
            if (string.IsNullOrEmpty(_address) && string.IsNullOrEmpty(_name))
            {
                _address = ClipperConnect.GetCurrentUser();
            }

            if(MAPIHelper.IsExchangeAddress(_address))
            {
                _address = MAPIHelper.ExchangeToSMTP(_address);
            }
            
            // A missing name falls back to the address, so FormattedName always has a name part.
            if(string.IsNullOrEmpty(_name))
            {
                _name = _address;
            }
            _formattedName = OLStringFormatHelper.FormatNameWithAdress(_name, _address);
        }

        #region Equals, GetHashCode, ToString

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is RecipientModel && Equals((RecipientModel) obj);
        }

        /// <summary>
        /// Matches on address or on name, both ignoring case, so two entries with different
        /// addresses but the same name are equal.
        /// </summary>
        public bool Equals(RecipientModel other)
        {
// ReSharper disable MergeConditionalExpression
            return string.Equals(_address, other.Address, StringComparison.OrdinalIgnoreCase) || string.Equals(_name, other.Name, StringComparison.OrdinalIgnoreCase);
// ReSharper restore MergeConditionalExpression
        }

        public override int GetHashCode()
        {
            // Equal recipients may share only their name or only their address, in any case, so
            // they can only be kept together by one hash for all.
            return 0;
        }

        public override string ToString()
        {
            return FormattedName;
        }

        #endregion

    }
}
