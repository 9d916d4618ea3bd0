/*
 * Carries an SMTP conversation over a Windows Runtime StreamSocket. ConnectAsync first drops any
 * previous socket and resets the transcript, then connects; later writes and reads go through
 * m_socket. WriteRawAsync pushes one buffer to the output stream, and SendMessageBodyAsync cuts a
 * message body into blocks and reports upload progress. ReadResponseAsync gathers reply lines
 * until it finds a final one, and CheckResponseAsync rejects any code not starting with '2'.
 * Progress text goes into the shared m_sbTranscript and out through OnTranscriptEvent. Both socket
 * calls here time out after m_timeoutSeconds, linked with m_cancellationToken when that is set.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace CalsaFen
{
    sealed partial class SmtpClient2 : global::CalsaFen.ISmtpClientClass
    {
        internal async global::System.Threading.Tasks.Task WriteRawAsync(byte[] buffer)
        {
            // A null or empty buffer returns at once, so nothing is written, logged or checked for
            // a closed connection.
            if (buffer == null || buffer.Length == 0)
            {
                return;
            }

            DataWriter dataWriter = new DataWriter();
            dataWriter.WriteBytes(buffer);

            CancellationTokenSource cts = new CancellationTokenSource();
            uint resultToken = 0;
            try
            {
                // The timeout is given in milliseconds, so a setting of 30 seconds cancels the
                // write after 30000 ms.
                cts.CancelAfter(m_timeoutSeconds * 1000);
                if (m_cancellationToken == CancellationToken.None)
                {
                    resultToken = await m_socket.OutputStream.WriteAsync(dataWriter.DetachBuffer()).AsTask(cts.Token);
                }
                else
                {
                    // The linked source fires on either the caller's token or the timeout, so both
                    // can stop the same write.
                    CancellationTokenSource compositCanelSource =
                        CancellationTokenSource.CreateLinkedTokenSource(m_cancellationToken, cts.Token);

                    resultToken = await m_socket.OutputStream.WriteAsync(dataWriter.DetachBuffer()).AsTask(compositCanelSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // Only the local source ever carries the timeout, so if it is set, the
                // cancellation was a timeout; otherwise the caller cancelled.
                if (cts.IsCancellationRequested)
                {
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                else
                {
                    throw new Exception("Operation was cancelled!");
                }
            }

            // A write that reports zero bytes stored is treated as a connection closed by the
            // server.
            if (resultToken == 0)
            {
                throw new Exception("An existing connection was forcibly closed by the remote host. (Exception from HRESULT: 0x80072746)");
            }

            // Raw data is echoed to the transcript, decoded as UTF-8, only when progress reporting
            // is off, so message body bytes sent in progress mode are not logged.
            if (!m_bEnableProgress)
            {
                string s = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                m_sbTranscript.Append(s);

                await OnTranscriptEvent(s);
            }
        }

        internal async global::System.Threading.Tasks.Task SendMessageBodyAsync(byte[] mail)
        {
            int len, blockSize, pos;
            int totalLen = mail.Length;
            blockSize = SO_MAX_MSG_SIZE;
            pos = 0;
            // Sends the body in blocks of at most SO_MAX_MSG_SIZE bytes. For example, with a block
            // size of 1000, a 2500-byte body goes out as 1000, 1000 and then 500 bytes. An empty
            // body sends nothing.
            while (totalLen > 0)
            {
                len = totalLen;
                if (len > blockSize)
                {
                    len = blockSize;
                }
                // In progress mode the last block also carries CR LF '.' CR LF, the SMTP
                // end-of-data line, so the terminator goes out in the same write as the final
                // bytes. Without progress mode no terminator is added here.
                if (m_bEnableProgress && (totalLen <= len))
                {
                    byte[] endData = new byte[5] { 13, 10, 46, 13, 10 };
                    byte[] sendData = new byte[len + 5];
                    System.Buffer.BlockCopy(mail, pos, sendData, 0, len);
                    System.Buffer.BlockCopy(endData, 0, sendData, len, endData.Length);
                    await SendRawAsync(sendData);
                    pos += sendData.Length;
                    totalLen -= sendData.Length;
                    // Only the terminator is written to the transcript, not the body bytes.
                    m_sbTranscript.Append("\r\n.\r\n");

                    await OnTranscriptEvent("\r\n.\r\n");
                }
                else
                {
                    byte[] data = new byte[len];
                    System.Buffer.BlockCopy(mail, pos, data, 0, len);
                    await SendRawAsync(data);
                    pos += data.Length;
                    totalLen -= data.Length;
                }

                if (m_bEnableProgress)
                {
                    // The count grows by len, which excludes the five terminator bytes, and is
                    // clamped so Sent never exceeds Total.
                    m_uSendSent += len;
                    if (m_uSendSent >= m_uSendTotal)
                    {
                        m_uSendSent = m_uSendTotal;
                    }
                    // The handler is copied to a local first, so a subscriber removed between the
                    // null check and the call cannot cause a null call.
                    var uploadProgress = OnProcessEvent;
                    if (uploadProgress != null)
                    {
                        uploadProgress(this, new TransferProgressEventArgs() {
                            Sent = m_uSendSent,
                            Total = m_uSendTotal
                        });
                    }
                }
            }
        }

        internal async global::System.Threading.Tasks.Task ConnectAsync(string host, int port)
        {
            // Any earlier socket is closed first, so a repeated connect starts from a fresh
            // StreamSocket.
            Close();

            // The transcript, last response text and lastResponse are cleared, so the log of a new
            // connection begins with the resolving line and the destination.
            m_sbTranscript.Remove(0, m_sbTranscript.Length);
            m_strResponse = "";
            lastResponse.Clear();
            m_sbTranscript.Append("Resolving server ...\r\n");
            m_sbTranscript.Append(m_destination.ToConversationString());
            m_sbTranscript.Append("\r\n");

            await OnTranscriptEvent(m_sbTranscript.ToString());

            try
            {
                string progress = string.Format("Create socket stream ...\r\n");
                m_sbTranscript.Append(progress);

                await OnTranscriptEvent(progress);

                m_socket = new StreamSocket();
            }
            catch (Exception e)
            {
                // A failure to create the socket is logged to the transcript before the exception
                // is rethrown to the caller.
                string s = String.Format("{0}\r\n", e.Message);
                m_sbTranscript.Append(s);
                throw e;
            }

            CancellationTokenSource cts = new CancellationTokenSource();
            try
            {
                m_sbTranscript.Append("Start to connecting ... \r\n");
                await OnTranscriptEvent("Start to connecting ... \r\n");

                string address = string.Format("{0}, {1}\r\n", host, port);
                m_sbTranscript.Append(address);
                await OnTranscriptEvent(address);

                cts.CancelAfter(m_timeoutSeconds * 1000);
                var hostname = new Windows.Networking.HostName(host);
                if (m_cancellationToken == CancellationToken.None)
                {
                    // The port is passed as a service name string, which is the form
                    // HostName-based ConnectAsync takes.
                    await m_socket.ConnectAsync(hostname, string.Format("{0}", port)).AsTask(cts.Token);
                }
                else
                {
                    CancellationTokenSource compositCanelSource =
                        CancellationTokenSource.CreateLinkedTokenSource(m_cancellationToken, cts.Token);

                    await m_socket.ConnectAsync(hostname, string.Format("{0}", port)).AsTask(compositCanelSource.Token);
                }

                m_sbTranscript.Append("Connected\r\n\r\n");
                await OnTranscriptEvent("Connected\r\n\r\n");
            }
            catch (TaskCanceledException)
            {
                // As in WriteRawAsync, a set local source means the connect timed out rather than
                // being cancelled by the caller. These messages are not added to the transcript.
                if (cts.IsCancellationRequested)
                {
                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                else
                {
                    throw new Exception("Operation was cancelled!");
                }
            }
            catch (Exception e)
            {
                string s = String.Format("{0}\r\n", e.Message);
                m_sbTranscript.Append(s);
                throw e;
            }

            // OnConnected is raised only after ConnectAsync on the socket has finished without
            // throwing.
            var connectedHandler = OnConnected;
            if (connectedHandler != null)
            {
                connectedHandler(this, new StatusEventArgs() { Status = "Connected" });
            }
        }

        internal async global::System.Threading.Tasks.Task CheckResponseAsync()
        {
            SmtpResponse strResponse = await ReadResponseAsync();
            // Code is never empty here, because ReadResponseAsync replaces an empty code with
            // "500", so indexing its first character is in range.
            if (strResponse.Code[0] != '2')
            {
                // The exception carries the full transcript, a copy of the destination and
                // m_strResponse, so the caller can see the conversation that led to the rejection.
                throw new SmtpException(strResponse.Code, strResponse.Response) { Conversation = m_sbTranscript.ToString(), Server = m_destination.Copy(), Command = m_strResponse };
            }
        }

        internal async global::System.Threading.Tasks.Task<SmtpResponse> ReadResponseAsync()
        {
            SmtpResponse strResponse = new SmtpResponse();
            string sReceived = "";
            for (; ; )
            {
                string sResponse;
                // Each pass appends more received text and splits everything read so far again.
                // This lets a multiline reply arrive over several reads.
                sReceived = sReceived + (sResponse = await ReceiveAsync("\n"));
                string[] responses = sReceived.Split("\n".ToCharArray());

                for (int i = 0; i < responses.Length; i++)
                {
                    string response = responses[i].Trim("\r\n".ToCharArray());
                    if (response.Length == 0)
                    {
                        continue;
                    }

                    // A dash after the code marks a continuation line and a space marks the final
                    // line. Given "250-first\r\n250 OK\r\n", the first line is skipped and the
                    // second returns Code "250".
                    int index = response.IndexOfAny("- ".ToCharArray());
                    // A non-empty line with neither a dash nor a space, such as a bare "250", ends
                    // the read with code "500".
                    if (index == -1)
                    {
                        strResponse.Code = "500";
                        strResponse.Response = sReceived;
                        return strResponse;
                    }

                    if (response[index] != ' ')
                    {
                        continue;
                    }

                    strResponse.Code = response.Substring(0, index);
                    if (strResponse.Code.Length == 0)
                    {
                        strResponse.Code = "500";
                    }
                    // Response holds all text received so far, continuation lines included, not
                    // just the final line.
                    strResponse.Response = sReceived;
                    return strResponse;
                }
            }
        }
    }
}
