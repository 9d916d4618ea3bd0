using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using System.Threading.Tasks;
using System.Text;
using Windows.Storage.Streams;
using Windows.Data.Xml.Dom;
using Windows.Foundation.Collections;

namespace CalsaFen
{
    sealed internal partial class SmtpSender : ISmtpClientClass
    {
        async private Task AuthenticateXOAuth2Async(SmtpServerConfig serverConfig, byte[] oauthToken)
        {
            currentSmtpServer = serverConfig.Copy();
            String server = currentSmtpServer.Server;
            // This is a plain colon search, so a server already written with a scheme is taken to
            // have a port.
            if (server.IndexOf(":") == -1)
                server = server + ":25";
            if(String.Compare(server, 0, "smtp://", 0, "smtp://".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (currentSmtpServer.ConnectType == ConnectionType.ConnectSSLAuto)
                    server = "smtp://" + server;
                else
                    server = "smtp://" + server;
            }
            // Emptying the buffer and failed-recipient list starts a fresh session, so nothing
            // from an earlier call reaches this log.
            smtpConversation.Remove(0, smtpConversation.Length);
            lastCommand = "";
            recipientsFailed.Clear();

            smtpConversation.Append("EHLO ");
            smtpConversation.Append(currentSmtpServer.ToConversationString());
            smtpConversation.Append("\r\n");
            await AppendLogAsync(smtpConversation.ToString());

            String strXOAUTH = "XOAUTH2 ";
            strXOAUTH += System.Convert.ToBase64String(oauthToken);
            strXOAUTH += "\r\n";
            String strClearSASL = "AUTHENTICATE XOAUTH2";
            // The logged count is the token's byte count; for example, 30 bytes gives
            // "AUTHENTICATE XOAUTH2 30".
            strClearSASL += $" {oauthToken.Length}";
            strClearSASL += "\r\n";
            byte[] cmdXOAUTH = Encoding.UTF8.GetBytes(strXOAUTH);

            smtpConversation.Append("\r\n");
            smtpConversation.Append(strClearSASL);
            await AppendLogAsync("\r\n");
            await AppendLogAsync(strClearSASL);

            String strMsgBack = await HttpPost(server, currentSmtpServer.User, currentSmtpServer.Password, cmdXOAUTH);

            // The null-conditional call skips raising the event when no handler is registered;
            // otherwise it fires before the reply is parsed.
            EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref authorizedHandlers).InvocationList?.Invoke(this, new SmtpStatusEventArgs { Status = "XOAUTH2" });
		
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(strMsgBack);
            var nsmgr = new PropertySet();
            nsmgr.Add("ns", "urn:schemas-microsoft-com:office:office");
            nsmgr.Add("u2", "urn:schemas-microsoft-com:xml-analysis:exception");
            nsmgr.Add("err", "urn:schemas-microsoft-com:xml-analysis:server-exception-5");
		
            XmlElement root = xdoc.DocumentElement;
            IXmlNode err = root.SelectSingleNodeNS("/Error/u2:description", nsmgr);
            // With no prefixed description in the reply, source stays "smtp" and the method
            // returns without throwing.
            string source = "smtp";

            if (err != null)
            {
                source = err.InnerText.Trim("<>".ToCharArray());
            }
            if(String.Compare(source, 0, "smtp", 0, "smtp".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // The message is read from the unprefixed description element, and the fixed text
                // is used when that element is missing.
                err = root.SelectSingleNodeNS("/Error/description", nsmgr);
                String message = "XOAUTH2 failed.";
                if (err != null)
                {
                    message = err.InnerText;
                }
                throw new SmtpException(source, message);
            }
        }
    }
}
