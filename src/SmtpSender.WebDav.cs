using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen 
{
    internal sealed partial class SmtpSender : ISmtpClientClass
    {
        /// <summary>
        /// Posts the message to a drafts-folder URL built from a copy of the server config. If the
        /// server answers 440, it renews the session and posts once more.
        /// </summary>
        private async Task SaveMessageBase(SmtpServerConfig server, byte[] array)
        {
            String alias = null;
            String statusUrl = null;
            int indexAt = -1;
            this.cookies = null;
            this.currentSmtpServer = server.Copy();
            alias = this.currentSmtpServer.Alias;
            if (alias.Length == 0)
            {
                alias = this.currentSmtpServer.User;
            }
            indexAt = alias.IndexOf("@");
            if (indexAt != -1)
            {
                alias = alias.Substring(indexAt + 1);
            }
            String _emailId = String.Empty;
            MailStyle _emailCategoryIndex = default(MailStyle);
            Int64 _lastTimeTicks = DateTime.Now.Ticks;

            _emailId = ContentLoader.GenerateMessageId(_emailId, _emailCategoryIndex, _lastTimeTicks, this.messageIdCounter++);
            // The counter is used before it is incremented and is reset once it passes 90, so the
            // values handed out cycle from 0 to 90.
            if (this.messageIdCounter > 90)
                this.messageIdCounter = 0;

            // Drops the leading character of the generated id and trims its tail, leaving the text
            // used as the .eml file name.
            _emailId = _emailId.Substring(1);
            // remove @Server
            indexAt = _emailId.LastIndexOf('@');
            if (indexAt != -1)
            {
                _emailId = _emailId.Substring(0, indexAt - 1);
            }
            else
            {
                _emailId = _emailId.Substring(0, _emailId.Length - 1);
            }

            String _serverName = this.currentSmtpServer.Server;
            String _draftsFolder = server.Drafts;
            if (_draftsFolder.Length == 0)
            {
                _draftsFolder = "Drafts";
            }

            // A server value with no '/' is treated as a bare host and expanded to
            // host/Mail/alias/drafts/id.eml. A value that contains '/' is used as given.
            if (_serverName.IndexOf("/") == -1)
            {
                _serverName = _serverName + "/Mail/" + alias + "/" + _draftsFolder + "/" 
                              + _emailId + ".eml";
            }

            if (String.Compare(_serverName, 0, "http", 0, "http".Length) != 0)
            {
                // Only ConnectSSLAuto gets https. Every other connect type gets http when no
                // scheme is present.
                if (this.currentSmtpServer.ConnectType == ConnectionType.ConnectSSLAuto)
                {
                    _serverName = "https://" + _serverName;
                }
                else
                {
                    _serverName = "http://" + _serverName;
                }
            }

            statusUrl = _serverName;   

            // When "/alias/" appears in the URL, the status URL keeps everything up to and
            // including that segment and then appends MailBoxStatus. Otherwise it stays equal to
            // the message URL.
            indexAt = _serverName.IndexOf("/" + alias + "/");
            if (indexAt != -1)
            {
                statusUrl = _serverName.Substring(0, indexAt + alias.Length + 2);
                statusUrl += "/MailBoxStatus";
            }

            // The transcript and failure list are reset so the log covers only this save.
            this.smtpConversation.Remove(0, this.smtpConversation.Length);
            this.lastCommand = "";
            this.recipientsFailed.Clear();

            this.smtpConversation.Append("POST ");
            this.smtpConversation.Append(this.currentSmtpServer.ToConversationString());
            this.smtpConversation.Append("\r\n");

            await this.AppendLogAsync(this.smtpConversation.ToString());

            // Content-Type: message/rfc822
            this.smtpConversation.Append("Content-Type: " + "message/rfc822");
            await this.AppendLogAsync("Content-Type: " + "message/rfc822");
            this.smtpConversation.Append(_serverName);
            this.smtpConversation.Append("\r\n");
            await this.AppendLogAsync(_serverName);

            // EndHeader
            await this.AppendLogAsync("\r\n");

            // Taken once before posting. Delegates are immutable, so both success paths notify the
            // same set of subscribers.
            EventHandler<SmtpStatusEventArgs> handlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>
                .GetOrCreateEventRegistrationTokenTable(ref this.disconnectingHandlers).InvocationList;

            try
            {
                await this.PostMessageAsync(_serverName, this.currentSmtpServer.User, this.currentSmtpServer.Password, array, statusUrl);
                if (handlers != null)
                {
                    SmtpStatusEventArgs e = new SmtpStatusEventArgs();
                    e.Status = "eas.sent";
                    handlers(this, e);
                }
                return;
            }
            catch (System.Net.WebException ex2)
            {
                // Only a 440 response falls through to the retry below. A missing response or any
                // other status is rethrown.
                System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)ex2.Response;
                if (httpResponse == null)
                {
                    throw ex2;
                }
                else if ((int)httpResponse.StatusCode != 440)
                {
                    throw ex2;
                }
            }

            // re-try if 440 timeout error
            await this.RenewSessionAsync(server, _serverName);
            // This is the only retry. A failure here propagates without another renewal.
            await this.PostMessageAsync(_serverName, this.currentSmtpServer.User, this.currentSmtpServer.Password, array, statusUrl);

            if (handlers != null)
            {
                SmtpStatusEventArgs e = new SmtpStatusEventArgs();
                e.Status = "eas.sent";
                handlers(this, e);
            }
        }

        /// <summary>
        /// Reads the stream to its end into a growing buffer. Each read gets its own timeout of
        /// timeoutSeconds.
        /// </summary>
        private async Task<byte[]> ReadAllBytesAsync(Stream stream, int expectedLength)
        {
            int chunkSize = 8192;
            if (expectedLength <= 0)
            {
                expectedLength = chunkSize * 2;
            }

            // With expectedLength 0, capacity starts at 16384 + 8192 = 24576. The buffer grows
            // once fewer than a full chunk of free bytes remains, so each ReadAsync always has
            // room for 8192 bytes.
            int capacity = expectedLength + chunkSize;
            byte[] buffer = new byte[capacity + 1];
            int bytesRead = 0;
            int totalRead = 0;

            while (true)
            {
                CancellationTokenSource timeoutSource = new CancellationTokenSource();
                try
                {
                    timeoutSource.CancelAfter(this.timeoutSeconds * 1000);
                    if (this.cancellationToken == CancellationToken.None)
                    {
                        bytesRead = await stream.ReadAsync(buffer, totalRead, chunkSize, timeoutSource.Token);
                    }
                    else
                    {
                        CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, timeoutSource.Token);
                        bytesRead = await stream.ReadAsync(buffer, totalRead, chunkSize, linkedSource.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    // If the local timer fired, the read timed out. Otherwise the external token
                    // cancelled it.
                    if (timeoutSource.IsCancellationRequested)
                    {
                        throw new Exception("P307 ReadAsync timeout");
                    }
                    throw new Exception("P309 ReadAsync is cancelled by external cancellation request");
                }

                if (bytesRead <= 0)
                {
                    break;
                }

                totalRead += bytesRead;
                if (capacity > chunkSize + totalRead)
                {
                    continue;
                }

                // Capacity doubles below 1 MiB and then grows by 1 MiB steps, which limits
                // over-allocation for large responses.
                if (capacity < 1048576)
                {
                    capacity = capacity * 2 + chunkSize;
                }
                else
                {
                    capacity = capacity + 1048576 + chunkSize;
                }

                byte[] grown = new byte[capacity];
                Buffer.BlockCopy(buffer, 0, grown, 0, totalRead);
                buffer = grown;
            }

            // Trims the result to the exact length read. An empty stream yields a zero-length
            // array.
            byte[] result = new byte[totalRead];
            Buffer.BlockCopy(buffer, 0, result, 0, totalRead);
            return result;
        }
    }
}
