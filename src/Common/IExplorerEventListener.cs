/*
 * Callbacks for an Outlook explorer that closes, passed as its holder, or that changes.
 */
using Microsoft.Office.Interop.Outlook;

namespace ObvoTor.Common
{
    public interface IExplorerEventListener
    {
        void OnClose(ExplorerHolder explorer);
        void OnChange(Explorer explorer);
    }
}
