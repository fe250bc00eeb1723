/*
 * Abstract base holding an item's subject, which is set at construction, and a settable body.
 */
namespace ObvoTor.BL.Models
{
    public abstract class ItemModel
    {
        protected ItemModel (string subject)
        {
            this.Subject = subject;
        }

        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
