/*
 * Part of SmtpSender that handles socket input and output and a recipient test. WriteBytesAsync
 * writes bytes to the socket's output stream under a timeout, optionally linked to the instance
 * cancellation token. Outside of data transmission, it also records what was written in the
 * conversation and the log. ReadUntilAsync gathers chunks from ReadBufferAsync until the text ends
 * with a terminator. TestRecipientsCoreAsync checks the server settings, then connects, runs
 * SendRawDataAsync and quits. Two small holder classes forward to WriteBytesAsync through a method
 * that takes a token.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;


namespace CalsaFen
{
    /// <summary>
    /// A converted class implement ISmtpClientClass
    /// </summary>
    internal sealed partial class SmtpSender : ISmtpClientClass
    {
        /// <summary>
        /// Write a block of data to socket
        /// </summary>
        /// <param name="data">Contains the data to be written</param>
        /// <returns>Task</returns>
        private async Task WriteBytesAsync(byte[] data)
        {
            // Null or empty data returns at once, without touching the socket and without logging
            // anything.
            if (data == null || data.Length == 0)
            {
                return;
            }

            DataWriter writer = new DataWriter();
            writer.WriteBytes(data);

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            uint bytesWritten = 0;
            try
            {
                // The timeout is given in seconds and converted to milliseconds, so a
                // timeoutSeconds of 30 cancels the write after 30000 ms.
                cancellationTokenSource.CancelAfter(this.timeoutSeconds * 1000);
                // With no instance token, only the timeout source governs the write. Otherwise a
                // linked source cancels when either the instance token or the timeout fires.
                if (this.cancellationToken == System.Threading.CancellationToken.None)
                {
                    bytesWritten = await this.socket.OutputStream.WriteAsync(writer.DetachBuffer()).AsTask(cancellationTokenSource.Token);
                }
                else
                {
                    CancellationTokenSource linkedTokenSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, cancellationTokenSource.Token);
                    bytesWritten = await this.socket.OutputStream.WriteAsync(writer.DetachBuffer()).AsTask(linkedTokenSource.Token);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // The two causes are told apart by checking the timeout source. If it fired, the
                // error is a timeout; otherwise the cancellation came from the instance token.
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    throw new System.Exception(ResourceStrings.LookupString("@Timeout", 58441));
                }
                else
                {
                    throw new System.Exception(ResourceStrings.LookupString("@Cancel", 63099));
                }
            }

            // A write that reports zero bytes is treated as a failure.
            if (bytesWritten == 0)
            {
                throw new System.Exception(ResourceStrings.LookupString("@WriteNetworkStreamFailed", 58396));
            }

            // While isSendingData is set, the written bytes are not decoded into the conversation
            // or passed to AppendLogAsync.
            if (!this.isSendingData)
            {
                string str = Encoding.UTF8.GetString(data, 0, data.Length);
                this.smtpConversation.Append(str);
                await this.AppendLogAsync(str);
            }
        }

        /// <summary>
        /// Read response till the end-of-data row
        /// </summary>
        /// <param name="terminator">the end-of-data mark</param>
        /// <returns>Task of string</returns>
        private async Task<string> ReadUntilAsync(string terminator)
        {
            StringBuilder sb = new StringBuilder();
            // The loop exits only when the accumulated text ends with the terminator. No size
            // limit or separate timeout is applied here.
            while (true)
            {
                byte[] chunk = await this.ReadBufferAsync();
                string line = Encoding.UTF8.GetString(chunk, 0, chunk.Length);
                sb.Append(line);

                string received = sb.ToString();
                if (received.Length < terminator.Length)
                {
                    continue;
                }

                // The tail of the whole accumulated text is checked, not just the latest chunk. So
                // with the terminator "\r\n.\r\n", chunks ending in "\r\n." and then "\r\n" still
                // match after the second read.
                string strEnd = received.Substring(received.Length - terminator.Length);

                if (String.Compare(strEnd, terminator) == 0)
                {
                    break;
                }
            }

            return sb.ToString();
        }

        private class SmtpResponse
        {
            public string Code;
            public string Text;

            public SmtpResponse()
            {
                this.Code = "";
                this.Text = "";
            }
        }

        private async Task TestRecipientsCoreAsync(SmtpServerConfig server, MailMessage message)
        {
            try
            {
                // A null server falls back to SMTP, so the protocol checks pass and the
                // server-address check below raises its error.
                ServerProtocol proto = ServerProtocol.SMTP;

                if (server != null)
                {
                    proto = server.Protocol;
                }

                // Both Exchange protocols append the error text to the conversation before
                // throwing, so it can be read there too.
                if (proto == ServerProtocol.ExchangeEWS)
                {
                    this.smtpConversation.Append(ResourceStrings.LookupString("@UseConnectMethod", 62267));
                    throw new System.Exception(ResourceStrings.LookupString("@UseConnectMethod", 62267));
                }

                if (proto == ServerProtocol.ExchangeWebDav)
                {
                    this.smtpConversation.Append(ResourceStrings.LookupString("@UseConnectMethod", 62602));
                    throw new System.Exception(ResourceStrings.LookupString("@UseConnectMethod", 62602));
                }

                if (server == null || server.Server.Length == 0)
                {
                    this.smtpConversation.Append(ResourceStrings.LookupString("@ServerAddressisRequired", 62389));
                    throw new System.Exception(ResourceStrings.LookupString("@ServerAddressisRequired", 62389));
                }

                await this.ConnectAsyncInner(server);

                // The envelope sender is ReturnPath, unless its address is empty, in which case
                // From is used instead.
                await this.SendRawDataAsync(null, (message.ReturnPath.Address.Length == 0) ? message.From : message.ReturnPath, message.Recipients);

                await this.QuitCoreAsync();
            }
            catch (Exception oe)
            {
                // Every failure, including the validation errors above, is stored in
                // lastErrorMessage before being rethrown. QuitCoreAsync is skipped when an earlier
                // step throws.
                this.lastErrorMessage = oe.Message;
                throw oe;
            }
        }

        /// <summary>
        /// Encodes Body as UTF-8 and writes it with WriteBytesAsync. The token argument is not
        /// used.
        /// </summary>
        private sealed class SendTextState
        {
            public SmtpSender Client;
            public string Body;

            public Task SendTextAsync(CancellationToken token)
            {
                byte[] data = Encoding.UTF8.GetBytes(this.Body);
                return this.Client.WriteBytesAsync(data);
            }
        }

        /// <summary>
        /// Writes Data unchanged with WriteBytesAsync. The token argument is not used.
        /// </summary>
        private sealed class ByteSender
        {
            public SmtpSender Client;
            public byte[] Data;

            public Task SendBytesAsync(CancellationToken token)
            {
                return this.Client.WriteBytesAsync(this.Data);
            }
        }
    }
}
