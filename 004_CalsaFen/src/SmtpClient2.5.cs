/*
 * Runs the sending half of an SMTP session on an open socket, and can instead hand a message to a
 * queue service over HTTP. SendDataAsync issues MAIL FROM, one RCPT TO per recipient (with
 * optional delivery-status NOTIFY parameters) and DATA, then writes the encoded message and checks
 * the final reply. When both m_usePipelining and the server's PIPELINING setting are on, it sends
 * commands without reading replies and collects them all after DATA through
 * ReadPipelineResponsesAsync. SendRawAsync adapts a MailMessageImpl to that call, and
 * SendQueueAsync wraps the same message in an XML request. The two closure classes capture
 * arguments so a send can start later with a cancellation token.
 */
using System;
using CalsaFen;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Networking.Connectivity;

using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

using Windows.Data.Xml.Dom;

namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Recipients the server refuses are added to m_failedRecipients, each copy carrying its
        /// SmtpException in InnerTag; whether sending continues past them depends on the failure
        /// event and m_sendNextOnFailure.
        /// </summary>
        async Task SendDataAsync(
            byte[] content,
            MailAddress2 from,
            AddressCollection2 recipients
        )
        {
            if (m_socket == null)
            {
                debugBuilder.Append("No active connection!");
                throw new Exception("No active connection!");
            }

            if (m_settings == null)
            {
                debugBuilder.Append("No available SMTP connection!");
                throw new Exception("No available SMTP connection!");
            }

            if (from == null)
            {
                debugBuilder.Append("From address is null!");
                throw new Exception("From address is null!");
            }

            if (recipients == null)
            {
                debugBuilder.Append("Recipients address is null!");
                throw new Exception("Recipients address is null!");
            }

            if (recipients.Count == 0)
            {
                debugBuilder.Append("No recipients specified!");
                throw new Exception("No recipients specified!");
            }

            string responseCode = "";
            string responseText = "";

            string mailFrom = m_settings.MailFrom;
            if (mailFrom == null || mailFrom.Length == 0)
            {
                mailFrom = (from.Additional.Length == 0) ?
                    string.Format("<{0}>", from.Address) :
                    string.Format("<{0}> {1}", from.Address, from.Additional);
            }
            else
            {
                mailFrom = mailFrom.Trim("<>".ToCharArray());
                mailFrom = string.Format("<{0}>", mailFrom);
            }

            m_lastCommand = string.Format("MAIL FROM:{0}\r\n", mailFrom);
            await SendCommandAsync(m_lastCommand);

            SmtpResponse response = null;
            // In pipelined mode this reply is not read here; it is collected after DATA.
            if (!(m_usePipelining && m_settings.PIPELINING))
            {
                response = await ReadResponseAsync();
                responseCode = response.Code;
                responseText = response.Text;
                if (responseCode[0] != '2')
                {
                    throw new SmtpException(responseCode, responseText)
                    {
                        ErrorLog = debugBuilder.ToString(),
                        Settings = m_settings.Copy(),
                        Command = m_lastCommand
                    };
                }
            }

            DsnNotification notification = m_settings.DeliveryNotification;
            // The configured notification is still sent when the server lacks DSN support, unless
            // IgnoreDeliveryNotificationError is set.
            if (!m_dsnSupported && m_settings.IgnoreDeliveryNotificationError)
            {
                notification = DsnNotification.None;
            }

            AddressCollection2 recipientList = recipients;
            int acceptedCount = 0;
            for (int i = 0; i < recipientList.Count; i++)
            {
                MailAddress2 recipient = recipientList[i];
                m_lastCommand = recipient.ToRcptToString();

                // Custom RCPT parameters are used only for recipients without Additional text;
                // otherwise the line from ToRcptToString is sent unchanged.
                if (recipient.Additional.Length == 0 && notification != DsnNotification.None)
                {
                    string notify = "";
                    // NEVER takes precedence over the other flags and is sent alone.
                    if ((notification & DsnNotification.Never) == DsnNotification.Never)
                    {
                        notify = "NOTIFY=NEVER";
                    }
                    else
                    {
                        if ((notification & DsnNotification.OnSuccess) == DsnNotification.OnSuccess)
                        {
                            notify = "SUCCESS,";
                        }
                        if ((notification & DsnNotification.OnFailure) == DsnNotification.OnFailure)
                        {
                            notify += "FAILURE,";
                        }
                        if ((notification & DsnNotification.Delay) == DsnNotification.Delay)
                        {
                            notify += "DELAY,";
                        }

                        // Trailing commas are removed, so OnSuccess plus OnFailure gives
                        // "SUCCESS,FAILURE" and then "NOTIFY=SUCCESS,FAILURE".
                        notify = notify.TrimEnd(", ".ToCharArray());
                        if (notify.Length > 0)
                        {
                            notify = "NOTIFY=" + notify;
                        }
                    }

                    // If the flags produced no keyword, the line from ToRcptToString is kept.
                    if (notify.Length > 0)
                    {
                        m_lastCommand = string.Format("RCPT TO:<{0}> {1} ORCPT=rfc822;{2}\r\n",
                            recipient.Address, notify, recipient.Address);
                    }
                }

                await SendCommandAsync(m_lastCommand);

                // Pipelined recipients are never checked or counted here, so the failure handling
                // below applies only to lockstep mode.
                if (m_usePipelining && m_settings.PIPELINING)
                {
                    continue;
                }

                response = await ReadResponseAsync();
                responseCode = response.Code;
                responseText = response.Text;

                if (responseCode[0] != '2')
                {
                    MailAddress2 failedRecipient = recipient.Copy();
                    SmtpException error = new SmtpException(responseCode, responseText);
                    error.ErrorLog = debugBuilder.ToString();
                    error.Settings = m_settings.Copy();
                    error.Command = m_lastCommand;
                    failedRecipient.InnerTag = error;
                    m_failedRecipients.Add(failedRecipient);

                    EventHandler<FailureEventArgs> handlers =
                        EventRegistrationTokenTable<EventHandler<FailureEventArgs>>
                            .GetOrCreateEventRegistrationTokenTable(ref m_rcptFailedTable).InvocationList;

                    // The event is raised only when more recipients remain. For example, with
                    // three recipients and the second refused, handlers receive SendNext preset
                    // from m_sendNextOnFailure and can clear it to abort. A refusal of the last
                    // recipient skips the event and is decided by m_sendNextOnFailure alone.
                    if (handlers != null && i < recipientList.Count - 1)
                    {
                        FailureEventArgs eventArgs = new FailureEventArgs();
                        eventArgs.Error = responseText;
                        eventArgs.Rcpt = recipient.Address;
                        eventArgs.SendNext = m_sendNextOnFailure;
                        handlers.Invoke(this, eventArgs);

                        if (!eventArgs.SendNext)
                        {
                            throw error;
                        }
                    }
                    else if (!m_sendNextOnFailure)
                    {
                        throw error;
                    }
                }
                else
                {
                    acceptedCount++;
                }
            }

            // When every recipient was refused but sending continued, this throws using the last
            // reply received.
            if (!m_usePipelining || !m_settings.PIPELINING)
            {
                if (acceptedCount == 0)
                {
                    throw new SmtpException(responseCode, responseText)
                    {
                        ErrorLog = debugBuilder.ToString(),
                        Settings = m_settings.Copy(),
                        Command = m_lastCommand
                    };
                }
            }

            // Null content ends the call after the recipients are sent, without issuing DATA.
            if (content == null)
            {
                return;
            }

            m_lastCommand = "DATA\r\n";
            await SendCommandAsync(m_lastCommand);

            if (m_usePipelining && m_settings.PIPELINING)
            {
                // The replies to MAIL FROM, each RCPT TO and DATA are read here in one pass, with
                // the sender and recipient list passed along.
                await ReadPipelineResponsesAsync(from, recipients);
            }
            else
            {
                response = await ReadResponseAsync();
                responseCode = response.Code;
                responseText = response.Text;
                // A reply starting with 2 or 3 is accepted; DATA normally answers with a 3xx code
                // inviting the message body.
                if (responseCode[0] != '3' && responseCode[0] != '2')
                {
                    throw new SmtpException(responseCode, responseText)
                    {
                        ErrorLog = debugBuilder.ToString(),
                        Settings = m_settings.Copy(),
                        Command = m_lastCommand
                    };
                }
            }

            m_bBusy = true;
            // The byte counters are set for this message before writing: m_sentBytes starts at
            // zero and m_totalBytes holds the full length. m_bBusy is true only while
            // SendBytesAsync runs.
            m_sentBytes = 0;
            m_totalBytes = content.Length;

            // Only a placeholder with the byte count goes to the debug log and the status report,
            // not the message itself.
            m_lastCommand = string.Format("[Data Stream: {0}]\r\n", content.Length);
            debugBuilder.Append(m_lastCommand);
            await ReportStatusAsync(m_lastCommand);

            await SendBytesAsync(content);
            m_bBusy = false;

            // This reads the server's reply to the transmitted message body.
            response = await ReadResponseAsync();
            responseCode = response.Code;
            responseText = response.Text;
            if (responseCode[0] != '3' && responseCode[0] != '2')
            {
                throw new SmtpException(responseCode, responseText)
                {
                    ErrorLog = debugBuilder.ToString(),
                    Settings = m_settings.Copy(),
                    Command = m_lastCommand
                };
            }
        }

        async Task SendRawAsync(
            MailMessageImpl sender
        )
        {
            try
            {
                // The message's DeliveryNotification temporarily replaces the configured one,
                // because SendDataAsync reads it from m_settings; the saved value is written back
                // after a completed send.
                DsnNotification savedNotification = DsnNotification.None;
                if (m_settings != null)
                {
                    savedNotification = m_settings.DeliveryNotification;
                    m_settings.DeliveryNotification = sender.DeliveryNotification;
                }

                byte[] content = sender.EncodedContent;
                // An empty ReturnPath address falls back to From for the MAIL FROM sender.
                MailAddress2 readAddress = (sender.ReturnPath.Address.Length == 0) ? sender.From : sender.ReturnPath;
                AddressCollection2 recipients = sender.Recipients;

                await SendDataAsync(content, readAddress, recipients);

                if (m_settings != null)
                {
                    m_settings.DeliveryNotification = savedNotification;
                }
            }
            catch (Exception ex)
            {
                // The message is kept in lastError, which the closures clear before each run, and
                // the exception is then rethrown.
                lastError = ex.Message;
                throw ex;
            }
        }

        async Task SendQueueAsync(
            SmtpServer2 settings,
            MailMessageImpl message,
            string instance,
            string queueUser,
            string queuePassword,
            string queueHost
        )
        {
            StringBuilder xmlBody = new StringBuilder();

            // QueuePostData produces the payload bytes, which are sent base64-encoded in
            // 76-character lines separated by CRLF inside PostData.
            byte[] content = QueuePostData(this, settings, message);

            xmlBody.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            xmlBody.Append(string.Format("<EARequestBody><QueueRequest>"));

            // The Instance element is written only when an instance string is supplied.
            if (instance != null)
            {
                xmlBody.Append(string.Format("<Instance>{0}</Instance>", instance));
            }

            xmlBody.Append("<PostData>");

            var encodedData = MimeHelper.EncodeBase64Lines(content, 76, "\r\n");
            xmlBody.Append(Encoding.UTF8.GetString(encodedData, 0, encodedData.Length));
            xmlBody.Append("</PostData>");

            xmlBody.Append(string.Format("</QueueRequest></EARequestBody>"));

            string requestBody = xmlBody.ToString();

            // The whole XML request is UTF-8 encoded before the HTTP post.
            content = Encoding.UTF8.GetBytes(requestBody);

            m_bBusy = true;

            string xmlContent = await SendHttpPostRequest(queueUser, queuePassword, queueHost, content);

            m_bBusy = false;

            XmlDocument doc = new XmlDocument();

            doc.LoadXml(xmlContent);

            IXmlNode docNode = doc.DocumentElement;
            // The reply must contain QueueResponse/ResponseCode under its root element; if it is
            // absent, a generic 500 error is thrown.
            IXmlNode node = ((IXmlNodeSelector)docNode).SelectSingleNode("QueueResponse/ResponseCode");

            string responseCode = "NoError";

            if (node == null)
            {
                throw new Exception("500 server internal error!");
            }

            responseCode = node.InnerText.Trim("\r\n \t".ToCharArray());
            // The comparison covers at most the first seven characters, ignoring case, so any code
            // beginning with "noerror" counts as success.
            if (String.Compare(responseCode, 0, "NoError", 0, "NoError".Length, StringComparison.OrdinalIgnoreCase) != 0 )
            {
                node = ((IXmlNodeSelector)docNode).SelectSingleNode("QueueResponse/ResponseMessage");
                string responseMessage = "Server Error";

                if (node != null)
                {
                    responseMessage = node.InnerText;
                }

                throw new SmtpException(responseCode, responseMessage);
            }
        }

        /// <summary>
        /// Captures a message and client so that RunAsync, given a cancellation token, clears
        /// lastError, stores the token on the client and starts SendRawAsync.
        /// </summary>
        private sealed class RunClosure
        {
            public MailMessageImpl Message;
            public SmtpClient2 Client;

            internal Task RunAsync(CancellationToken s)
            {
                Client.lastError = "";
                Client.m_cancelToken = s;
                return Client.SendRawAsync(Message);
            }
        }

        /// <summary>
        /// Captures arguments for SendQueueAsync, passed by position: Server becomes the instance,
        /// UserName and Password the queue credentials, and Domain the queue host.
        /// </summary>
        private sealed class SendParamsClosure
        {
            public SmtpServer2 Content;
            public MailMessageImpl Message;
            public string Server;
            public string UserName;
            public string Password;
            public string Domain;
            public SmtpClient2 Client;

            internal Task RunAsync(CancellationToken s)
            {
                Client.lastError = "";
                Client.m_cancelToken = s;
                return Client.SendQueueAsync(Content, Message, Server, UserName, Password, Domain);
            }
        }
    }
}
