/*
 * Runs the session-level work of a mail client: sending a composed message, sending raw message
 * bytes, checking recipients against a server, and logging in to an OWA form endpoint. Each send
 * path first looks at the server's protocol. Exchange EWS and WebDav go to SendMessageAsync or
 * SendByWebDavAsync, and any other protocol negotiates with the server, sends, then calls
 * QuitInternalAsync. Each failure is stored in lastErrorMessage before being rethrown. The small
 * state classes at the end clear that message, store a cancellation token on the client and start
 * one of these paths.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{

    sealed partial class SmtpClient2 : ISmtpClientClass
    {
        /// <summary>
        /// Checks recipients by running a full SMTP session that passes null as the message body.
        /// The envelope sender is ReturnPath when its address is non-empty and From otherwise. With
        /// an empty ReturnPath address and a From of "a@x", for example, "a@x" is sent.
        /// </summary>
        private async Task ValidateRecipientsAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            try
            {
                MailProtocol protocol = MailProtocol.SMTP;
                if (server != null)
                    protocol = (MailProtocol)server.Protocol;

                // When server is null, protocol stays SMTP, so both Exchange checks are skipped
                // and the null check below raises the error.
                if (protocol == MailProtocol.ExchangeEWS)
                {
                    // Each error text goes into the smtpConversation transcript and, through the
                    // catch below, into lastErrorMessage.
                    smtpConversation.Append("Exchange Web Service does not support this method!");
                    throw new Exception("Exchange Web Service does not support this method!");
                }

                if (protocol == MailProtocol.ExchangeWebDav)
                {
                    smtpConversation.Append("Exchange WebDav does not support this method!");
                    throw new Exception("Exchange WebDav does not support this method!");
                }

                if (server == null || server.Server.Length == 0)
                {
                    smtpConversation.Append("No SMTP server specified!");
                    throw new Exception("No SMTP server specified!");
                }
                // Negotiation must come before sending. QuitInternalAsync is reached only when
                // both earlier steps succeed.
                await NegotiateAsync(server);

                await SendCommonAsync(null, mail.ReturnPath.Address.Length == 0 ? mail.From : mail.ReturnPath, mail.Recipients);

                await QuitInternalAsync();
            }
            catch (Exception ep)
            {
                this.lastErrorMessage = ep.Message;
                throw ep;
            }
        }

        /// <summary>
        /// Sends prebuilt message bytes. The Exchange routes get the bytes unchanged. The SMTP
        /// route first fills in a missing sender or recipient list from the message's own headers.
        /// </summary>
        private async Task SendRawMailCoreAsync(SmtpServer2 smtpServer, byte[] eMailBody, MailAddress2 from, AddressCollection2 recipients)
        {
            try
            {
                if (smtpServer == null || smtpServer.Server.Length == 0)
                    throw new Exception("No server specified!");

                MailProtocol protocol = MailProtocol.SMTP;
                if (smtpServer != null)
                {
                    protocol = (MailProtocol)smtpServer.Protocol;
                    // Validate runs before the protocol dispatch, so it applies to the Exchange
                    // routes too.
                    smtpServer.Validate();
                }

                if (protocol == MailProtocol.ExchangeEWS)
                {
                    await SendMessageAsync(smtpServer, eMailBody);
                    return;
                }

                if (protocol == MailProtocol.ExchangeWebDav)
                {
                    await SendByWebDavAsync(smtpServer, eMailBody);
                    return;
                }

                // Get address info from email: the envelope sender and the recipients
                ByteCursor buffer = (ByteCursor)eMailBody;
                // address, offset and len are out values of ParseNamedHeader and are reused across
                // every header search below.
                string address = "";
                int offset = 0;
                int len = 0;

                // Get From header of email if user doesn't set From property.
                if (from == null && MimeHelper.ParseNamedHeader(buffer, "From", ref address, ref offset, ref len))
                    from = new MailAddress2(address);

                // Get recipients.
                if (recipients == null)
                {
                    StringBuilder sb = new StringBuilder();

                    // Each header search works on a fresh clone, so it starts at the top of the
                    // message and leaves buffer where it was.
                    ByteCursor current = buffer.Clone();
                    while (MimeHelper.ParseNamedHeader(current, "To", ref address, ref offset, ref len))
                    {
                        // The cursor moves forward by the len that the parse reported, so the next
                        // search looks past this header. offset and len are then reset for that
                        // search.
                        current = current + len;

                        offset = 0;
                        len = 0;

                        // Addresses are joined with a trailing comma each. Two To headers "a@x"
                        // and "b@y" give "a@x,b@y,", which AddressCollection2 then parses.
                        sb.Append(address);
                        sb.Append(",");
                    }

                    recipients = new AddressCollection2(sb.ToString(), true);
                    // The builder is cleared so the Cc list does not contain the To addresses
                    // again.
                    sb.Remove(0, sb.Length);

                    current = buffer.Clone();
                    while (MimeHelper.ParseNamedHeader(current, "Cc", ref address, ref offset, ref len))
                    {
                        current = current + len;

                        offset = 0;
                        len = 0;

                        sb.Append(address);
                        sb.Append(",");
                    }

                    AddressCollection2 tempaddrs = new AddressCollection2(sb.ToString(), true);
                    // Cc and Bcc entries are appended one by one onto the collection built from
                    // To.
                    for (int i = 0; i < tempaddrs.Count; i++)
                        recipients.Add(tempaddrs[i]);

                    sb.Remove(0, sb.Length);

                    current = buffer.Clone();
                    while (MimeHelper.ParseNamedHeader(current, "Bcc", ref address, ref offset, ref len))
                    {
                        current = current + len;

                        offset = 0;
                        len = 0;

                        sb.Append(address);
                        sb.Append(",");
                    }

                    tempaddrs = new AddressCollection2(sb.ToString(), true);
                    for (int i = 0; i < tempaddrs.Count; i++)
                        recipients.Add(tempaddrs[i]);
                }

                await NegotiateAsync(smtpServer);

                await SendCommonAsync(eMailBody, from, recipients);

                await QuitInternalAsync();
            }
            catch (Exception ep)
            {
                this.lastErrorMessage = ep.Message;
                throw ep;
            }
        }

        /// <summary>
        /// Sends a composed message. For Exchange, the message is encoded for the chosen protocol
        /// and handed off. For SMTP, the message's delivery-notification option is set on the
        /// object returned by server.Copy(), and that object is used for the negotiation.
        /// </summary>
        private async Task ConnectAndSendAsync(SmtpServer2 server, MailMessageImpl mail)
        {
            Exception pendingError = null;
            try
            {
                if (server != null)
                {
                    server.Validate();

                    if (server.Protocol == ServerProtocol.ExchangeEWS)
                    {
                        await SendMessageAsync(server, mail.u_EncodedContent(MailProtocol.ExchangeEWS));
                        return;
                    }

                    if (server.Protocol == ServerProtocol.ExchangeWebDav)
                    {
                        await SendByWebDavAsync(server, mail.u_EncodedContent(MailProtocol.ExchangeWebDav));
                        return;
                    }
                }

                if (server == null || server.Server.Length == 0)
                {
                    smtpConversation.Append("No SMTP server specified!");
                    throw new Exception("No SMTP server specified!");
                }

                // The negotiation below uses smtpserver, not server, so it sees the
                // DeliveryNotification value set here.
                SmtpServer2 smtpserver = server.Copy();
                smtpserver.DeliveryNotification = (DsnNotifyOptions)mail.DeliveryNotification;

                await NegotiateAsync(smtpserver);

                await SendMailCoreAsync(mail);

                await QuitInternalAsync();
            }
            catch (Exception ep)
            {
                // Send mail failed.
                this.lastErrorMessage = ep.Message;

                // With no log file name, or an empty one, the error is rethrown at once. Otherwise
                // it is kept and rethrown only after it has been written to the log.
                if (this.logFileName == null)
                    throw ep;

                if (this.logFileName.Length == 0)
                    throw ep;

                pendingError = ep;
            }

            if (pendingError != null)
            {
                // The message goes to AppendLogAsync first, then the original exception
                // is rethrown.
                await AppendLogAsync(pendingError.Message);
                throw pendingError;
            }
        }

        /// <summary>
        /// Posts the user's credentials to the OWA form login page derived from url. On success it
        /// keeps the response cookies in the cookies field.
        /// </summary>
        private async Task TryFormBasedAuthentication(SmtpServer2 oServer, string url)
        {
            try
            {
                string owaUri = url.Substring(0, url.IndexOf("/", 8)) + "/exchweb/bin/auth/owaauth.dll";

                // The mailbox alias comes from currentSmtpServer, falling back to its User when
                // empty. The posted credentials come from oServer.
                string alias = currentSmtpServer.Alias;
                if (alias.Length == 0)
                    alias = currentSmtpServer.User;

                int pos = alias.IndexOf("\\");
                if (pos != -1)
                    alias = alias.Substring(pos + 1);

                string destination = url.Substring(0, url.IndexOf("/", 8)) + "/exchange/" + alias;

                HttpWebRequest request = WebRequest.Create(owaUri) as HttpWebRequest;

                string username = oServer.User;
                string password = oServer.Password;

                request.Method = "POST";
                request.CookieContainer = new CookieContainer();
                request.ContentType = "application/x-www-form-urlencoded";

                // Each form field is URL-encoded so that characters such as '&' or '=' in the
                // password do not break the body.
                byte[] bPostData = Encoding.UTF8.GetBytes(
                        string.Format("destination={0}&username={1}&password={2}",
                            WebUtility.UrlEncode(destination), WebUtility.UrlEncode(username), WebUtility.UrlEncode(password)));

                smtpConversation.Append("Try Form-Based Authentication\r\n");
                await AppendLogAsync("Try Form-Based Authentication\r\n");

                Stream requestStream = await request.GetRequestStreamAsync();

                await requestStream.WriteAsync(bPostData, 0, bPostData.Length);

                WebResponse res = await request.GetResponseAsync();

                requestStream.Dispose();

                HttpWebResponse response = (HttpWebResponse)res;

                // A successful login is judged only by the count of cookies returned: fewer than
                // two counts as a failure.
                if (response.Cookies.Count < 2)
                {
                    throw new Exception("Failed to login to OWA FBA. Be sure your domain and password are correct.");
                }

                cookies = response.Cookies;
            }
            catch (Exception ep)
            {
                // The full exception text, including its stack trace, is added to the transcript
                // before it is rethrown.
                smtpConversation.Append(ep.ToString());
                smtpConversation.Append("\r\n");
                throw ep;
            }
        }

        /// <summary>
        /// Holds the arguments for a send so it can later be started with only a cancellation
        /// token.
        /// </summary>
        private sealed class SendMailState
        {
            public SmtpClient2 Client;
            public SmtpServer2 Server;
            public MailMessageImpl Message;

            public Task SendAsync(CancellationToken token)
            {
                Client.lastErrorMessage = "";
                // The token is stored in the client's field rather than passed to
                // ConnectAndSendAsync.
                Client.cancellationToken = token;
                return Client.ConnectAndSendAsync(Server, Message);
            }
        }

        /// <summary>
        /// Same pattern as SendMailState, but it starts the recipient check instead of a send.
        /// </summary>
        private sealed class TestRecipientsState
        {
            public SmtpClient2 Client;
            public SmtpServer2 Server;
            public MailMessageImpl Message;

            public Task SendViaServerAsync(CancellationToken token)
            {
                Client.lastErrorMessage = "";
                Client.cancellationToken = token;
                return Client.ValidateRecipientsAsync(Server, Message);
            }
        }

        /// <summary>
        /// Holds the raw bytes and the optional sender and recipients. Either may be null, in which
        /// case SendRawMailCoreAsync reads them from the message headers.
        /// </summary>
        private sealed class SendRawMailState
        {
            public SmtpClient2 Client;
            public SmtpServer2 Server;
            public byte[] RawContent;
            public MailAddress2 Sender;
            public AddressCollection2 Recipients;

            public Task SendRawAsync(CancellationToken token)
            {
                Client.lastErrorMessage = "";
                Client.cancellationToken = token;
                return Client.SendRawMailCoreAsync(Server, RawContent, Sender, Recipients);
            }
        }
    }
}
