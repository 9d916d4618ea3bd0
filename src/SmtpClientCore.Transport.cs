/*
 * Opens a Windows Runtime StreamSocket to an SMTP server, writes raw bytes to it and reads replies
 * back, recording the exchange in smtpConversation and through AppendLogAsync. ConnectAsync must
 * run first: it closes any earlier connection, clears per-attempt state and creates the socket
 * that the write and read methods then share. The connect, write and read calls are each bounded
 * by a timeout of timeoutSeconds, linked with the shared cancellationToken when one is set, and a
 * timeout and an outside cancel become exceptions with different messages. Replies are read up a
 * chain: ReadResponseBytesAsync loads one chunk, ReadLineAsync gathers chunks until one ends in a
 * terminator, and ReadResponseAsync turns the gathered text into a code and text.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace CalsaFen
{
    internal sealed partial class SmtpClientCore
    {
        /// <summary>
        /// Resets the log, last command and failed-recipient list before each attempt, so the
        /// conversation log only ever covers the current connection.
        /// </summary>
        private async Task ConnectAsync(string host, int port)
        {
            Close();
            // Removing the builder's whole length empties it in place.
            smtpConversation.Remove(0, smtpConversation.Length);
            lastCommand = "";
            recipientsFailed.Clear();
            smtpConversation.Append("Resolving server ...\r\n");
            smtpConversation.Append(currentServer.ToConversationString());
            smtpConversation.Append("\r\n");
            await AppendLogAsync(smtpConversation.ToString());

            try
            {
                // With no format arguments, string.Format returns the literal text unchanged.
                string statusMessage = string.Format("Create socket stream ...\r\n", new object[0]);
                smtpConversation.Append(statusMessage);
                await AppendLogAsync(statusMessage);
                socket = new StreamSocket();
            }
            catch (Exception ex)
            {
                string errorText = string.Format("{0}\r\n", ex.Message);
                // The error reaches the conversation builder but is not passed to AppendLogAsync
                // before it is rethrown.
                smtpConversation.Append(errorText);
                throw ex;
            }

            CancellationTokenSource timeoutSource = new CancellationTokenSource();
            try
            {
                smtpConversation.Append("Start to connecting ... \r\n");
                await AppendLogAsync("Start to connecting ... \r\n");

                string hostPortText = string.Format("{0}, {1}\r\n", host, port);
                smtpConversation.Append(hostPortText);
                await AppendLogAsync(hostPortText);

                // timeoutSeconds is multiplied by 1000 before CancelAfter; 30 gives a 30000 ms
                // limit.
                timeoutSource.CancelAfter(timeoutSeconds * 1000);
                HostName remoteHost = new HostName(host);
                // Without an outside token only the timeout applies; otherwise the linked source
                // cancels when either token fires.
                if (cancellationToken == CancellationToken.None)
                {
                    await socket.ConnectAsync(remoteHost, string.Format("{0}", port)).AsTask(timeoutSource.Token);
                }
                else
                {
                    CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                    await socket.ConnectAsync(remoteHost, string.Format("{0}", port)).AsTask(linkedSource.Token);
                }

                smtpConversation.Append("Connected\r\n\r\n");
                await AppendLogAsync("Connected\r\n\r\n");
            }
            catch (TaskCanceledException)
            {
                // If the timeout source fired, the timeout message is thrown; otherwise the cancel
                // came from cancellationToken.
                if (timeoutSource.IsCancellationRequested)
                {
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                throw new Exception("Operation was cancelled!");
            }
            catch (Exception ex)
            {
                string errorText = string.Format("{0}\r\n", ex.Message);
                smtpConversation.Append(errorText);
                throw ex;
            }

            // The Connected event fires only after a successful connect; the invocation list read
            // from the token table over connectedTokens is null when no handler is registered.
            EventHandler<StatusEventArgs> connectedHandlers = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref connectedTokens).InvocationList;
            if (connectedHandlers != null)
            {
                StatusEventArgs args = new StatusEventArgs();
                args.Status = "Connected";
                connectedHandlers(this, args);
            }
        }

        private async Task WriteBytesAsync(byte[] payload)
        {
            // A null or empty payload returns without touching the socket and logs nothing.
            if (payload == null || payload.Length == 0)
            {
                return;
            }

            DataWriter writer = new DataWriter();
            writer.WriteBytes(payload);
            CancellationTokenSource timeoutSource = new CancellationTokenSource();
            uint bytesWritten = 0;
            try
            {
                timeoutSource.CancelAfter(timeoutSeconds * 1000);
                if (cancellationToken == CancellationToken.None)
                {
                    bytesWritten = await socket.OutputStream.WriteAsync(writer.DetachBuffer()).AsTask(timeoutSource.Token);
                }
                else
                {
                    CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                    bytesWritten = await socket.OutputStream.WriteAsync(writer.DetachBuffer()).AsTask(linkedSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                if (timeoutSource.IsCancellationRequested)
                {
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                throw new Exception("Operation was cancelled!");
            }

            // A write that reports zero bytes sent is treated as the remote host closing the
            // connection.
            if (bytesWritten == 0)
            {
                throw new Exception("An existing connection was forcibly closed by the remote host. (Exception from HRESULT: 0x80072746)");
            }

            // The conversation log and AppendLogAsync get outgoing text only while isSendingData is
            // false; while it is set (the message body), writes are not recorded.
            if (isSendingData)
            {
                return;
            }

            string text = Encoding.UTF8.GetString(payload, 0, payload.Length);
            smtpConversation.Append(text);
            await AppendLogAsync(text);
        }

        private async Task<byte[]> ReadResponseBytesAsync()
        {
            // Each call builds a new reader, and Partial lets LoadAsync finish as soon as any data
            // arrives, up to 8192 bytes, instead of waiting for all 8192.
            DataReader reader = new DataReader(socket.InputStream);
            reader.InputStreamOptions = InputStreamOptions.Partial;
            uint byteCount = 0;
            byte[] buffer = null;
            CancellationTokenSource timeoutSource = new CancellationTokenSource();
            try
            {
                timeoutSource.CancelAfter(timeoutSeconds * 1000);
                if (cancellationToken == CancellationToken.None)
                {
                    byteCount = await reader.LoadAsync(8192u).AsTask(timeoutSource.Token);
                }
                else
                {
                    CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                    byteCount = await reader.LoadAsync(8192u).AsTask(linkedSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                if (timeoutSource.Token.IsCancellationRequested)
                {
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                throw new Exception("Operation was cancelled!");
            }

            // Zero bytes loaded means the peer closed its side of the stream.
            if (byteCount == 0)
            {
                throw new Exception("An existing connection was forcibly closed by the remote host. (Exception from HRESULT: 0x80072746)");
            }

            buffer = new byte[byteCount];
            reader.ReadBytes(buffer);
            // Detaching keeps the socket's input stream open for the reader that the next call
            // creates.
            reader.DetachStream();

            string text = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            smtpConversation.Append(text);
            await AppendLogAsync(text);
            return buffer;
        }

        /// <summary>
        /// The result can hold several lines. For example, with terminator "\n" and chunks
        /// "250-a\r\n250 ok" then "\r\n", the first chunk ends in "k" and the loop goes on; the
        /// second ends in "\n", so both are returned joined.
        /// </summary>
        private async Task<string> ReadLineAsync(string terminator)
        {
            StringBuilder collected = new StringBuilder();
            while (true)
            {
                byte[] chunk = await ReadResponseBytesAsync();
                string chunkText = Encoding.UTF8.GetString(chunk, 0, chunk.Length);
                collected.Append(chunkText);
                // A chunk shorter than the terminator is still collected, but it is never tested,
                // so it cannot end the loop.
                if (chunkText.Length >= terminator.Length)
                {
                    string tail = chunkText.Substring(chunkText.Length - terminator.Length);
                    if (string.Compare(tail, terminator) == 0)
                    {
                        return collected.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one possibly multi-line reply. For example, with buffer "250-host\r\n250 OK\r\n",
        /// the first line's separator is '-', so it is skipped; "250 OK" has a space at index 3,
        /// which gives code "250" with the whole buffer as Text.
        /// </summary>
        private async Task<SmtpResponse> ReadResponseAsync()
        {
            SmtpResponse response = new SmtpResponse();
            string buffer = "";
            while (true)
            {
                // The buffer keeps growing, and every pass rescans all of its lines from the
                // start.
                buffer += await ReadLineAsync("\n");
                string[] lines = buffer.Split("\n".ToCharArray());
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim("\r\n".ToCharArray());
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // A line with neither '-' nor a space ends parsing at once with code "500" and
                    // the raw buffer as text.
                    int separator = line.IndexOfAny("- ".ToCharArray());
                    if (separator == -1)
                    {
                        response.Code = "500";
                        response.Text = buffer;
                        return response;
                    }

                    // A '-' marks a continuation line; when every line so far is a continuation,
                    // the outer loop reads more data.
                    if (line[separator] != ' ')
                    {
                        continue;
                    }

                    response.Code = line.Substring(0, separator);
                    // A final line that begins with a space yields an empty code, which is
                    // replaced by "500".
                    if (response.Code.Length == 0)
                    {
                        response.Code = "500";
                    }
                    response.Text = buffer;
                    return response;
                }
            }
        }
    }
}
