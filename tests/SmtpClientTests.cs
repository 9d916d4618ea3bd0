/*
 * Exercises the public SmtpClient over real sockets. Raw sends go through the Server from
 * SmtpStandIn in plain, STARTTLS and direct TLS modes, and further tests cover recipient refusals,
 * live session commands, and connection and timeout failures. Sign-in steps and reply parsing use
 * ScriptedPeer, a one-connection peer scripted per test. Each test checks what the server
 * received, along with the client's SmtpConversation, LastErrorMessage and events. StartAsync
 * points WINRT_TRUSTED_CERTS, a process-wide setting, at the certificate of the server it starts,
 * replacing any earlier value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CalsaFen;
using SmtpStandIn;
using Xunit;

namespace CalsaFen.Tests
{
    /// <summary>
    /// Raw sends and session control: the public SmtpClient against the SMTP stand-in (stubs/SmtpStandIn) and, for
    /// what the stand-in lacks, against a scripted peer. One class, so that the tests, which point
    /// WINRT_TRUSTED_CERTS at each stand-in's certificate, run one after another.
    /// </summary>
    public class SmtpClientTests
    {
        /// <summary>
        /// About 2000 lines with non-ASCII letters in UTF-8, long enough to span many writes, so
        /// the Sent count and the byte-for-byte comparison cover a long stream.
        /// </summary>
        static readonly byte[] Message = Encoding.UTF8.GetBytes(
            "From: Ann <ann@example.com>\r\nTo: bob@example.com\r\nSubject: raw\r\n\r\n" +
            string.Join("\r\n", Enumerable.Range(0, 2000).Select(i => "line " + i + " äö")) + "\r\n");

        static async Task<Server> StartAsync(Security security, string user = null)
        {
            // A password is set only when a user is given. AllowAuthWithoutTls lets the plain row
            // sign in.
            Server server = new Server { Security = security, User = user, Password = user == null ? null : "secret", AllowAuthWithoutTls = true };
            await server.StartAsync();
            Environment.SetEnvironmentVariable("WINRT_TRUSTED_CERTS", server.CertificateFile);
            return server;
        }

        [Theory]
        [InlineData(Security.Plain, ConnectionMode.ConnectNormal, AuthMethod.AuthLogin, false)]
        [InlineData(Security.StartTls, ConnectionMode.ConnectSTARTTLS, AuthMethod.AuthPlain, false)]
        [InlineData(Security.DirectTls, ConnectionMode.ConnectDirectSSL, AuthMethod.AuthAuto, true)]
        public async Task SendsRawBytesThatArriveAsSent(Security security, ConnectionMode mode, AuthMethod auth, bool pipelining)
        {
            using Server stand = await StartAsync(security, "user");
            string log = "smtp-client-" + Guid.NewGuid().ToString("N") + ".log";
            SmtpClient client = new SmtpClient { LogFileName = "ms-appdata:///temp/" + log };
            List<string> events = new List<string>();
            client.Connected += (s, e) => events.Add(e.Status);
            client.Securing += (s, e) => events.Add(e.Status);
            client.Authorized += (s, e) => events.Add(e.Status);
            client.Disconnecting += (s, e) => events.Add(e.Status);
            int sent = 0;
            client.SendingDataStream += (s, e) => sent = e.Sent;
            SmtpServer server = new SmtpServer("localhost", stand.BoundPort) { ConnectType = mode, AuthType = auth, User = "user", Password = "secret", PIPELINING = pipelining };

            // The display name in the recipient list is dropped from the envelope, so the server
            // sees bare addresses.
            await client.SendRawMailAsync(server, Message, new MailAddress("ann@example.com"), new AddressCollection("bob@example.com, Carl <carl@example.org>"));

            ReceivedMessage got = Assert.Single(stand.Messages);
            Assert.Equal(Message, got.Data);
            Assert.Equal("ann@example.com", got.From);
            Assert.Equal(new[] { "bob@example.com", "carl@example.org" }, got.To);
            Assert.Equal(security != Security.Plain, client.IsSSLConnection);
            Assert.Equal(Message.Length, sent);
            // Securing is raised only when TLS is set up, and the Disconnecting status text
            // carries a trailing " ...".
            Assert.Equal(security == Security.Plain ? new[] { "Connected", "Authorized", "Disconnecting ..." }
                : new[] { "Connected", "Securing ...", "Authorized", "Disconnecting ..." }, events);
            string conversation = client.SmtpConversation;
            // AuthAuto on the direct TLS row also expects AUTH LOGIN here, since only AuthPlain
            // expects PLAIN.
            Assert.Contains(auth == AuthMethod.AuthPlain ? "AUTH PLAIN\r\n" : "AUTH LOGIN\r\n", conversation);
            // The STARTTLS command followed by a 2xx reply appears only in the StartTls row.
            Assert.Equal(security == Security.StartTls, conversation.Contains("STARTTLS\r\n2"));
            // With PIPELINING the envelope goes out in one run and the replies are read after it.
            Assert.Equal(pipelining, conversation.Contains("MAIL FROM:<ann@example.com>\r\nRCPT TO:<bob@example.com>\r\nRCPT TO:<carl@example.org>\r\nDATA\r\n"));
            // The data stream is logged as its byte count, not its content.
            Assert.Contains("[Data Stream: " + Message.Length + "]\r\n", conversation);
            log = Path.Combine(Windows.Storage.ApplicationData.Current.TemporaryFolder.Path, log);
            Assert.Contains(conversation, File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public async Task RefusedRecipientRaisesRcptToErrorAndFollowsRcptToErrorContinue()
        {
            using Server stand = await StartAsync(Security.Plain);
            stand.RefusedRecipients.Add("bad@example.com");
            SmtpServer server = new SmtpServer("127.0.0.1", stand.BoundPort);
            AddressCollection to = new AddressCollection("bad@example.com, bob@example.com");
            SmtpClient client = new SmtpClient();
            List<string> refused = new List<string>();
            // The handler reads through get_ accessors and calls put_SendNext(true), so the send
            // goes on with the remaining recipients after the refusal.
            client.RcptToError += (s, e) => { refused.Add(e.get_Rcpt() + " " + e.get_Error()); e.put_SendNext(true); };

            await client.SendRawMailAsync(server, Message, new MailAddress("ann@example.com"), to);
            Assert.Equal(new[] { "bob@example.com" }, Assert.Single(stand.Messages).To);
            Assert.StartsWith("bad@example.com 550", Assert.Single(refused));
            // The refused address is listed in RecipientsFailed, and only bob receives the
            // message.
            Assert.Equal("bad@example.com", Assert.Single(client.RecipientsFailed).ToString());

            // Without a handler RcptToErrorContinue decides; false stops the send at the refusal.
            SmtpClient strict = new SmtpClient { RcptToErrorContinue = false };
            // The exception carries the reply code and the exact RCPT command it answered, and its
            // message is kept in LastErrorMessage.
            SmtpException error = await Assert.ThrowsAsync<SmtpException>(() => strict.SendRawMailAsync(server, Message, new MailAddress("ann@example.com"), to).AsTask());
            Assert.Equal("550", error.ErrorCode);
            Assert.Equal("RCPT TO:<bad@example.com>\r\n", error.Command);
            Assert.Equal(error.Message, strict.LastErrorMessage);
            strict.RcptToErrorContinue = true;
            await strict.SendRawMailAsync(server, Message, new MailAddress("ann@example.com"), to);
            Assert.Equal(2, stand.Messages.Count);
        }

        [Fact]
        public async Task ControlsALiveSession()
        {
            using Server stand = await StartAsync(Security.Plain);
            SmtpServer server = new SmtpServer("127.0.0.1", stand.BoundPort);
            SmtpClient client = new SmtpClient();
            // ConnectAsync leaves an open session. RSET and QuitAsync's "Quit" each appear in the
            // conversation followed by their replies, and a Reset after Quit fails because the
            // session has ended.
            await client.ConnectAsync(server);
            await client.ResetAsync();
            Assert.Matches("RSET\r\n250 ", client.SmtpConversation);
            await client.QuitAsync();
            Assert.Matches("Quit\r\n221 ", client.SmtpConversation);
            await Assert.ThrowsAnyAsync<Exception>(() => client.ResetAsync().AsTask());

            // Close and Shutdown drop the connection at once: the peer reads the end of the stream.
            foreach (Action<SmtpClient> end in new Action<SmtpClient>[] { c => c.Close(), c => c.Shutdown() })
            {
                using ScriptedPeer peer = new ScriptedPeer(line => "250 ok\r\n");
                SmtpClient session = new SmtpClient();
                await session.ConnectAsync(new SmtpServer("127.0.0.1", peer.Port));
                end(session);
                // Done completes when the peer reads end of stream; WaitAsync throws if that takes
                // more than 5 seconds.
                await peer.Done.WaitAsync(TimeSpan.FromSeconds(5));
                // The only line the client sent before dropping the connection begins with HELO,
                // not EHLO.
                Assert.Equal("HELO", peer.Received.ToString().Substring(0, 4));
            }
        }

        [Fact]
        public async Task AbsentOrSilentServerEndsInTheClientsError()
        {
            // Binding port 0 and stopping at once gives a port with nothing listening, so the
            // connect is refused.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            SmtpClient client = new SmtpClient();
            Exception refused = await Assert.ThrowsAnyAsync<Exception>(() => client.ConnectAsync(new SmtpServer("127.0.0.1", port)).AsTask());
            Assert.Equal(refused.Message, client.LastErrorMessage);
            // The failure text is also appended to the conversation, ending in CRLF.
            Assert.EndsWith(refused.Message + "\r\n", client.SmtpConversation);

            // A server that accepts and never greets: the read gives up after Timeout seconds.
            using ScriptedPeer silent = new ScriptedPeer(line => null, greeting: null);
            client.Timeout = 1;
            DateTime start = DateTime.UtcNow;
            Exception timeout = await Assert.ThrowsAnyAsync<Exception>(() => client.ConnectAsync(new SmtpServer("127.0.0.1", silent.Port)).AsTask());
            // Timeout is in seconds, so with 1 the elapsed time must fall between 0.9 and 5
            // seconds.
            Assert.InRange((DateTime.UtcNow - start).TotalSeconds, 0.9, 5);
            Assert.StartsWith("A connection attempt failed because the connected party did not properly respond", timeout.Message);
        }

        [Fact]
        public async Task SignsInWithCramMd5AndXOAuth2()
        {
            // The expected CRAM-MD5 answer is base64 of the user, a space and the lowercase hex
            // HMAC-MD5 of the challenge, keyed with the password. The XOAUTH2 answer is base64 of
            // user= and auth=Bearer with the token, each followed by a 0x01 byte, with one more
            // 0x01 at the end.
            byte[] challenge = Encoding.ASCII.GetBytes("<1896.697170952@peer.example>");
            string digest = Convert.ToHexString(HMACMD5.HashData(Encoding.UTF8.GetBytes("secret"), challenge)).ToLowerInvariant();
            string cram = Convert.ToBase64String(Encoding.UTF8.GetBytes("user " + digest));
            string bearer = Convert.ToBase64String(Encoding.UTF8.GetBytes("user=user\u0001auth=Bearer token-1\u0001\u0001"));
            // Facing a server that offers CRAM-MD5 and PLAIN, AuthAuto must pick CRAM-MD5. XOAUTH2
            // is asked for directly, with the token as the password.
            foreach ((AuthMethod auth, string mechanism, string expected) in new[] { (AuthMethod.AuthAuto, "CRAM-MD5", cram), (AuthMethod.XOAUTH2, "XOAUTH2", bearer) })
            {
                using ScriptedPeer peer = new ScriptedPeer(line =>
                    line.StartsWith("EHLO") ? "250-peer\r\n250 AUTH " + mechanism + " PLAIN\r\n"
                    : line == "AUTH CRAM-MD5\r\n" ? "334 " + Convert.ToBase64String(challenge) + "\r\n"
                    : line == expected + "\r\n" || line == "AUTH XOAUTH2 " + expected + "\r\n" ? "235 accepted\r\n"
                    : line.StartsWith("AUTH") || line.Contains("=") ? "535 refused\r\n"
                    : StandardReply(line));
                // The peer accepts only the expected answer, either as a line of its own or on the
                // AUTH XOAUTH2 line. Any other AUTH line, or any line containing '=', gets 535, so
                // a wrong answer fails the send.
                SmtpServer server = new SmtpServer("127.0.0.1", peer.Port) { AuthType = auth, User = "user", Password = auth == AuthMethod.XOAUTH2 ? "token-1" : "secret" };
                await new SmtpClient().SendRawMailAsync(server, Message, new MailAddress("ann@example.com"), new AddressCollection("bob@example.com"));
                await peer.Done.WaitAsync(TimeSpan.FromSeconds(5));
                // The answer directly followed by MAIL FROM shows that sign-in succeeded before
                // the envelope was sent.
                Assert.Contains(expected + "\r\nMAIL FROM:<ann@example.com>\r\n", peer.Received.ToString());
            }
        }

        /// <summary>
        /// Replies split over several writes and lines are read as one reply; a 4xx/5xx reply at any
        /// step ends the send in an SmtpException with that code and the command it answered.
        /// </summary>
        [Theory]
        [InlineData("", "554", "")]
        [InlineData("HELO", "501", "")]
        [InlineData("MAIL", "451", "MAIL FROM:<ann@example.com>\r\n")]
        [InlineData("RCPT", "550", "RCPT TO:<bob@example.com>\r\n")]
        [InlineData("DATA", "554", "DATA\r\n")]
        [InlineData(".", "452", "[Data Stream: ")]
        [InlineData(null, null, null)]
        public async Task ParsesRepliesAndStopsAtAFailedStep(string step, string code, string command)
        {
            // Each refusal is a two-line reply sent in two writes, for example "451-first
            // line\r\n" then "451 refused\r\n". The empty step refuses in the greeting, "."
            // refuses after the data terminator, and null refuses nothing.
            string refusal = code + "-first line\r\n|" + code + " refused\r\n";
            using ScriptedPeer peer = new ScriptedPeer(line => step != null && step.Length > 0 && line.StartsWith(step) ? refusal : StandardReply(line),
                greeting: step == "" ? refusal : "220-peer\r\n|220 ready\r\n");
            SmtpClient client = new SmtpClient();
            // No sender or recipients are given, so the envelope comes from the From and To
            // headers of Message.
            Task send = client.SendRawMailAsync(new SmtpServer("127.0.0.1", peer.Port), Message, null, null).AsTask();
            if (step == null)
            {
                await send;
                Assert.Contains("RCPT TO:<bob@example.com>\r\n250-accepted\r\n250 ok\r\n", client.SmtpConversation);
                // The peer's Data holds the message plus five bytes, the length of the CRLF.CRLF
                // terminator it waits for.
                Assert.Equal(Message.Length + 5, peer.Data.Length);
                return;
            }
            SmtpException error = await Assert.ThrowsAsync<SmtpException>(() => send);
            Assert.Equal(code, error.ErrorCode);
            // For the "." step, the command is the data stream's log text, so only its start is
            // compared.
            Assert.StartsWith(command, error.Command);
            Assert.EndsWith(code + " refused\r\n", error.Message);
        }

        static string StandardReply(string line)
        {
            // RCPT gets a two-line reply in two writes, so every successful run also covers split
            // replies.
            return line.StartsWith("DATA") ? "354 go on\r\n"
                : line.StartsWith("Quit") ? "221 bye\r\n"
                : line.StartsWith("RCPT") ? "250-accepted\r\n|250 ok\r\n"
                : "250 ok\r\n";
        }

        /// <summary>
        /// A one-connection SMTP peer on 127.0.0.1 playing a fixed dialogue: answer maps each line the
        /// client sends to the reply ("|" splits it into separate writes; null answers nothing).
        /// Received holds the client's lines, Data the DATA bytes with the terminator.
        /// </summary>
        sealed class ScriptedPeer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly StringBuilder Received = new StringBuilder();
            public byte[] Data = new byte[0];
            public readonly Task Done;
            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public ScriptedPeer(Func<string, string> answer, string greeting = "220 peer\r\n")
            {
                listener.Start();
                // Accepts exactly one connection, and Done ends when the client closes it.
                Done = Task.Run(async () =>
                {
                    using TcpClient connection = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = connection.GetStream();
                    await WriteAsync(stream, greeting);
                    MemoryStream line = new MemoryStream();
                    MemoryStream data = null;
                    int b;
                    // Reads one byte at a time. In line mode, bytes gather until '\n' and the line
                    // is answered. Once a DATA line gets a 3xx reply, bytes go to data until the
                    // last five are CRLF.CRLF; answer(".") then replies, and line mode resumes.
                    while ((b = stream.ReadByte()) != -1)
                    {
                        (data ?? line).WriteByte((byte)b);
                        if (data != null)
                        {
                            if (data.Length >= 5 && Encoding.ASCII.GetString(data.ToArray(), (int)data.Length - 5, 5) == "\r\n.\r\n")
                            {
                                Data = data.ToArray();
                                data = null;
                                await WriteAsync(stream, answer("."));
                            }
                            continue;
                        }
                        if (b != '\n') continue;
                        // Received gets each command line with its CRLF; the data bytes are never
                        // added to it.
                        string text = Encoding.UTF8.GetString(line.ToArray());
                        line.SetLength(0);
                        Received.Append(text);
                        string reply = answer(text);
                        if (text.StartsWith("DATA") && reply.StartsWith("3")) data = new MemoryStream();
                        await WriteAsync(stream, reply);
                    }
                });
            }

            static async Task WriteAsync(NetworkStream stream, string reply)
            {
                // A null reply writes nothing, which gives a silent peer. Each '|' part is written
                // separately with a 20 ms pause, so the client sees the reply in pieces.
                if (reply == null) return;
                foreach (string part in reply.Split('|'))
                {
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(part));
                    await Task.Delay(20);
                }
            }

            public void Dispose() { listener.Stop(); }
        }
    }
}
