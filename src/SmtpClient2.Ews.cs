/*
 * Sends a mail through Exchange Web Services instead of an SMTP dialogue. SendMessageAsync builds
 * the endpoint URL from the server setting, wraps the base64 MIME bytes in a SOAP CreateItem
 * envelope, and passes the UTF-8 bytes to SendRequestAsync. SendRequestAsync posts them in chunks
 * with the user's credentials, raises the Connected, Authorized and SendingDataStream events along
 * the way, and returns the reply text. SendMessageAsync then raises Disconnecting, parses that
 * reply and throws SmtpException when its ResponseCode is not NoError. Every step appends to the
 * shared smtpConversation log, which SendMessageAsync clears before it sends, and GetResponse
 * turns one SMTP reply into an exception unless it is 2xx.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Net;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Foundation.Collections;

namespace CalsaFen
{
        #region SmtpClient class
        internal sealed partial class SmtpClient2 : ISmtpClientClass
        {
            /// <summary>
            /// Posts the request bytes to url over HTTP (POST, text/xml) with the user's
            /// credentials and returns the reply body as text.
            /// </summary>
            private async Task<string> SendRequestAsync(
                string url,
                string user,
                string password,
                byte[] dataBuffer)
            {
                // Any failure while building the request, writing the body or reading the reply is
                // first appended to the conversation log and then rethrown, so the log ends with
                // the error text.
                try
                {
                    HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                    string sUser = user;
                    string sPassword = password;
                    string sDomain = "";
                    // user might specify domain\user as username
                    var nSlash = sUser.IndexOf("\\");
                    // Only the first backslash splits the name: "sales\mailer" gives domain
                    // "sales" and user "mailer", and "a\b\c" gives domain "a" and user "b\c".
                    if (nSlash != -1)
                    {
                        sDomain = sUser.Substring(0, nSlash);
                        sUser = sUser.Substring(nSlash + 1);
                    }

                    // With no domain part, the two-argument credential is used; otherwise the
                    // domain goes in as the third argument.
                    if (sDomain.Length == 0)
                    {
                        req.Credentials = new NetworkCredential(sUser, sPassword);
                    }
                    else
                    {
                        req.Credentials = new NetworkCredential(sUser, sPassword, sDomain);
                    }

                    if (sDomain.Length == 0)
                    {
                        req.Credentials = new NetworkCredential(sUser, sPassword);
                    }
                    else
                    {
                        req.Credentials = new NetworkCredential(sUser, sPassword, sDomain);
                    }

                    // The SOAP envelope is sent as the body of an XML POST.
                    req.Method = "POST";
                    req.ContentType = "text/xml";

                    // get a reference to the inputstream
                    smtpConversation.Append("Ready to post data\r\n");
                    await AppendLogAsync("Ready to post data\r\n");
                    // Connected and Authorized fire once the request stream is open and before any
                    // body byte is written. They reflect reaching this point, not any reply from
                    // the server.
                    Stream stream = await req.GetRequestStreamAsync();

                    // InvocationList is null when no handler is registered, so each event is
                    // checked before it is raised.
                    EventHandler<SmtpStatusEventArgs> connected = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Connected).InvocationList;
                    if (connected != null)
                    {
                        connected(this, new SmtpStatusEventArgs { Status = "Connected" });
                    }

                    EventHandler<SmtpStatusEventArgs> authorized = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Authorized).InvocationList;
                    if (authorized != null)
                    {
                        authorized(this, new SmtpStatusEventArgs { Status = "Authorized" });
                    }

                    // nWrite is the offset of the next chunk and remaining the bytes still to
                    // send. With an empty buffer the loop never runs and SendingDataStream is
                    // never raised.
                    var nWrite = 0;
                    var lTotalSize = dataBuffer.Length;
                    var remaining = lTotalSize - nWrite;
                    var maxChunkSize =  SO_MAX_MSG_SIZE;
                    var chunkSize = 0;

                    // Writes in chunks of at most SO_MAX_MSG_SIZE so progress can be reported.
                    // With a 20000-byte request and a cap of 8191, the chunks are 8191, 8191 and
                    // 3618.
                    while (remaining > 0)
                    {
                        if (remaining > maxChunkSize)
                        {
                            chunkSize = maxChunkSize;
                        }
                        else
                        {
                            chunkSize = remaining;
                        }

                        // A new timeout source is made for each chunk, so the limit applies to
                        // each write separately: timeout is in seconds, and 30 becomes 30000 ms
                        // per chunk.
                        CancellationTokenSource timeoutSource = new CancellationTokenSource();
                        try
                        {
                            timeoutSource.CancelAfter(timeout * 1000);
                            // Without a caller token only the timeout can stop the write.
                            // Otherwise the two are linked, so either caller cancellation or the
                            // timeout cancels it.
                            if (cancellationToken == CancellationToken.None)
                            {
                                await stream.WriteAsync(dataBuffer, nWrite, chunkSize, timeoutSource.Token);
                            }
                            else
                            {
                                var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                                await stream.WriteAsync(dataBuffer, nWrite, chunkSize, linkedSource.Token);
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            // The timeout source tells which token fired. If it is cancelled, the
                            // timeout message is thrown; otherwise the caller's token cancelled
                            // the write.
                            if (timeoutSource.IsCancellationRequested)
                            {
                                throw new System.Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                            }
                            else
                            {
                                throw new System.Exception("Operation was cancelled!");
                            }
                        }

                        // The offset only advances after a chunk has been written completely.
                        nWrite += chunkSize;
                        remaining -= chunkSize;

                        EventHandler<SmtpDataStreamEventArgs> sending = EventRegistrationTokenTable<EventHandler<SmtpDataStreamEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _SendingDataStream).InvocationList;
                        if (sending != null)
                        {
                            // Sent is cumulative: for the 20000-byte example the handlers see
                            // 8191, 16382 and then 20000, each time against a Total of 20000.
                            sending(this, new SmtpDataStreamEventArgs { Sent = nWrite, Total = dataBuffer.Length });
                        }

                    }

                    smtpConversation.Append("End to post data\r\n");
                    await AppendLogAsync("End to post data\r\n");
                 
                    smtpConversation.Append("Ready to get data\r\n");
                    await AppendLogAsync("Ready to get data\r\n");
                    // The reply is requested only after the whole body has been written.
                    WebResponse resp = await req.GetResponseAsync();

                    smtpConversation.Append("End to get data\r\n");
                    await AppendLogAsync("End to get data\r\n");

                    // convert the data to a string
                    stream.Dispose();
                    // The request stream is disposed above, and the same variable is then reused
                    // for the response stream.
                    stream = resp.GetResponseStream();

                    byte[] buffer = await ReadStreamAsync(stream, 0);
                    stream.Dispose();
                    resp.Dispose();
                    // The reply bytes are decoded as UTF-8, then logged and returned to
                    // SendMessageAsync for parsing.
                    string sOut = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    smtpConversation.Append(sOut);
                    await AppendLogAsync(sOut);

                    return sOut;
                }
                catch (Exception ep)
                {
                    smtpConversation.Append(ep.ToString());
                    throw ep;
                }
            }


        /// <summary>
        /// Sends the mail through Exchange Web Services: posts its MIME content in a CreateItem
        /// (SendAndSaveCopy) SOAP request and checks the ResponseCode of the reply.
        /// </summary>
        private async Task SendMessageAsync(SmtpServer2 oServer, byte[] mimeBytes)
            {
                // The rest of the send and GetResponse read currentSmtpServer, which is set here
                // from oServer.Copy() rather than from oServer.
                currentSmtpServer = oServer.Copy();

                string server = this.currentSmtpServer.Server;
                // A server value with no slash gets the default service path, so "exch01" becomes
                // "exch01/ews/exchange.asmx". Any value containing a slash is used as given.
                if (server.IndexOf("/") == -1)
                {
                    server += "/ews/exchange.asmx";
                }

                if (String.Compare(server, 0, "http", 0, "http".Length, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    if (this.currentSmtpServer.ConnectType == ConnectionMode.ConnectNormal)
                    {
                        server = "http://" + server;
                    }
                    else
                    {
                        server = "https://" + server;
                    }
                }

                // The log, the last command and the failed recipients are reset for every send.
                smtpConversation.Remove(0, smtpConversation.Length);
                lastCommand = "";
                recipientsFailed.Clear();

                // The server description is logged before any network call, so it appears even
                // when the post fails.
                smtpConversation.Append("Resolving server ...\r\n");
                smtpConversation.Append(this.currentSmtpServer.ToConversationString());
                smtpConversation.Append("\r\n");
                await AppendLogAsync(smtpConversation.ToString());

                // Get the MIME content of the mail.
                string sMessageBegin =
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n"
                    + "<soap:Body>\r\n"
                    + "<CreateItem MessageDisposition=\"SendAndSaveCopy\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n"
                    + "<SavedItemFolderId>\r\n"
                    + "<t:DistinguishedFolderId Id=\"sentitems\" />\r\n"
                    + "</SavedItemFolderId>\r\n"
                    + "<Items>\r\n"
                    + "<t:Message>\r\n"
                    + "<t:MimeContent CharacterSet=\"utf-8\" >\r\n";

                string sPostData = sMessageBegin;             
                // The MIME bytes are base64-encoded so arbitrary bytes fit in the XML text. This
                // grows them by a third: 3000 bytes become 4000 characters.
                sPostData += Convert.ToBase64String(mimeBytes);
                sPostData += "</t:MimeContent>\r\n"
                                + "</t:Message>\r\n"
                                + "</Items>\r\n"
                                + "</CreateItem>\r\n"
                                + "</soap:Body>\r\n"
                                + "</soap:Envelope>\r\n";

                // The logged copy of the envelope leaves out MimeContent and shows only its byte
                // length, so a 3000-byte mail is logged as "[data steam] 3000" instead of its
                // body.
                string sDisplayMessageBegin =
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n"
                    + "<soap:Body>\r\n"
                    + "<CreateItem MessageDisposition=\"SendAndSaveCopy\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n"
                    + "<SavedItemFolderId>\r\n"
                    + "<t:DistinguishedFolderId Id=\"sentitems\" />\r\n"
                    + "</SavedItemFolderId>\r\n"
                    + "<Items>\r\n"
                    + "<t:Message>\r\n";

                string sDisplayPostData = sDisplayMessageBegin;
                sDisplayPostData += string.Format("[data steam] {0}\r\n", mimeBytes.Length);

                sDisplayPostData += "</t:Message>\r\n"
                                + "</Items>\r\n"
                                + "</CreateItem>\r\n"
                                + "</soap:Body>\r\n"
                                + "</soap:Envelope>\r\n";

            // This full envelope, not the display copy, is what gets posted.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sPostData);

                smtpConversation.Append("Prepare PostData\r\n");
                smtpConversation.Append(sDisplayPostData);
                await AppendLogAsync("Prepare PostData\r\n");
                await AppendLogAsync(sDisplayPostData);

                // Exceptions from SendRequestAsync propagate from here, so Disconnecting is raised
                // only after a reply has arrived.
                string responseXml = await SendRequestAsync(server, currentSmtpServer.User, currentSmtpServer.Password, bytes);

                EventHandler<SmtpStatusEventArgs> disconnecting = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Disconnecting).InvocationList;
                if (disconnecting != null)
                {
                    disconnecting(this, new SmtpStatusEventArgs { Status = "Disconnecting ..." });
                }

                Windows.Data.Xml.Dom.XmlDocument doc = new Windows.Data.Xml.Dom.XmlDocument();
                // LoadXml throws if the reply is not well-formed XML, before any response code is
                // checked.
                doc.LoadXml(responseXml);

                // These keys are the prefixes used in the XPath queries below. They must match
                // these entries, not whatever prefixes the reply itself uses.
                PropertySet properties = new PropertySet();
                properties.Add("s", "http://schemas.xmlsoap.org/soap/envelope/");
                properties.Add("t", "http://schemas.microsoft.com/exchange/services/2006/types");
                properties.Add("m", "http://schemas.microsoft.com/exchange/services/2006/messages");

                Windows.Data.Xml.Dom.XmlElement root = doc.DocumentElement;
                Windows.Data.Xml.Dom.IXmlNode nodeErrorCode = root.SelectSingleNodeNS("s:Body/m:CreateItemResponse/m:ResponseMessages/m:CreateItemResponseMessage/m:ResponseCode", properties);

                // If the reply has no ResponseCode node, the send counts as successful.
                string errCode = "NoError";
                if (nodeErrorCode != null)
                {
                    // Surrounding whitespace and line breaks are trimmed so the comparison below
                    // sees only the code.
                    errCode = nodeErrorCode.InnerText.Trim("\r\n \t".ToCharArray());
                }

                // Only the first seven characters are compared, ignoring case. "NoError" passes,
                // while "ErrorInvalidRecipients" throws with the MessageText, or "Server Error"
                // when that node is missing.
                if (String.Compare(errCode, 0, "NoError", 0, "NoError".Length, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Windows.Data.Xml.Dom.IXmlNode messageCode = root.SelectSingleNodeNS("s:Body/m:CreateItemResponse/m:ResponseMessages/m:CreateItemResponseMessage/m:MessageText",  properties);
                    string errMsg = "Server Error";
                    if (messageCode != null)
                    {
                        errMsg = messageCode.InnerText;
                    }
                    // Only the code and message are given here; Conversation, Server and Command
                    // are not assigned as they are in GetResponse.
                    throw new SmtpException(errCode, errMsg);
                }
            }

            /// <summary>
            /// Reads one SMTP reply and throws an SmtpException unless its code is 2xx.
            /// </summary>
            private async Task GetResponse()
            {
                string code = "";
                string text = "";

                // The reply is read through ReadResponseAsync, and only its Code and Text are
                // used.
                SmtpResponse smtpRes = await ReadResponseAsync();
                code = smtpRes.Code;
                text = smtpRes.Text;
                // Only the first character of the code decides: "250" passes, while "354" and
                // "550" throw. An empty code makes code[0] throw IndexOutOfRangeException.
                if (code[0] != '2')
                {
                    SmtpException exception = new SmtpException(code, text);
                    // The exception carries a snapshot of the log, a copy of the server settings
                    // and the last command sent, so the caller can report the step that failed.
                    exception.Conversation = smtpConversation.ToString();
                    exception.Server = this.currentSmtpServer.Copy();
                    exception.Command = lastCommand;
                    throw exception;
                }
            }
        }
    #endregion
}
