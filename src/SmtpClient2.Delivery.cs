/*
 * Delivers one message either over an already open SMTP session or by HTTP upload. SendCommonAsync
 * sends MAIL FROM, then one RCPT TO per recipient (with optional delivery-status parameters), then
 * DATA and the message bytes, checking each reply code in turn. PostToRemoteQueueCoreAsync wraps
 * the built message as Base64 inside an XML request, posts it and reads a result code from the XML
 * reply. SendByWebDavAsync builds an item URL from the account and a generated message ID and
 * uploads the bytes, retrying once after form-based login when the server answers HTTP 440. The
 * methods share smtpConversation, lastCommand, currentSmtpServer, recipientsFailed and
 * isSendingData, so exceptions and progress reporting reflect whichever send ran last.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Net;
using Windows.Security.Cryptography.Core;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Windows.Security.Credentials;
using Windows.Networking;
using Windows.Storage;
using Windows.Data.Json;
using Windows.Data.Xml;
using Windows.Data.Xml.Dom;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2
    {

        async private Task SendCommonAsync(
            byte[] pData,
            CalsaFen.MailAddress2 sender,
            CalsaFen.AddressCollection2 recipients)
        {
            // A connect step must already have set socket and currentSmtpServer; each failed check
            // is written to smtpConversation before throwing, so the transcript records why
            // nothing was sent.
            if (socket == null)
            {
                smtpConversation.Append("No active connection!");
                throw new System.Exception("No active connection!");
            }

            if (this.currentSmtpServer == null)
            {
                smtpConversation.Append("No available SMTP connection!");
                throw new System.Exception("No available SMTP connection!");
            }

            if (sender == null)
            {
                smtpConversation.Append("From address is null!");
                throw new System.Exception("From address is null!");
            }

            if (recipients == null)
            {
                smtpConversation.Append("Recipients address is null!");
                throw new Exception("Recipients address is null!");
            }

            if (recipients.Count == 0)
            {
                smtpConversation.Append("No recipients specified!");
                throw new Exception("No recipients specified!");
            }

            string statusCode = "";
            string statusDescription = "";

            // A configured MailFrom overrides the sender address and drops sender.Additional; only
            // its outer angle brackets are trimmed and re-added, so "<a@b>" and "a@b" both become
            // "<a@b>". With no MailFrom, sender.Address is bracketed and any Additional text
            // follows after a space.
            string from = this.currentSmtpServer.MailFrom;
            if (from == null || from.Length == 0)
            {
                if (sender.Additional.Length != 0)
                {
                    from = String.Format("<{0}> {1}",
                                          sender.Address,
                                          sender.Additional);
                }
                else
                {
                    from = String.Format("<{0}>",
                                          sender.Address);
                }
            }
            else
            {
                from = from.Trim(new char[] { '<', '>' });
                from = String.Format("<{0}>", from);
            }

            // The last command sent is attached to any SmtpException as Command.
            lastCommand = String.Format("MAIL FROM:{0}\r\n", from);

            await SendTextAsync(lastCommand);

            SmtpResponse response = await ReadResponseAsync();

            statusCode = response.Code;
            statusDescription = response.Text;

            // Only the first character of the reply code is tested, so Code must be non-empty; any
            // class other than 2xx ends the send before any recipient is tried.
            if (statusCode[0] != '2')
            {
                throw new SmtpException(statusCode, statusDescription) { Conversation = smtpConversation.ToString(), Server = this.currentSmtpServer.Copy(), Command = lastCommand };
            }

            // Counts accepted recipients; rejected ones may not stop the loop, so this count
            // decides afterwards whether anything was accepted.
            int successRecipientCount = 0;
            for (int ii = 0; ii < recipients.Count; ii++)
            {
                CalsaFen.MailAddress2 addr = recipients[ii];

                // The address's own RCPT TO text is the default and is replaced below only when
                // delivery-notification parameters are added.
                lastCommand = addr.ToRcptToString();

                // dsn for single recipient
                if (addr.Additional.Length == 0 && this.currentSmtpServer.DeliveryNotification != DsnNotifyOptions.None)
                {
                    string notifyValue = "";
                    // Never wins over every other flag. Otherwise the set flags are joined:
                    // OnSuccess|OnFailure gives "SUCCESS,FAILURE," which is trimmed and prefixed
                    // to "NOTIFY=SUCCESS,FAILURE", producing "RCPT TO:<a@b> NOTIFY=SUCCESS,FAILURE
                    // ORCPT=rfc822;a@b".
                    if ((this.currentSmtpServer.DeliveryNotification & DsnNotifyOptions.Never) == DsnNotifyOptions.Never)
                    {
                        notifyValue = "NOTIFY=NEVER";
                    }
                    else
                    {
                        if ((this.currentSmtpServer.DeliveryNotification & DsnNotifyOptions.OnSuccess) == DsnNotifyOptions.OnSuccess)
                        {
                            notifyValue = "SUCCESS,";
                        }

                        if ((this.currentSmtpServer.DeliveryNotification & DsnNotifyOptions.OnFailure) == DsnNotifyOptions.OnFailure)
                        {
                            notifyValue += "FAILURE,";
                        }

                        if ((this.currentSmtpServer.DeliveryNotification & DsnNotifyOptions.Delay) == DsnNotifyOptions.Delay)
                        {
                            notifyValue += "DELAY,";
                        }

                        // TrimEnd removes any trailing run of commas and spaces, not the literal
                        // ", " string, which strips the separator left by the last flag.
                        notifyValue = notifyValue.TrimEnd(", ".ToCharArray());

                        if (notifyValue.Length > 0)
                        {
                            notifyValue = "NOTIFY=" + notifyValue;
                        }
                    }

                    // When no known flag was set, notifyValue stays empty and the default RCPT TO
                    // text from ToRcptToString is kept.
                    if (notifyValue.Length > 0)
                    {
                        lastCommand = String.Format("RCPT TO:<{0}> {1} ORCPT=rfc822;{2}\r\n",
                            addr.Address, notifyValue, addr.Address);
                    }
                } // end of dsn

                await SendTextAsync(lastCommand);

                response = await ReadResponseAsync();

                statusCode = response.Code;
                statusDescription = response.Text;

                // A rejected recipient is recorded in recipientsFailed and an SmtpException is
                // prepared with a snapshot of the transcript, server and command; it is thrown
                // only if the send is not continued.
                if (statusCode[0] != '2')
                {
                    CalsaFen.MailAddress2 clonedAddr = addr.Copy();
                    SmtpException excpt = new SmtpException(statusCode, statusDescription);
                    excpt.Conversation = smtpConversation.ToString();
                    excpt.Server = this.currentSmtpServer.Copy();
                    excpt.Command = lastCommand;
                    clonedAddr.InnerTag = excpt;
                    recipientsFailed.Add(addr);

                    // The RecipientError handlers are consulted only when some are registered and
                    // this is not the last recipient; they start from rcptToErrorContinue and may
                    // change SendNext. Example: with three recipients and handlers registered, a
                    // rejected second one asks the handlers, but a rejected third one is decided
                    // by rcptToErrorContinue alone.
                    if (EventRegistrationTokenTable<EventHandler<RcptErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref RecipientError).InvocationList != null && ii < recipients.Count - 1)
                    {
                        bool bSendNext = rcptToErrorContinue;
                        RcptErrorEventArgs args = new RcptErrorEventArgs();
                        args.put_Error(statusDescription);
                        args.put_Rcpt(addr.Address);
                        args.put_SendNext(bSendNext);
                        EventRegistrationTokenTable<EventHandler<RcptErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref RecipientError).InvocationList(this, args);
                        bSendNext = args.get_SendNext();

                        if (bSendNext == false)
                        {
                            throw excpt;
                        }

                    }
                    else if (rcptToErrorContinue == false)
                    {
                        throw excpt;
                    }
                }
                else
                {
                    successRecipientCount++;
                }

            }

            // When every recipient was rejected but the loop continued, the exception carries the
            // reply and command of the last recipient tried.
            if (successRecipientCount == 0)
            {
                throw new SmtpException(statusCode, statusDescription) { Conversation = smtpConversation.ToString(), Server = this.currentSmtpServer.Copy(), Command = lastCommand };
            }

            // A null body ends the call after the envelope: recipients have been accepted but DATA
            // is never sent.
            if (pData == null)
            {
                return;
            }

            lastCommand = "DATA\r\n";
            await SendTextAsync(lastCommand);

            response = await ReadResponseAsync();

            statusCode = response.Code;
            statusDescription = response.Text;

            // The DATA reply is accepted when it starts with 3 or 2; anything else aborts before
            // any message bytes are written.
            if (statusCode[0] != '3' && statusCode[0] != '2')
            {
                throw new SmtpException(statusCode, statusDescription) { Conversation = smtpConversation.ToString(), Server = this.currentSmtpServer.Copy(), Command = lastCommand };
            }

            // These fields are set for the data transfer. bytesTotal is, for example, 2048 for a
            // 2 KB message.
            isSendingData = true;
            bytesSent = 0;
            bytesTotal = pData.Length;

            // The transcript and log get a placeholder with the byte count, such as "[Data Stream:
            // 2048]", instead of the message content.
            lastCommand = String.Format("[Data Stream: {0}]\r\n", pData.Length);
            smtpConversation.Append(lastCommand);
            await AppendLogAsync(lastCommand);
            await SendDataAsync(pData);

            // The reset is skipped if SendDataAsync throws.
            isSendingData = false;

            // The final reply after the data is read with lastCommand still holding the
            // placeholder, so a rejection reports it as the command.
            response = await ReadResponseAsync();

            statusCode = response.Code;
            statusDescription = response.Text;

            if (statusCode[0] != '3' && statusCode[0] != '2')
            {
                throw new SmtpException(statusCode, statusDescription) { Conversation = smtpConversation.ToString(), Server = this.currentSmtpServer.Copy(), Command = lastCommand };
            }
        }

        /// <summary>
        /// The XML has the shape EARequestBody/QueueRequest with an optional Instance element and
        /// PostData holding the message as Base64 lines of 76 characters separated by CRLF; a null
        /// instance omits the Instance element.
        /// </summary>
        async private Task PostToRemoteQueueCoreAsync(
            SmtpServer2 account,
            MailMessageImpl message,
            string instance,
            string serverUrl,
            string userName,
            string password)
        {
            StringBuilder xmlBuilder = new StringBuilder();
            byte[] requestBytes = BuildMessageBytes(this, account, message);

            xmlBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlBuilder.Append("<EARequestBody><QueueRequest>");
            if (instance != null)
            {
                xmlBuilder.Append(String.Format("<Instance>{0}</Instance>", instance));
            }

            xmlBuilder.Append("<PostData>");
            byte[] encodedBody = MimeHelper.EncodeBase64Lines(requestBytes, 76, "\r\n");
            xmlBuilder.Append(Encoding.UTF8.GetString(encodedBody, 0, encodedBody.Length));
            xmlBuilder.Append("</PostData>");
            xmlBuilder.Append("</QueueRequest></EARequestBody>");

            // The whole XML text, not the raw message, becomes the UTF-8 request body;
            // isSendingData is set only for the duration of that request.
            requestBytes = Encoding.UTF8.GetBytes(xmlBuilder.ToString());

            isSendingData = true;
            string responseXml = await SendRequestAsync(serverUrl, userName, password, requestBytes);
            isSendingData = false;

            XmlDocument document = new XmlDocument();
            document.LoadXml(responseXml);
            IXmlNode rootElement = document.DocumentElement;
            IXmlNode responseCodeNode = rootElement.SelectSingleNode("QueueResponse/ResponseCode");
            // A reply without QueueResponse/ResponseCode is treated as a server failure. Otherwise
            // the code is trimmed of whitespace and compared case-insensitively against the first
            // seven characters, so "NOERROR" counts as success.
            string responseCode = "NoError";
            if (responseCodeNode == null)
            {
                throw new Exception("500 server internal error!");
            }

            responseCode = responseCodeNode.InnerText.Trim("\r\n \t".ToCharArray());
            if (String.Compare(responseCode, 0, "NoError", 0, "NoError".Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            // Any other code is thrown as an SmtpException whose message comes from
            // QueueResponse/ResponseMessage, or "Server Error" when that node is missing.
            responseCodeNode = rootElement.SelectSingleNode("QueueResponse/ResponseMessage");
            string responseMessage = "Server Error";
            if (responseCodeNode != null)
            {
                responseMessage = responseCodeNode.InnerText;
            }

            throw new SmtpException(responseCode, responseMessage);
        }

        /// <summary>
        /// Clears cookies before the upload and works on a copy of the account as
        /// currentSmtpServer, so later changes to the caller's account object do not affect this
        /// send.
        /// </summary>
        async private Task SendByWebDavAsync(SmtpServer2 account, byte[] messageBytes)
        {
            cookies = null;
            this.currentSmtpServer = account.Copy();
            string alias = this.currentSmtpServer.Alias;
            if (alias.Length == 0)
            {
                alias = this.currentSmtpServer.User;
            }

            int idx = alias.IndexOf("\\");
            if (idx != -1)
            {
                alias = alias.Substring(idx + 1);
            }

            string itemName = "";
            ReplyQuoteStyle style = default(ReplyQuoteStyle);
            long dt = DateTime.Now.Ticks;
            // The item name comes from a generated message ID using the current ticks and
            // messageIdCounter; the counter is reset to 0 once it passes 90, so the values passed
            // run from 0 to 90.
            itemName = MimeHelper.GenerateMessageId(itemName, style, dt, messageIdCounter++);
            if (messageIdCounter > 90)
            {
                messageIdCounter = 0;
            }

            // The first character of the ID is dropped and the rest is cut before the '@'; without
            // '@' only the last character is dropped, so "<abc>" becomes "abc".
            itemName = itemName.Substring(1);
            idx = itemName.LastIndexOf('@');
            if (idx != -1)
            {
                itemName = itemName.Substring(0, idx - 1);
            }
            else
            {
                itemName = itemName.Substring(0, itemName.Length - 1);
            }

            string itemUrl = this.currentSmtpServer.Server;
            string folderName = account.Drafts;
            if (folderName.Length == 0)
            {
                folderName = "drafts";
            }

            // A server value without '/' is taken as a host name and expanded to
            // host/exchange/alias/folder/item.eml, with folder defaulting to "drafts" when the
            // account has no Drafts name.
            if (itemUrl.IndexOf("/") == -1)
            {
                itemUrl = itemUrl + "/exchange/" + alias + "/" + folderName + "/" + itemName + ".eml";
            }

            // A scheme is added only when the URL does not already start with "http": plain http
            // for ConnectTryTLS, https for every other connection mode.
            if (String.Compare(itemUrl, 0, "http", 0, "http".Length) != 0)
            {
                if (this.currentSmtpServer.ConnectType == ConnectionMode.ConnectTryTLS)
                {
                    itemUrl = "http://" + itemUrl;
                }
                else
                {
                    itemUrl = "https://" + itemUrl;
                }
            }

            string subUrl = itemUrl;
            idx = itemUrl.IndexOf("/" + alias + "/");
            if (idx != -1)
            {
                subUrl = itemUrl.Substring(0, idx + alias.Length + 2);
                subUrl += "##DavMailSubmissionURI##/";
            }

            // The transcript, last command and failed-recipient list are reset, so exceptions and
            // logs from this upload show only this send.
            smtpConversation.Remove(0, smtpConversation.Length);
            this.lastCommand = "";
            recipientsFailed.Clear();

            smtpConversation.Append("Resolving server ...\r\n");
            smtpConversation.Append(this.currentSmtpServer.ToConversationString());
            smtpConversation.Append("\r\n");
            await AppendLogAsync(smtpConversation.ToString());

            smtpConversation.Append("Prepare PUT DATA\r\n");
            await AppendLogAsync("Prepare PUT DATA\r\n");

            smtpConversation.Append(itemUrl);
            smtpConversation.Append("\r\n");
            await AppendLogAsync(itemUrl);
            await AppendLogAsync("\r\n");

            // The Disconnecting handlers are read once before uploading and raised after a
            // successful upload on either path, the first attempt or the retry.
            EventHandler<SmtpStatusEventArgs> eventHandler = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Disconnecting).InvocationList;
            try
            {
                await this.uploadMail(itemUrl, this.currentSmtpServer.User, this.currentSmtpServer.Password, messageBytes, subUrl);
                if (eventHandler != null)
                {
                    SmtpStatusEventArgs args = new SmtpStatusEventArgs();
                    args.Status = "Disconnecting ...";
                    eventHandler(this, args);
                }
                return;
            }
            catch (WebException exp)
            {
                // A web error with no HTTP response cannot be checked for status 440, so it goes
                // straight back to the caller.
                HttpWebResponse webResp = (HttpWebResponse)exp.Response;
                if (webResp == null)
                {
                    throw exp;
                }

                // Only HTTP 440 falls through to the form-based login and a single retry. Every other web
                // error, or an error with no response, is rethrown.
                if (webResp.StatusCode != (HttpStatusCode)440)
                {
                    throw exp;
                }
            }

            // After form-based login the upload is tried exactly once more; any failure of this
            // second attempt reaches the caller without another retry.
            await TryFormBasedAuthentication(account, itemUrl);
            await this.uploadMail(itemUrl, this.currentSmtpServer.User, this.currentSmtpServer.Password, messageBytes, subUrl);

            if (eventHandler != null)
            {
                SmtpStatusEventArgs args = new SmtpStatusEventArgs();
                args.Status = "Disconnecting ...";
                eventHandler(this, args);
            }
        }
    }
}
