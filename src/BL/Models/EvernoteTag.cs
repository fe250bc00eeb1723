/*
 * An entry that also records its parent notebook UID, where a null parent is stored as an empty
 * string so the property never returns null.
 */
namespace ObvoTor.BL.Models
{
    public class EvernoteTag : EvernoteEntry
    {
        private readonly string _parentNotebookUID;

        public EvernoteTag(string name, string uid, string parentNotebookUID) : base(name, uid)
        {
            _parentNotebookUID = parentNotebookUID?? "";
        }

        public string ParentNotebookUID
        {
            get { return _parentNotebookUID; }
        }
    }
}
