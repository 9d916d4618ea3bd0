/*
 * Builds the byte stream for a queued message and manages the session socket. BuildMessageBytes
 * validates the optional server and encodes the mail with that server's protocol, or with SMTP
 * when no server is given. It then places delivery headers, including the settings header from
 * BuildSettingsHeader, ahead of the encoded content. The remaining members expose the timeout,
 * open a session through OpenSessionAsync, dispose the socket, and store or clear the cancellation
 * token before reset and quit.
 */
#pragma warning disable 1591
namespace CalsaFen
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Foundation;

    /// <summary>
    /// The SMTP client implementation behind the public SmtpClient
    /// </summary>
    internal sealed partial class SmtpClientCore : ISmtpClientClass
    {
        /// <summary>
        /// Builds the X-Delivery-Server header that carries the server settings.
        /// </summary>
        private static byte[] BuildSettingsHeader(SmtpServer2 server)
        {
            StringBuilder header = new StringBuilder();
            // The header name is followed by ";" and then each setting as name="value";. Each pair
            // is separated by CRLF plus a tab, which folds the header over several lines, and the
            // last pair (drafts) ends with a bare CRLF that closes the header.
            header.Append("X-Delivery-Server:;");

            // The host pair is written only when Server has non-whitespace characters; every other
            // pair is written even when its value is empty.
            if (server.Server.Trim().Length > 0)
            {
                header.Append(string.Format("host=\"{0}\";\r\n\t", server.Server));
            }

            header.Append(string.Format("port=\"{0}\";\r\n\t", server.Port));
            header.Append(string.Format("user=\"{0}\";\r\n\t", server.User));
            header.Append(string.Format("password=\"{0}\";\r\n\t", server.Password));
            header.Append(string.Format("mailfrom=\"{0}\";\r\n\t", server.MailFrom));
            header.Append(string.Format("helodomain=\"{0}\";\r\n\t", server.HeloDomain));
            // Booleans and enums are written as integers, so EHLO set to true gives ehlo="1" and
            // enums give their numeric value.
            header.Append(string.Format("ehlo=\"{0}\";\r\n\t", server.EHLO ? 1 : 0));
            header.Append(string.Format("connectType=\"{0}\";\r\n\t", (int)server.ConnectType));
            header.Append(string.Format("authType=\"{0}\";\r\n\t", (int)server.AuthType));
            header.Append(string.Format("socksProxyServer=\"{0}\";\r\n\t", server.SocksProxyServer));
            header.Append(string.Format("socksProxyPort=\"{0}\";\r\n\t", server.SocksProxyPort));
            header.Append(string.Format("socksProxyUser=\"{0}\";\r\n\t", server.SocksProxyUser));
            header.Append(string.Format("socksProxyPassword=\"{0}\";\r\n\t", server.SocksProxyPassword));
            header.Append(string.Format("proxyProtocol=\"{0}\";\r\n\t", (int)server.ProxyProtocol));
            header.Append(string.Format("protocol=\"{0}\";\r\n\t", (int)server.Protocol));
            header.Append(string.Format("alias=\"{0}\";\r\n\t", server.Alias));
            header.Append(string.Format("drafts=\"{0}\";\r\n", server.Drafts));

            // The settings header is encoded as UTF-8 whatever charset the mail uses.
            return Encoding.UTF8.GetBytes(header.ToString());
        }

        /// <summary>
        /// Builds the encoded message preceded by the delivery headers.
        /// </summary>
        private static byte[] BuildMessageBytes(SmtpClientCore client, SmtpServer2 server, MailMessageImpl mail)
        {
            if (server != null)
            {
                server.Validate();
            }

            // A non-empty X-DK-File value is blanked while the content is encoded and restored
            // afterwards. The encoded content therefore carries the header empty, and the value
            // goes out as a separate leading header.
            string dkFile = mail.Headers.GetValueOfKey("X-DK-File");
            if (dkFile.Length > 0)
            {
                mail.Headers.ReplaceHeader("X-DK-File", "");
            }

            ServerProtocol protocol = ServerProtocol.SMTP;
            if (server != null)
            {
                protocol = server.Protocol;
            }

            byte[] content = mail.u_EncodedContent((MailProtocol)protocol);

            if (dkFile.Length > 0)
            {
                mail.Headers.ReplaceHeader("X-DK-File", dkFile);
            }

            List<byte[]> parts = new List<byte[]>();

            if (dkFile.Length > 0)
            {
                // This leading header uses the mail's charset, unlike the UTF-8 settings and flag
                // headers.
                Encoding encoding = Encoding.GetEncoding(mail.Charset);
                parts.Add(encoding.GetBytes(string.Format("X-DK-File: {0}\r\n", dkFile)));
            }

            if (server != null)
            {
                parts.Add(BuildSettingsHeader(server));
            }

            // These three headers are added on every call, whether or not a server is given.
            parts.Add(Encoding.UTF8.GetBytes(string.Format("X-SaveCopy:{0}\r\n", client.SaveCopy ? "true" : "false")));
            parts.Add(Encoding.UTF8.GetBytes(string.Format("X-Charset:{0}\r\n", mail.Charset)));
            parts.Add(Encoding.UTF8.GetBytes(string.Format("X-DeliveryNotification:{0}\r\n", (int)mail.DeliveryNotification)));

            // X-Sender is added only when the mail has no non-blank one. It takes ReturnPath when
            // that address is non-empty and From otherwise.
            if (mail.Headers.GetValueOfKey("X-Sender").Trim().Length == 0)
            {
                string sender = "X-Sender:";
                if (mail.ReturnPath.Address.Length == 0)
                {
                    sender += mail.From.ToEncodedString(mail.HeaderEncoding, mail.Charset);
                }
                else
                {
                    sender += mail.ReturnPath.ToEncodedString(mail.HeaderEncoding, mail.Charset);
                }
                sender += "\r\n";
                parts.Add(Encoding.GetEncoding(mail.Charset).GetBytes(sender));
            }

            // X-Rcpt-To is likewise added only when missing or blank, listing every recipient
            // encoded with the mail's header encoding and charset.
            if (mail.Headers.GetValueOfKey("X-Rcpt-To").Trim().Length == 0)
            {
                string recipients = "X-Rcpt-To:";
                recipients += mail.Recipients.ToEncodedString(mail.HeaderEncoding, mail.Charset);
                recipients += "\r\n";
                parts.Add(Encoding.GetEncoding(mail.Charset).GetBytes(recipients));
            }

            // The list order is the output order: X-DK-File, settings, X-SaveCopy, X-Charset,
            // X-DeliveryNotification, X-Sender, X-Rcpt-To, then the encoded content.
            parts.Add(content);

            // Two passes over the parts: the first sums their lengths so the buffer is allocated
            // once, and the second copies each part in. For example, parts of 10, 40 and 300 bytes
            // give a 350-byte array, with the parts written at offsets 0, 10 and 50.
            int total = 0;
            foreach (byte[] part in parts)
            {
                total += part.Length;
            }

            byte[] data = new byte[total];
            int offset = 0;
            foreach (byte[] part in parts)
            {
                Buffer.BlockCopy(part, 0, data, offset, part.Length);
                offset += part.Length;
            }

            return data;
        }

        public int get_Timeout()
        {
            return timeoutSeconds;
        }

        /// <summary>
        /// The value is stored as given, with no range check.
        /// </summary>
        public void put_Timeout(int value)
        {
            timeoutSeconds = value;
        }

        /// <summary>
        /// Connect SMTP Server
        /// </summary>
        /// <param name="server">SMTP Server</param>
        public IAsyncAction ConnectAsync(SmtpServer2 server)
        {
            // Wraps OpenSessionAsync as a Windows Runtime IAsyncAction.
            return AsyncInfo.Run(async (token) =>
            {
                await OpenSessionAsync(server);
            });
        }

        #region ISmtpClientClass Members

        /// <summary>
        /// Close connection with smtp server
        /// </summary>
        public void Close()
        {
            // Any exception from Dispose is swallowed. Once the socket is cleared to null, later
            // calls do nothing.
            try
            {
                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public void Shutdown()
        {
            try
            {
                if (socket != null)
                {
                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Reset and Quit

        private Task ResetCoreAsync(CancellationToken token)
        {
            // The token is kept in a field for ResetInternalAsync, and the last error text is
            // cleared before the reset runs.
            cancellationToken = token;

            lastErrorMessage = "";

            return ResetInternalAsync();
        }

        private Task QuitCoreAsync(CancellationToken token)
        {
            // Quit ignores its token argument and stores CancellationToken.None, so a token left
            // by an earlier reset is no longer held in the field.
            cancellationToken = CancellationToken.None;
            return QuitInternalAsync();
        }

        #endregion
    }
}
