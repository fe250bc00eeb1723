/*
 * Entries are identified by Uid alone: Equals and GetHashCode compare only Uid, while ToString
 * shows Name. Equals(object) also requires the exact same runtime type, so a subclass instance
 * never equals a plain entry with the same Uid.
 */
namespace ObvoTor.BL.Models
{
    public class EvernoteEntry
    {
        protected bool Equals(EvernoteEntry other)
        {
            return string.Equals(Uid, other.Uid);
        }

        public override int GetHashCode()
        {
            // A null Uid hashes to 0, which fits string.Equals treating two null Uids as equal.
            return Uid == null ? 0 : Uid.GetHashCode();
        }

        public EvernoteEntry(string name, string uid)
        {
            Name = name;
            Uid = uid;
        }

        public string Name { get; set; }
        public string Uid { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if(ReferenceEquals(this, obj))
            {
                return true;
            }
            if(obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((EvernoteEntry)obj);
        }

    }
}
