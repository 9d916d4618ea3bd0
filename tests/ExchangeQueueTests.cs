/*
 * Drives SmtpClient.SendRawMailAsync with the Exchange EWS and WebDAV protocols against a local
 * HttpPeer, which records each request and answers it with the next reply from its list. It also
 * reads the queue settings header through reflection. The assertions check the recorded request
 * lines and bodies, so the paths, SOAP elements and folded header fields in the expected strings
 * are what is tested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CalsaFen;
using Xunit;

namespace CalsaFen.Tests
{
    /// <summary>
    /// The Exchange paths of a send, which a raw send reaches without a SmtpMail, against an HTTP peer
    /// on this machine that records each request and answers with the given replies; and the
    /// settings header the HTTP queue posts.
    /// </summary>
    public class ExchangeQueueTests
    {
        /// <summary>
        /// The port comes from a TcpListener opened on port 0, for which the system assigns a free
        /// port, and closed before HttpListener binds that port.
        /// </summary>
        private sealed class HttpPeer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly int Port;

            public HttpPeer(params string[] replies)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                listener.Start();
                // The loop serves one request per reply, in order, and accepts no more after the
                // last. Each request is stored as method, path and Destination header, then a
                // newline and the body. The lock is taken because this loop runs on a different
                // thread from the test.
                Task.Run(async () =>
                {
                    foreach (string reply in replies)
                    {
                        HttpListenerContext context = await listener.GetContextAsync();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Requests)
                        {
                            Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Destination"] + "\n" + body);
                        }
                        byte[] data = Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() { listener.Close(); }
        }

        private static readonly byte[] Message = Encoding.ASCII.GetBytes("From: ann@example.com\r\nTo: bob@example.com\r\nSubject: s\r\n\r\nbody\r\n");

        /// <summary>
        /// Builds a SOAP CreateItemResponse with the given ResponseCode and a fixed MessageText of
        /// "denied".
        /// </summary>
        private static string EwsReply(string code)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><m:CreateItemResponse xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\">" +
                "<m:ResponseMessages><m:CreateItemResponseMessage><m:ResponseCode>" + code + "</m:ResponseCode><m:MessageText>denied</m:MessageText>" +
                "</m:CreateItemResponseMessage></m:ResponseMessages></m:CreateItemResponse></s:Body></s:Envelope>";
        }

        [Fact]
        public async Task RawSendOverEwsPostsCreateItemToTheServiceAddress()
        {
            using HttpPeer peer = new HttpPeer(EwsReply("NoError"), EwsReply("ErrorAccessDenied"));
            // A server name without "/" gets the service path, and http for a normal connection.
            SmtpServer server = new SmtpServer("127.0.0.1:" + peer.Port) { Protocol = ServerProtocol.ExchangeEWS, User = "ann", Password = "secret" };
            SmtpClient client = new SmtpClient();

            await client.SendRawMailAsync(server, Message, new MailAddress("ann@example.com"), new AddressCollection("bob@example.com"));
            // The NoError reply lets the send succeed after one POST, which carries the whole
            // message base64-encoded inside MimeContent.
            string request = Assert.Single(peer.Requests);
            Assert.StartsWith("POST /ews/exchange.asmx", request);
            Assert.Contains("<CreateItem MessageDisposition=\"SendAndSaveCopy\"", request);
            Assert.Contains("<t:MimeContent CharacterSet=\"utf-8\" >\r\n" + Convert.ToBase64String(Message) + "</t:MimeContent>", request);

            // The second reply, ErrorAccessDenied, ends the send in an SmtpException whose
            // ErrorCode is the response code and whose Message is the MessageText. A null sender
            // and a null recipient list are accepted.
            SmtpException refused = await Assert.ThrowsAsync<SmtpException>(async () => await client.SendRawMailAsync(server, Message, null, null));
            Assert.Equal("ErrorAccessDenied", refused.ErrorCode);
            Assert.Equal("denied", refused.Message);
        }

        [Fact]
        public async Task RawSendOverWebDavPutsTheMessageInDraftsAndMovesIt()
        {
            using HttpPeer peer = new HttpPeer("", "");
            // The domain part of CORP\ann is left out of the mailbox path, which uses only ann, as
            // the paths asserted below show.
            SmtpServer server = new SmtpServer("127.0.0.1:" + peer.Port) { Protocol = ServerProtocol.ExchangeWebDav, User = "CORP\\ann", Password = "secret" };

            await new SmtpClient().SendRawMailAsync(server, Message, null, null);
            Assert.Equal(2, peer.Requests.Count);
            // The first request PUTs the raw message as an .eml file in the drafts folder. The
            // second MOVEs it, with the Destination header naming the submission folder under the
            // same mailbox on the same host and port.
            Assert.Matches(@"^PUT /exchange/ann/drafts/[^/]+\.eml \n" + Encoding.ASCII.GetString(Message), peer.Requests[0]);
            Assert.StartsWith("MOVE /exchange/ann/drafts/", peer.Requests[1]);
            Assert.Contains(" http://127.0.0.1:" + peer.Port + "/exchange/ann/##DavMailSubmissionURI##/", peer.Requests[1]);
        }

        [Fact]
        public void QueuePayloadCarriesTheServerSettings()
        {
            SmtpServer server = new SmtpServer("mail.example.com", 587) { User = "ann", Password = "pw", ConnectType = ConnectionMode.ConnectSTARTTLS, AuthType = AuthMethod.AuthLogin, HeloDomain = "me" };
            // BuildSettingsHeader is a non-public static method of SmtpClientCore, so the test
            // looks it up by name and invokes it with the server's Settings.
            MethodInfo build = typeof(SmtpClient).Assembly.GetType("CalsaFen.SmtpClientCore").GetMethod("BuildSettingsHeader", BindingFlags.NonPublic | BindingFlags.Static);
            string header = Encoding.UTF8.GetString((byte[])build.Invoke(null, new object[] { server.Settings }));
            // Each setting is written as name="value"; and folded onto a CRLF-tab continuation
            // line. Enum settings appear as numbers, here STARTTLS as 2 and AuthLogin as 1. The
            // unset sender is empty.
            Assert.StartsWith("X-Delivery-Server:;host=\"mail.example.com\";\r\n\tport=\"587\";\r\n\tuser=\"ann\";\r\n\tpassword=\"pw\";\r\n\tmailfrom=\"\";\r\n\thelodomain=\"me\";\r\n\tehlo=\"0\";\r\n\tconnectType=\"2\";\r\n\tauthType=\"1\";", header);
            // The default protocol appears as 0, the unset alias is empty, and drafts keeps its
            // default folder name.
            Assert.EndsWith("protocol=\"0\";\r\n\talias=\"\";\r\n\tdrafts=\"drafts\";\r\n", header);
        }
    }
}
