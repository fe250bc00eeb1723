using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ObvoTor.Common
{
    /// <summary>
    /// Sends one request per connection to a named pipe on this machine and reads one reply. A
    /// message is its UTF-8 bytes preceded by their length as a 4-byte little-endian integer.
    /// Both events are raised on the caller's thread before Send returns.
    /// </summary>
    public class NamedPipeClient
    {
        public delegate void ResponseHandle(string response);
        public delegate void ErrorHandle(string error);

        public event ResponseHandle Response;
        public event ErrorHandle Error;

        private readonly string _pipeName;
        private readonly int _timeout;

        public NamedPipeClient(string pipeName, int timeoutMs)
        {
            _pipeName = pipeName;
            _timeout = timeoutMs;
        }

        public void Send(string request)
        {
            Send(new MemoryStream(Encoding.UTF8.GetBytes(request)));
        }

        /// <summary>
        /// Sends the stream's bytes from its current position on.
        /// </summary>
        public void Send(Stream request)
        {
            string response;
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    pipe.Connect(_timeout);

                    var body = new MemoryStream();
                    request.CopyTo(body);
                    WriteMessage(pipe, body.ToArray());

                    response = Encoding.UTF8.GetString(ReadMessage(pipe));
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error("NamedPipeClient.Send error", ex);
                if (Error != null)
                    Error(ex.Message);
                return;
            }

            if (Response != null)
                Response(response);
        }

        private static void WriteMessage(Stream pipe, byte[] data)
        {
            pipe.Write(BitConverter.GetBytes(data.Length), 0, 4);
            pipe.Write(data, 0, data.Length);
            pipe.Flush();
        }

        private static byte[] ReadMessage(Stream pipe)
        {
            int length = BitConverter.ToInt32(ReadExactly(pipe, 4), 0);
            return ReadExactly(pipe, length);
        }

        private static byte[] ReadExactly(Stream pipe, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = pipe.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("The pipe closed before the whole reply was read.");
                read += n;
            }
            return buffer;
        }
    }
}
