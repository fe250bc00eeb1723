/*
 * Builds an add_note XML request from a note container, sends it over the connector's pipe, and
 * turns the connector's add-note reply or error event into a single SendFinished call. The
 * _awaitingReply flag ties the pieces together. SendNote sets it, Finish clears it and raises the
 * event only while it is set, and Cancel clears it so later replies are dropped. The constructor
 * subscribes to the connector's events and Dispose unsubscribes from them.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using ObvoTor.BL.Models;
using ObvoTor.Common;
using ObvoTor.UI;

namespace ObvoTor.BL.Senders
{
    /// <summary>
    /// Sends a note to the clipper as one add_note request over the connector's pipe. The reply,
    /// or an error, ends the send through SendFinished.
    /// </summary>
    public class PipeSender : INoteSender
    {
        private readonly EvernoteConnector _connector;
        /// <summary>
        /// Volatile, so a write on one thread is seen by reads on another; it is true only from
        /// SendNote until the first reply, error or Cancel.
        /// </summary>
        private volatile bool _awaitingReply;

        public event EventHandler<OperationCompletedEventArgs> SendFinished;

        public PipeSender(EvernoteConnector connector)
        {
            _connector = connector;
            _connector.GetAddNoteResponse += connector_GetAddNoteResponse;
            _connector.EventGetError += connector_EventGetError;
        }

        public void SendNote(ENoteContainer noteContainer, ClipInfoContainer data = null, bool silent = false)
        {
            // Set before sending, so a reply raised during SendOverPipe finds it set and completes
            // the send.
            _awaitingReply = true;
            using (var request = WriteRequest(noteContainer, data, silent))
            {
                _connector.SendOverPipe(request);
            }

            // The pipe exchange is synchronous, so a reply still awaited here means the clipper
            // could not be reached.
            if (_awaitingReply)
                Finish(false, LocalizationManager.GetLocalisationString("Str_ClipperNotFound"));
        }

        /// <summary>
        /// The reply to the request already sent, if any, is ignored.
        /// </summary>
        public void Cancel()
        {
            _awaitingReply = false;
        }

        public void Dispose()
        {
            _connector.GetAddNoteResponse -= connector_GetAddNoteResponse;
            _connector.EventGetError -= connector_EventGetError;
        }

        private void connector_GetAddNoteResponse()
        {
            Finish(true, string.Empty);
        }

        private void connector_EventGetError(EvernoteErrorInfoContainer error)
        {
            Finish(false, error.ToString());
        }

        private void Finish(bool success, string message)
        {
            // Only the first outcome counts. An error that follows a reply, or a reply that
            // arrives after Cancel, raises nothing.
            if (!_awaitingReply)
                return;
            _awaitingReply = false;

            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot lead to calling null.
            var handler = SendFinished;
            if (handler != null)
                handler(this, new OperationCompletedEventArgs(success, message));
        }

        private static MemoryStream WriteRequest(ENoteContainer note, ClipInfoContainer data, bool silent)
        {
            var stream = new MemoryStream();
            // Writes UTF-8 without a byte order mark or an XML declaration, so the request begins
            // directly with enclipper_request. Disposing the writer flushes the XML into the
            // stream and leaves the stream open.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("enclipper_request");
                writer.WriteAttributeString("request", "add_note");
                // The notebook attribute is left out when no notebook is chosen; the comment and
                // tag elements are left out when no clip data is given.
                if (data != null && data.Notebook != null)
                    writer.WriteAttributeString("notebook", data.Notebook.Uid);
                writer.WriteAttributeString("silent", silent ? "true" : "false");

                writer.WriteElementString("title", note.Title);
                writer.WriteElementString("author", note.Author);
                if (data != null)
                {
                    writer.WriteElementString("comment", data.Comment ?? string.Empty);
                    if (data.Tags != null)
                        foreach (string tag in data.Tags)
                            writer.WriteElementString("tag", tag);
                }
                writer.WriteElementString("content", note.Content);

                foreach (IResource resource in note.Resources)
                    WriteResource(writer, resource);
                foreach (IResource resource in note.ImageResources)
                    WriteResource(writer, resource);

                writer.WriteEndElement();
            }
            // Rewound so the pipe reads the request from its first byte.
            stream.Position = 0;
            return stream;
        }

        private static void WriteResource(XmlWriter writer, IResource resource)
        {
            // A resource without data still gets an element, with empty Base64 content.
            byte[] data = resource.GetData() ?? new byte[0];
            writer.WriteStartElement("resource");
            writer.WriteAttributeString("file_name", resource.GetFileName());
            writer.WriteAttributeString("mime", resource.GetDataType());
            writer.WriteAttributeString("hash", resource.HashCode);
            writer.WriteBase64(data, 0, data.Length);
            writer.WriteEndElement();
        }
    }
}
