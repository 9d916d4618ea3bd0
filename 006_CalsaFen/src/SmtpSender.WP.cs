/*
 * Authenticates an SMTP account with an OAuth token by posting an XOAUTH2 command over HTTP and
 * checking the XML reply. The method normalizes the server address and resets the shared
 * conversation buffer, last command and failed-recipient list. It logs an EHLO line and a
 * length-only AUTHENTICATE line, then posts the base64 token. It raises the authorized event, then
 * throws SmtpException when the reply's error source does not start with smtp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Display;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.Storage.Streams;

namespace CalsaFen
{
    sealed internal partial class SmtpSender : ISmtpClientClass
    {
        private async Task AuthenticateXOAuth2Async(SmtpServerConfig serverConfig, byte[] oauthToken)
        {
            currentSmtpServer = serverConfig.Copy();
            String server = currentSmtpServer.Server;
            if (server.IndexOf(":") == -1)
                server = server + ":25";
            if(String.Compare(server, 0, "smtp://", 0, "smtp://".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (currentSmtpServer.ConnectType == ConnectType.ConnectSSLAuto)
                    server = "smtp://" + server;
                else
                    server = "smtp://" + server;
            }
            // Clearing the buffer first means the log receives only this call's EHLO line.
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
            // This carries the raw token byte count, not the base64 length: a 30-byte token gives
            // " 30", while its base64 text is 40 characters.
            strClearSASL += String.Format(" {0}", oauthToken.Length);
            strClearSASL += "\r\n";
            byte[] cmdXOAUTH = Encoding.UTF8.GetBytes(strXOAUTH);

            // Only the EHLO and length lines reach the conversation and the log; the base64 token
            // is sent only in the POST body.
            smtpConversation.Append("\r\n");
            smtpConversation.Append(strClearSASL);
            await AppendLogAsync("\r\n");
            await AppendLogAsync(strClearSASL);

            String strMsgBack = await HttpPost(server, currentSmtpServer.User, currentSmtpServer.Password, cmdXOAUTH);

            // Subscribers are notified before the reply is checked, so they see XOAUTH2 even when
            // the method then throws.
            EventHandler<SmtpStatusEventArgs> handler = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref authorizedHandlers).InvocationList;
            if (handler != null)
            {
                handler(this, new SmtpStatusEventArgs { Status = "XOAUTH2" });
            }
		
            XmlDocument xdoc = new XmlDocument();
            // A reply that is not well-formed XML makes LoadXml throw here, before any status
            // check.
            xdoc.LoadXml(strMsgBack);
            PropertySet nsmgr = new PropertySet();
            nsmgr.Add("ns", "urn:schemas-microsoft-com:office:office");
            nsmgr.Add("u2", "urn:schemas-microsoft-com:xml-analysis:exception");
            nsmgr.Add("err", "urn:schemas-microsoft-com:xml-analysis:server-exception-5");
		
            XmlElement root = xdoc.DocumentElement;
            IXmlNode err = root.SelectSingleNodeNS("/Error/u2:description", nsmgr);
            string source = "smtp";

            if (err != null)
            {
                // The angle brackets are trimmed, so "<SMTP>" becomes "SMTP" and passes the
                // case-insensitive check below.
                source = err.InnerText.Trim("<>".ToCharArray());
            }
            if(String.Compare(source, 0, "smtp", 0, "smtp".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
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
