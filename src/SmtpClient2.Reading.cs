/*
 * Reads raw bytes from a stream or the socket, joins socket chunks into text replies, runs
 * CRAM-MD5 login, and wraps mail sends so that errors are recorded and delivery-notification
 * settings are put back. ReadTextAsync calls ReadDataAsync repeatedly until the reply ends with
 * the terminator. Each read is bounded by a timer of this.timeout seconds, linked with the shared
 * cancellationToken field when one is set. The two state classes clear lastErrorMessage and store
 * the token before starting their send, so every read in that send sees the caller's token.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Reads the stream to its end into a growing buffer and returns an exact-length copy of
        /// the bytes received.
        /// </summary>
        private async Task<byte[]> ReadStreamAsync(Stream stream, int bufferSize)
        {
            const int fixedBufferSize = 8192;

            // A zero or negative bufferSize falls back to 16384 bytes.
            if (bufferSize <= 0)
                bufferSize = 2 * fixedBufferSize;

            int size = bufferSize + fixedBufferSize;
            byte[] buffer = new byte[size + 1];

            int read = 0;
            int currentOffset = 0;

            while (true)
            {
                // A new timer is made for each read, so the timeout limits each single read rather
                // than the whole transfer.
                CancellationTokenSource cts = new CancellationTokenSource();

                try
                {
                    cts.CancelAfter(this.timeout * 1000);

                    if (this.cancellationToken == CancellationToken.None)
                    {
                        read = await stream.ReadAsync(buffer, currentOffset, fixedBufferSize, cts.Token);
                    }
                    else
                    {
                        CancellationTokenSource cts1 = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, cts.Token);
                        read = await stream.ReadAsync(buffer, currentOffset, fixedBufferSize, cts1.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    // If the timer fired, the timeout message is thrown; otherwise the caller's
                    // token caused the cancel.
                    if (cts.IsCancellationRequested)
                        throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    throw new Exception("Operation was cancelled!");
                }

                // A read of zero bytes means the stream has ended.
                if (read <= 0)
                    break;

                currentOffset += read;

                // Growth happens only when 8192 or fewer free bytes remain, so the next 8192-byte
                // read always fits. For example, with the default size of 24576, 16384 bytes read
                // gives 24576 > 24576, which is false, so the buffer grows to 57344.
                if (size > fixedBufferSize + currentOffset)
                    continue;

                // Below 1 MiB the size roughly doubles; above it the size grows by 1 MiB plus 8192
                // each time.
                if (size < 1024 * 1024)
                    size = size * 2 + fixedBufferSize;
                else
                    size += (1024 * 1024) + fixedBufferSize;
                byte[] temp = new byte[size];
                System.Buffer.BlockCopy(buffer, 0, temp, 0, currentOffset);
                buffer = temp;
            }

            byte[] returnBuffer1 = new byte[currentOffset];

            Buffer.BlockCopy(buffer, 0, returnBuffer1, 0, currentOffset);
            return returnBuffer1;
        }

        /// <summary>
        /// Sends the encoded message from ReturnPath, or from From when the ReturnPath address is
        /// empty, after putting the message's delivery notification on the current server.
        /// </summary>
        internal async Task SendMailCoreAsync(MailMessageImpl mail)
        {
            DsnNotifyOptions tempNotify = DsnNotifyOptions.None;

            if (currentSmtpServer != null)
            {
                //if the delivery notify is already set by API, 
                //the delivery notify params in e-mail will not work
                //we must overwrite it.
                tempNotify = currentSmtpServer.DeliveryNotification;
                // The server's own setting is saved in tempNotify so the finally block can restore
                // it whether the send succeeds or fails.
                currentSmtpServer.DeliveryNotification = (DsnNotifyOptions)mail.DeliveryNotification;
            }

            try
            {
                await SendCommonAsync(mail.EncodedContent, mail.ReturnPath.Address.Length == 0 ? mail.From : mail.ReturnPath, mail.Recipients);
            }
            catch (System.Exception ep)
            {
                // The message is kept in lastErrorMessage before the exception is rethrown.
                lastErrorMessage = ep.Message;
                throw ep;
            }
            finally
            {
                if (currentSmtpServer != null)
                {
                    currentSmtpServer.DeliveryNotification = tempNotify;
                }
            }
        }

        /// <summary>
        /// Holds the client and message so that a send can be started from a delegate that takes
        /// only a CancellationToken.
        /// </summary>
        private sealed class SendClosure
        {
            internal SmtpClient2 Owner;
            internal MailMessageImpl Message;

            public Task SendAsync(CancellationToken token)
            {
                Owner.lastErrorMessage = "";
                Owner.cancellationToken = token;
                return Owner.SendMailCoreAsync(Message);
            }
        }

        /// <summary>
        /// Holds the server, message and remote-queue details so that the post can be started from
        /// a delegate that takes only a CancellationToken.
        /// </summary>
        private sealed class PostToRemoteQueueState
        {
            internal SmtpClient2 Owner;
            internal SmtpServer2 Server;
            internal MailMessageImpl Message;
            internal string Instance;
            internal string Url;
            internal string User;
            internal string Password;

            public Task SendWithCredentialsAsync(CancellationToken token)
            {
                Owner.lastErrorMessage = "";
                Owner.cancellationToken = token;
                return Owner.PostToRemoteQueueCoreAsync(Server, Message, Instance, Url, User, Password);
            }
        }

        /// <summary>
        /// A parsed server reply; both parts start as empty strings.
        /// </summary>
        private class SmtpResponse
        {
            public string Code = "";
            public string Text = "";
        }

        /// <summary>
        /// Performs CRAM-MD5: it sends AUTH, decodes the base64 challenge, signs it with HMAC-MD5
        /// keyed by the UTF-8 password, and sends the base64 of the user name and the hex digest.
        /// </summary>
        private async Task AuthenticateCramMd5Async(string user, string password)
        {
            lastCommand = "AUTH CRAM-MD5\r\n";
            await this.SendTextAsync(lastCommand);

            SmtpResponse response = await this.ReadResponseAsync();
            // Only 2xx and 3xx reply codes let the login go on.
            if (response.Code[0] != '3' && response.Code[0] != '2')
                throw new SmtpException(response.Code, response.Text) { Conversation = (smtpConversation).ToString(), Server = (currentSmtpServer).Copy(), Command = lastCommand };
            // The challenge is everything after the first space in Text, trimmed of spaces and
            // line breaks; a reply with no space throws.
            int pos = response.Text.IndexOf(' ');
            if (pos == -1)
                throw new SmtpException(response.Code, response.Text) { Conversation = (smtpConversation).ToString(), Server = (currentSmtpServer).Copy(), Command = lastCommand };
            string challenge = response.Text.Substring(pos + 1).Trim(" \r\n".ToCharArray());
            byte[] bChallenge = Convert.FromBase64String(challenge);

            byte[] cKey = Encoding.UTF8.GetBytes(password);

            // An HMAC-MD5 digest is 16 bytes long.
            byte[] hash = new byte[16];
            ComputeHmacMd5(bChallenge, cKey, hash);

            // Gives 32 lowercase hex characters, two for each digest byte.
            StringBuilder digestHex = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                digestHex.Append(hash[i].ToString("x2"));

            string answer = String.Format("{0} {1}", user, digestHex.ToString());
            byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
            lastCommand = String.Format("{0}\r\n", Convert.ToBase64String(answerBytes));
            await this.SendTextAsync(lastCommand);

            // The server's reply to the answer decides whether the login succeeded.
            response = await this.ReadResponseAsync();
            if (response.Code[0] != '3' && response.Code[0] != '2')
                throw new SmtpException(response.Code, response.Text) { Conversation = (smtpConversation).ToString(), Server = (currentSmtpServer).Copy(), Command = lastCommand };
        }

        /// <summary>
        /// Reads one chunk of up to 8192 bytes from the socket and records it in the conversation
        /// log.
        /// </summary>
        private async Task<byte[]> ReadDataAsync()
        {
            DataReader reader = new DataReader(socket.InputStream);

            // With Partial, LoadAsync completes as soon as some data arrives, without waiting for
            // all 8192 bytes.
            reader.InputStreamOptions = InputStreamOptions.Partial;

            uint read = 0;

            byte[] buffer = null;

            CancellationTokenSource cts = new CancellationTokenSource();

            try
            {
                cts.CancelAfter(this.timeout * 1000);

                if (this.cancellationToken == CancellationToken.None)
                {
                    read = await reader.LoadAsync(8192).AsTask(cts.Token);
                }
                else
                {
                    CancellationTokenSource cts1 = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, cts.Token);
                    read = await reader.LoadAsync(8192).AsTask(cts1.Token);
                }
            }
            catch (TaskCanceledException)
            {
                if (cts.Token.IsCancellationRequested)
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                throw new Exception("Operation was cancelled!");
            }

            // Loading zero bytes is treated as the remote host closing the connection.
            if (read == 0)
                throw new Exception("An existing connection was forcibly closed by the remote host. (Exception from HRESULT: 0x80072746)");

            buffer = new byte[read];
            reader.ReadBytes(buffer);
            // Detaching lets the next call open a new DataReader on the same socket input stream
            // without this reader closing it.
            reader.DetachStream();

            // Every chunk is logged to the conversation and passed to AppendLogAsync
            // before it is returned.
            string readString = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            smtpConversation.Append(readString);
            await AppendLogAsync(readString);

            return buffer;
        }

        /// <summary>
        /// Gathers chunks until the accumulated text ends with terminator and returns all of it.
        /// </summary>
        private async Task<string> ReadTextAsync(string terminator)
        {
            StringBuilder responseBuilder = new StringBuilder();
            string tail;

            while (true)
            {
                byte[] buffer = await this.ReadDataAsync();
                string readString = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                responseBuilder.Append(readString);

                // The terminator is checked against everything received so far, so it counts
                // when it ends the reply and the reply is longer than it.
                string received = responseBuilder.ToString();
                if (received.Length <= terminator.Length)
                    continue;

                tail = received.Substring(received.Length - terminator.Length);
                // With terminator "\r\n", the text "250 OK\r\n" has 8 characters, more than 2, and
                // ends in "\r\n", so reading stops; the text "\r\n" on its own would keep reading.
                if (String.Compare(tail, terminator) != 0)
                    continue;

                break;
            }

            return responseBuilder.ToString();
        }
    }
}
