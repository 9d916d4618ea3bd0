/*
 * Handles an SMTP session's raw socket traffic: opening the connection, writing bytes, reading
 * server replies and streaming message data in chunks. ConnectServerAsync resets per-session state
 * and creates the socket, so it must run before the other methods, which all use that socket.
 * SendDataAsync cuts its input into pieces and hands each one to WriteBufferAsync, while
 * ReadResponseAsync gathers reply lines until the final line of a reply arrives. Every network
 * wait is bounded by timeout seconds and, when cancellationToken is set, also by that token. The
 * isSendingData flag keeps message bytes out of the conversation log and turns on the end marker
 * and progress events.
 */
namespace CalsaFen
{
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Networking;
    using Windows.Networking.Sockets;
    using Windows.Storage.Streams;

    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Opens a new connection, logging each stage to smtpConversation and the log, and raises
        /// Connected only after the connect succeeds.
        /// </summary>
        private async Task ConnectServerAsync(string hostname, int port)
        {
            // Close runs before the reset so that the conversation text, last command and failed
            // recipients all start empty for the new session.
            this.Close();
            this.smtpConversation.Remove(0, this.smtpConversation.Length);
            this.lastCommand = "";
            this.recipientsFailed.Clear();

            this.smtpConversation.Append("Resolving server ...\r\n");
            this.smtpConversation.Append(this.currentSmtpServer.ToConversationString());
            this.smtpConversation.Append("\r\n");
            // Sends everything gathered so far as one log entry.
            await this.AppendLogAsync(this.smtpConversation.ToString());

            try
            {
                string log = string.Format("Create socket stream ...\r\n");
                this.smtpConversation.Append(log);
                await this.AppendLogAsync(log);
                this.socket = new StreamSocket();
            }
            catch (Exception ep)
            {
                string log = string.Format("{0}\r\n", ep.Message);
                this.smtpConversation.Append(log);
                // The exception message stays in the conversation text before the exception goes
                // back to the caller.
                throw ep;
            }

            // This source is kept apart from the caller's token so the catch below can tell a
            // timeout from a caller cancel; timeout is in seconds, so a value of 30 gives 30000
            // ms.
            CancellationTokenSource connectCancellation = new CancellationTokenSource();
            try
            {
                this.smtpConversation.Append("Start to connecting ... \r\n");
                await this.AppendLogAsync("Start to connecting ... \r\n");

                { string log = String.Format("{0}, {1}\r\n", hostname, port);
                    this.smtpConversation.Append(log);
                    await this.AppendLogAsync(log); }

                connectCancellation.CancelAfter(this.timeout * 1000);
                HostName serverHost = new HostName(hostname);

                // With no caller token only the timer can stop the connect; otherwise the linked
                // source stops it when either the timer or the caller fires.
                if (this.cancellationToken == CancellationToken.None)
                    await this.socket.ConnectAsync(serverHost, String.Format("{0}", port)).AsTask(connectCancellation.Token);
                else
                {
                    CancellationTokenSource linkedCts =
                        CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, connectCancellation.Token);
                    await this.socket.ConnectAsync(serverHost, String.Format("{0}", port)).AsTask(linkedCts.Token);
                }

                this.smtpConversation.Append("Connected\r\n\r\n");
                await this.AppendLogAsync("Connected\r\n\r\n");
            }
            catch (TaskCanceledException)
            {
                // If the local timer fired, the failure is reported as a timeout; any other cancel
                // came from the caller's token.
                if (connectCancellation.IsCancellationRequested)
                {
                    throw new System.Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }

                throw new System.Exception("Operation was cancelled!");
            }
            catch (Exception ep)
            {
                string log = string.Format("{0}\r\n", ep.Message);
                this.smtpConversation.Append(log);
                throw ep;
            }

            // Check connection event listener and fire the notification if any
            EventHandler<SmtpStatusEventArgs> handler =
                EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._Connected).InvocationList;

            // The invocation list is null when no one has subscribed, so the event is raised only
            // if it has listeners.
            if (null != handler)
            {
                SmtpStatusEventArgs args = new SmtpStatusEventArgs();
                args.Status = "Connected";
                handler(this, args);
            }
        }

        /// <summary>
        /// Sends one buffer in a single write, with the same timeout and cancel rules as the
        /// connect.
        /// </summary>
        private async Task WriteBufferAsync(byte[] buffer)
        {
            // A null or empty buffer sends nothing and logs nothing.
            if (buffer == null || buffer.Length == 0)
                return;

            DataWriter writer = new DataWriter();
            writer.WriteBytes(buffer);

            CancellationTokenSource sendCancellation = new CancellationTokenSource();
            uint sentBytes = 0;

            // Every pass either throws or reaches the break, so the body runs once.
            while (true)
            {
                try
                {
                    sendCancellation.CancelAfter(this.timeout * 1000);

                    if (this.cancellationToken == CancellationToken.None)
                        sentBytes = await this.socket.OutputStream.WriteAsync(writer.DetachBuffer()).AsTask(sendCancellation.Token);
                    else
                    {
                        CancellationTokenSource linkedCts =
                            CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, sendCancellation.Token);

                        sentBytes = await this.socket.OutputStream.WriteAsync(writer.DetachBuffer()).AsTask(linkedCts.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    if (sendCancellation.IsCancellationRequested)
                    {
                        throw new System.Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    }

                    throw new System.Exception("Operation was cancelled!");
                }

                // A write that reports zero bytes is treated as a closed connection.
                if (sentBytes == 0)
                {
                    throw new System.Exception("An existing connection was forcibly closed by the remote host. (Exception from HRESULT: 0x80072746)");
                }

                // The raw bytes go into the conversation log only when isSendingData is false, so
                // data sent while it is set stays out of the log.
                if (!this.isSendingData)
                {
                    // The whole buffer is decoded as UTF-8 for the log, not only the sentBytes
                    // part.
                    string text = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    this.smtpConversation.Append(text);
                    await this.AppendLogAsync(text);
                }
                break;
            }
        }

        /// <summary>
        /// Reads until a complete SMTP reply arrives and returns its code, with the full reply text
        /// in Text.
        /// </summary>
        private async Task<SmtpResponse> ReadResponseAsync()
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();

            while (true)
            {
                string response = "";

                // Each read adds to sb, and the whole accumulated text is split and scanned again
                // from the start.
                response = await this.ReadTextAsync("\n");

                sb.Append(response);

                string strLines = sb.ToString();
                string[] lines = strLines.Split("\n".ToCharArray());
                if (lines.Length > 0)
                {
                    for (i = 0; i < lines.Length; i++)
                    {
                        string line = lines[i].Trim("\r\n".ToCharArray());
                        if (line.Length == 0)
                            continue;

                        // The code ends at the first dash or space, so for "250-SIZE 100" sep is
                        // 3, pointing at the dash.
                        int sep = line.IndexOfAny("- ".ToCharArray());

                        // A non-empty line with neither a dash nor a space ends the read with code
                        // 500 and all text read so far.
                        if (sep == -1)
                        {
                            SmtpResponse sr = new SmtpResponse();
                            sr.Code = "500";
                            sr.Text = strLines;
                            return sr;
                        }

                        // A dash after the code marks a continuation line, so scanning goes on;
                        // with "250-A" then "250 OK", only the second line returns, giving code
                        // "250".
                        if (line[sep] != ' ')
                            continue;

                        string code = line.Substring(0, sep);

                        SmtpResponse result = new SmtpResponse();
                        // A line that starts with a space has an empty code and is reported as
                        // 500.
                        if (code.Length == 0)
                            result.Code = "500";
                        else
                            result.Code = code;

                        // Text carries every line received, continuation lines included.
                        result.Text = strLines;

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Sends buffer in chunks of at most SO_MAX_MSG_SIZE bytes; with a chunk size of 4096 and
        /// 10000 bytes, the chunks are 4096, 4096 and 1808.
        /// </summary>
        async private Task SendDataAsync(byte[] buffer)
        {
            int offset = 0;
            int remain = buffer.Length;
            int size = SO_MAX_MSG_SIZE;
            int thisSize = 0;

            while (remain > 0)
            {
                byte[] alldataBuffer = null;

                if (remain > size)
                    thisSize = size;
                else
                    thisSize = remain;

                // The end-of-data marker "\r\n.\r\n" is added only when isSendingData is set and
                // this is the last chunk; otherwise the buffer goes out exactly as given.
                if (this.isSendingData && remain <= thisSize)
                {
                    // These bytes are CR, LF, '.', CR, LF.
                    byte[] appendBuffer = { 13, 10, 46, 13, 10 };

                    // Append "\r\n.\r\n" at the end of the buffer
                    alldataBuffer = new byte[thisSize + 5];
                    System.Buffer.BlockCopy(buffer, offset, alldataBuffer, 0, thisSize);
                    System.Buffer.BlockCopy(appendBuffer, 0, alldataBuffer, thisSize, appendBuffer.Length);

                    await WriteBufferAsync(alldataBuffer);

                    // Both counters drop by the marker's 5 bytes as well, so remain goes below
                    // zero and the loop ends after this last chunk.
                    offset = offset + alldataBuffer.Length;
                    remain = remain - alldataBuffer.Length;

                    // The marker is logged here because WriteBufferAsync keeps data bytes out of
                    // the log while isSendingData is set.
                    this.smtpConversation.Append("\r\n.\r\n");
                    await this.AppendLogAsync("\r\n.\r\n");

                }
                else
                {
                    alldataBuffer = new byte[thisSize];
                    System.Buffer.BlockCopy(buffer, offset, alldataBuffer, 0, thisSize);
                    await WriteBufferAsync(alldataBuffer);
                    offset = offset + thisSize;
                    remain = remain - thisSize;
                }

                // Progress event that reports the sent size
                if (true == this.isSendingData)
                {
                    // Progress counts body bytes only, without the 5 marker bytes, and is capped
                    // at bytesTotal so Sent never goes above Total.
                    this.bytesSent += thisSize;
                    if (this.bytesSent >= this.bytesTotal)
                    {
                        this.bytesSent = this.bytesTotal;
                    }
                    // Check progress event listener and fire the notification if any
                    EventHandler<SmtpDataStreamEventArgs> handler =
                        EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this._SendingDataStream).InvocationList;

                    if (null != handler)
                    {
                        SmtpDataStreamEventArgs args = new SmtpDataStreamEventArgs();
                        // Sent and Total are the running totals for the whole message, not the
                        // size of this chunk.
                        args.Sent = this.bytesSent;
                        args.Total = this.bytesTotal;
                        handler(this, args);
                    }
                }
            }// End of while (remain > 0)
        }
    }
}
