using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace ObvoTor.Common
{
    /// <summary>
    /// Holds an item's inspector while its Word editor is read. Dispose closes the inspector
    /// without saving only when the program opened it (disposeInspector); an inspector the user
    /// has open stays open. Either way the reference is released.
    /// </summary>
    public class OutlookInspectorWrapper : IDisposable
    {
        private Inspector _inspector;
        private readonly bool _disposeInspector;

        public OutlookInspectorWrapper(Inspector inspector, bool disposeInspector)
        {
            _inspector = inspector;
            _disposeInspector = disposeInspector;
        }

        public Word.Document GetWordDocument()
        {
            return _inspector.WordEditor as Word.Document;
        }

        public void Dispose()
        {
            if (_inspector == null)
                return;

            if (_disposeInspector)
            {
                _inspector.Close(OlInspectorClose.olDiscard);
            }

            if (Marshal.IsComObject(_inspector))
            {
                Marshal.ReleaseComObject(_inspector);
            }
            _inspector = null;
        }
    }
}
