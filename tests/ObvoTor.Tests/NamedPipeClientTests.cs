/*
 * Exercises NamedPipeClient against an in-process pipe server and with no server at all. The
 * server task reads a 4-byte length prefix, then that many request bytes, and answers with a reply
 * framed the same way. The first test checks that the request arrives intact as UTF-8 and the
 * reply comes back through Response. The second expects only Error when nothing answers within the
 * timeout.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using ObvoTor.Common;
using Xunit;

namespace ObvoTor.Tests
{
    public class NamedPipeClientTests
    {
        [Fact]
        public void SendWritesFramedRequestAndRaisesResponse()
        {
            // A fresh GUID per run keeps parallel or leftover tests from meeting on the same pipe.
            string pipeName = "obvotor_test_" + Guid.NewGuid().ToString("N");
            byte[] received = null;
            var server = Task.Run(() =>
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
                {
                    pipe.WaitForConnection();
                    var length = new byte[4];
                    Read(pipe, length);
                    // BitConverter decodes the prefix in the machine's native byte order, so
                    // client and server must agree on that order.
                    received = new byte[BitConverter.ToInt32(length, 0)];
                    Read(pipe, received);

                    byte[] reply = Encoding.UTF8.GetBytes("<enclipper_response request=\"add_note\"/>");
                    pipe.Write(BitConverter.GetBytes(reply.Length), 0, 4);
                    pipe.Write(reply, 0, reply.Length);
                    pipe.Flush();
                }
            });

            var client = new NamedPipeClient(pipeName, 5000);
            string response = null, error = null;
            client.Response += r => response = r;
            client.Error += e => error = e;
            // The é is one character but two UTF-8 bytes, so the prefix must count bytes, not
            // characters.
            client.Send("<enclipper_request request=\"get_version\" note=\"\u00e9\" />");
            Assert.True(server.Wait(5000));

            Assert.Null(error);
            Assert.Equal("<enclipper_response request=\"add_note\"/>", response);
            Assert.Equal("<enclipper_request request=\"get_version\" note=\"\u00e9\" />", Encoding.UTF8.GetString(received));
        }

        [Fact]
        public void SendRaisesErrorWhenNoServerAnswersInTime()
        {
            var client = new NamedPipeClient("obvotor_test_" + Guid.NewGuid().ToString("N"), 200);
            string response = null, error = null;
            client.Response += r => response = r;
            client.Error += e => error = e;

            client.Send("<enclipper_request request=\"get_version\" />");

            Assert.Null(response);
            Assert.NotNull(error);
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked for, so this loops until the buffer is
        /// full.
        /// </summary>
        private static void Read(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
                read += stream.Read(buffer, read, buffer.Length - read);
        }
    }
}
