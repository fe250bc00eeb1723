/*
 * Builds the one-element XML request strings that the connector writes to the clipper pipe. Each
 * method returns a fixed string, except the linked-notebook tag request, which embeds a uid
 * supplied by the caller.
 */
namespace ObvoTor.BL
{
    public class EvernoteRequest
    {
        public enum NotebookType
        {
            Personal,
            Business,
            Linked
        }

        public static string GetNotebooksRequest(NotebookType type)
        {
            switch (type)
            {
                case NotebookType.Personal:
                    return "<enclipper_request request=\"get_notebooks\" type=\"personal\" />";
                case NotebookType.Business:
                    return "<enclipper_request request=\"get_notebooks\" type=\"business\" />";
                case NotebookType.Linked:
                    return "<enclipper_request request=\"get_notebooks\" type=\"linked\" />";
                // Reached only by a value outside the three named members, such as a cast integer;
                // the request then has no type attribute.
                default:
                    return "<enclipper_request request=\"get_notebooks\" />";
            }
        }

        public static string GetTagsRequest()
        {            
            return "<enclipper_request request=\"get_tags\" />";
        }

        public static string GetLinkedNotebookTagsRequest(string uid)
        {
            // Escapes the uid so that quotes, ampersands and angle brackets stay inside the
            // attribute value; for example, a"b becomes a&quot;b.
            return "<enclipper_request request=\"get_linked_notebook_tags\" uid=\""+System.Security.SecurityElement.Escape(uid)+"\" />";
        }

        public static string GetVersion()
        {
            return "<enclipper_request request=\"get_version\" />";
        }
    }
}
