#pragma warning disable 1591
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    internal sealed partial class SmtpClientCore : global::CalsaFen.ISmtpClientClass
    {
        private async global::System.Threading.Tasks.Task<string> SendDataAsync(string Url, string user, string password, byte[] postData)
        {
            try
            {
                global::System.Net.HttpWebRequest webReq = global::System.Net.WebRequest.Create(Url) as global::System.Net.HttpWebRequest;

                string username = user;
                string secret = password;
                string domain = "";
                int slashPos = username.IndexOf("\\");
                if (slashPos != -1)
                {
                    domain = username.Substring(0, slashPos);
                    username = username.Substring(slashPos + 1);
                }

                if (domain.Length == 0)
                    webReq.Credentials = new System.Net.NetworkCredential(username, secret);
                else
                    webReq.Credentials = new System.Net.NetworkCredential(username, secret, domain);

                if (domain.Length == 0)
                    webReq.Credentials = new System.Net.NetworkCredential(username, secret);
                else
                    webReq.Credentials = new System.Net.NetworkCredential(username, secret, domain);

                webReq.Method = "POST";
                webReq.ContentType = "text/xml";

                this.smtpConversation.Append("Ready to post data\r\n");
                await this.AppendLogAsync("Ready to post data\r\n");

                // Connected and Authorized are raised together once the request stream is open.
                // Neither follows a separate handshake in this method.
                Stream myPostStream = await webReq.GetRequestStreamAsync();

                global::System.EventHandler<StatusEventArgs> connectedHandler = EventRegistrationTokenTable<global::System.EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.connectedTokens).InvocationList;
                if (connectedHandler != null)
                    connectedHandler(this, new StatusEventArgs { Status = "Connected" });

                global::System.EventHandler<StatusEventArgs> authorizedHandler = EventRegistrationTokenTable<global::System.EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.authorizedTokens).InvocationList;
                if (authorizedHandler != null)
                    authorizedHandler(this, new StatusEventArgs { Status = "Authorized" });

                int sent = 0;
                int remain = postData.Length - sent;
                int size = 0;
                // With empty postData the loop is skipped and no progress event is raised, but the
                // response is still requested.
                while (remain > 0)
                {
                    // Writes are capped at SO_MAX_MSG_SIZE, so the progress event fires once per
                    // chunk with the running total.
                    if (remain > SO_MAX_MSG_SIZE)
                        size = SO_MAX_MSG_SIZE;
                    else
                        size = remain;

                    System.Threading.CancellationTokenSource cts0 = new System.Threading.CancellationTokenSource();

                    try
                    {
                        // The timeout applies to each chunk, not to the whole upload, because each
                        // pass creates a new timer. timeoutSeconds is converted to milliseconds.
                        cts0.CancelAfter(this.timeoutSeconds * 1000);
                        // With no external token, the timer token alone is enough and no linked
                        // source is needed.
                        if (this.cancellationToken == global::System.Threading.CancellationToken.None)
                        {
                            await myPostStream.WriteAsync(postData, sent, size, cts0.Token);
                        }
                        else
                        {
                            System.Threading.CancellationTokenSource cts1 = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, cts0.Token);
                            await myPostStream.WriteAsync(postData, sent, size, cts1.Token);
                        }
                    }
                    catch (global::System.Threading.Tasks.TaskCanceledException)
                    {
                        // cts0 is cancelled only when its own timer fires, so a cancellation
                        // without it came from this.cancellationToken through the linked source.
                        // This is how a timeout is told apart from a caller cancel.
                        if (cts0.IsCancellationRequested == true)
                        {
                            throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        }
                        else
                        {
                            throw new Exception("Operation was cancelled!");
                        }
                    }

                    sent += size;
                    remain -= size;

                    global::System.EventHandler<SmtpDataStreamEventArgs> progressHandler = EventRegistrationTokenTable<global::System.EventHandler<SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.sendingDataStreamTokens).InvocationList;
                    if (progressHandler != null)
                        progressHandler(this, new SmtpDataStreamEventArgs { Sent = sent, Total = postData.Length });
                }

                this.smtpConversation.Append("End to post data\r\n");
                await this.AppendLogAsync("End to post data\r\n");

                this.smtpConversation.Append("Ready to get data\r\n");
                await this.AppendLogAsync("Ready to get data\r\n");

                // The response is requested only after every chunk has been written.
                global::System.Net.WebResponse response = await webReq.GetResponseAsync();
                this.smtpConversation.Append("End to get data\r\n");
                await this.AppendLogAsync("End to get data\r\n");

                // The request stream is closed before the response stream is read. The variable is
                // reused to hold the response stream.
                myPostStream.Dispose();
                myPostStream = response.GetResponseStream();
                byte[] recvBuffer = await ReadBlockAsync(myPostStream, 0);
                myPostStream.Dispose();
                response.Dispose();
                // The whole response body is decoded as UTF-8, logged, and returned to the caller.
                string recvData = System.Text.Encoding.UTF8.GetString(recvBuffer, 0, recvBuffer.Length);
                this.smtpConversation.Append(recvData);
                await this.AppendLogAsync(recvData);
                return recvData;
            }
            catch (Exception ex)
            {
                // Every failure is recorded in the conversation before it propagates.
                this.smtpConversation.Append(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Reads until the stream ends and returns exactly the bytes received. initDataLen is only
        /// a starting-size hint; zero or less means 16384.
        /// </summary>
        private async Task<byte[]> ReadBlockAsync(global::System.IO.Stream stm, int initDataLen)
        {
            int readChunkLen = 8192;

            if (initDataLen <= 0)
                initDataLen = readChunkLen * 2;

            int thisCopyLen = initDataLen + readChunkLen;
            byte[] recvBuffer = new byte[thisCopyLen + 1];

            int iRead = 0;
            int iRecvLen = 0;

            while (true)
            {
                global::System.Threading.CancellationTokenSource cts0 = new global::System.Threading.CancellationTokenSource();
                try
                {
                    cts0.CancelAfter(this.timeoutSeconds * 1000);
                    if (this.cancellationToken == global::System.Threading.CancellationToken.None)
                    {
                        iRead = await stm.ReadAsync(recvBuffer, iRecvLen, readChunkLen, cts0.Token);
                    }
                    else
                    {
                        global::System.Threading.CancellationTokenSource cts1 = global::System.Threading.CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, cts0.Token);
                        iRead = await stm.ReadAsync(recvBuffer, iRecvLen, readChunkLen, cts1.Token);
                    }
                }
                catch (global::System.Threading.Tasks.TaskCanceledException)
                {
                    // cts0 is cancelled only by its timer, so a cancellation without it came from
                    // this.cancellationToken through the linked source.
                    if (cts0.IsCancellationRequested == true)
                    {
                        throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    }
                    else
                    {
                        throw new Exception("Operation was cancelled!");
                    }
                }

                // A read of zero marks the end of the stream.
                if (iRead <= 0)
                    break;

                iRecvLen = iRecvLen + iRead;
                // The next ReadAsync asks for readChunkLen bytes at offset iRecvLen, so the buffer
                // is grown whenever fewer than readChunkLen bytes would be free. With the default
                // size, thisCopyLen starts at 24576; after 16384 bytes the buffer grows to
                // 24576*2+8192 = 57344. Growth doubles until the size reaches 1048576, then adds
                // 1048576+8192 each time.
                if (thisCopyLen <= (readChunkLen + iRecvLen))
                {
                    if (thisCopyLen < 1048576)
                    {
                        thisCopyLen = thisCopyLen * 2 + readChunkLen;
                    }
                    else
                    {
                        thisCopyLen = thisCopyLen + 1048576 + readChunkLen;
                    }

                    byte[] extBuffer = new byte[thisCopyLen];
                    Buffer.BlockCopy(recvBuffer, 0, extBuffer, 0, iRecvLen);
                    recvBuffer = extBuffer;
                }
            }

            // The result is trimmed to the received length, so spare buffer capacity is never
            // returned.
            byte[] recvData = new byte[iRecvLen];
            Buffer.BlockCopy(recvBuffer, 0, recvData, 0, iRecvLen);

            return recvData;
        }

        private async global::System.Threading.Tasks.Task PostToRemoteQueueInternalAsync(
            SmtpServer2 server,
            MailMessageImpl mail,
            string instance,
            string querierUrl,
            string username,
            string password)
        {
            StringBuilder requestdata = new StringBuilder();
            byte[] postData = SmtpClientCore.BuildMessageBytes(this, server, mail);
            requestdata.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            requestdata.Append(string.Format(@"<EARequestBody><QueueRequest>"));
            // A null instance omits the element. An empty string still emits an empty Instance
            // element.
            if (instance != null)
            {
                requestdata.Append(string.Format(@"<Instance>{0}</Instance>", instance));
            }

            requestdata.Append(@"<PostData>");
            // The message bytes are base64-encoded before they go into the XML body. Base64 output
            // is ASCII, so the UTF-8 decode on the next line reproduces it byte for byte.
            byte[] BASE64PostData = MimeHelper.EncodeBase64Lines(postData, MimeHelper.LineLength, MimeHelper.NewLine);
            requestdata.Append(System.Text.Encoding.UTF8.GetString(BASE64PostData, 0, BASE64PostData.Length));
            requestdata.Append(@"</PostData>");
            requestdata.Append(string.Format(@"</QueueRequest></EARequestBody>"));
            postData = System.Text.Encoding.UTF8.GetBytes(requestdata.ToString());
            this.isSendingData = true;
            string recvData = await this.SendDataAsync(querierUrl, username, password, postData);
            this.isSendingData = false;

            // Get response code and detail error message
            Windows.Data.Xml.Dom.XmlDocument xDoc = new Windows.Data.Xml.Dom.XmlDocument();
            // A response that is not well-formed XML makes LoadXml throw.
            xDoc.LoadXml(recvData);

            var root = xDoc.DocumentElement;
            var codeNode = root.SelectSingleNode("QueueResponse/ResponseCode");
            string strRespCode = "NoError";
            // A response without a ResponseCode is reported as a server error.
            if (codeNode == null)
            {
                throw new System.Exception("500 server internal error!");
            }

            strRespCode = codeNode.InnerText.Trim("\r\n \t".ToCharArray());
            // Only the first "NoError".Length characters are compared, ignoring case. A code such
            // as "noerror-x" counts as success, while any shorter code fails.
            if (string.Compare(strRespCode, 0, "NoError", 0, "NoError".Length, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                var messageNode = root.SelectSingleNode("QueueResponse/ResponseMessage");
                // This fallback text is used when the response carries no ResponseMessage.
                string strMsg = "Server Error";
                if (messageNode != null)
                {
                    strMsg = messageNode.InnerText;
                }

                throw new SmtpException(strRespCode, strMsg);
            }
        }
    }
}
#pragma warning restore 1591
