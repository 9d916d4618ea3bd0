/*
 * Sends a MIME message through an Exchange Web Services endpoint and also handles the SMTP
 * greeting step. SendAsync wraps the base64 message in a SOAP CreateItem envelope, works out the
 * URL, clears the shared log and address state, and calls sendHttpRequestAsync. That method posts
 * the body in timed blocks, raises status and progress events, and returns the UTF-8 response
 * text. SendAsync then reads the response code from that text and throws SmtpException when it is
 * not NoError. SmtpHeloProcess sends EHLO or HELO, requires a 2xx reply, and records STARTTLS,
 * PIPELINING and DSN support in fields. All of these methods append to the same log and report
 * each step through OnComandReply.
 */
namespace CalsaFen{

using System;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.Data.Xml.Dom;
using Windows.Foundation.Collections;

internal sealed partial class SmtpClient2 : ISmtpClientClass{

    /// <summary>
    /// Posts postData as text/xml with credentials taken from username and password, and returns
    /// the response body decoded as UTF-8; any exception is first appended to log and then
    /// rethrown.
    /// </summary>
    internal async Task<string> sendHttpRequestAsync(String url, String username, String password, byte[] postData)
    {
        try
        {
        HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
        String strDomain = username;
        String strPassword = password;
        String strNetworkName = "";
        int nLoc = strDomain.IndexOf("\\");
        if (nLoc != -1)
        {
            strNetworkName = strDomain.Substring(0, nLoc);
            strDomain = strDomain.Substring(nLoc + 1);
        }

        if (strNetworkName.Length == 0)
        {
            webRequest.Credentials = new NetworkCredential(strDomain, strPassword);
        }
        else
        {
            webRequest.Credentials = new NetworkCredential(strDomain, strPassword, strNetworkName);
        }

        if (strNetworkName.Length == 0)
        {
            webRequest.Credentials = new NetworkCredential(strDomain, strPassword);
        }
        else
        {
            webRequest.Credentials = new NetworkCredential(strDomain, strPassword, strNetworkName);
        }

        webRequest.Method = "POST";
        webRequest.ContentType = "text/xml";

        log.Append("Ready to post data\r\n");
        await OnComandReply("Ready to post data\r\n");


        // The Connected and Authorized events fire once the request stream is open, before any
        // server reply has been read.
        Stream requestStream = await webRequest.GetRequestStreamAsync();

        EventHandler<StatusEventArgs> handlers = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref mOnSending).InvocationList;

        if (handlers != null)
        {
            StatusEventArgs args = new StatusEventArgs();
            args.Status = "Connected";
            handlers(this, args);
        }

        handlers = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref mOnAuthorized).InvocationList;

        if (handlers != null)
        {
            StatusEventArgs args = new StatusEventArgs();
            args.Status = "Authorized";
            handlers(this, args);
        }

        // The body is written in blocks of at most SO_MAX_MSG_SIZE bytes; for a limit of 8192 and
        // 20000 bytes the blocks are 8192, 8192 and 3616.
        int nSent = 0;
        int nLeft = postData.Length - nSent;
        int nBlock;

        while (nLeft > 0)
        {
            if (nLeft > SO_MAX_MSG_SIZE)
            {
                nBlock = SO_MAX_MSG_SIZE;
            }
            else
            {
                nBlock = nLeft;
            }

            // A fresh timer is made for every block, so m_Timeout (seconds) limits each write
            // separately and not the whole upload.
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            try
            {
                tokenSource.CancelAfter(m_Timeout * 1000);

                // With no caller token only the timeout applies; otherwise the linked source lets
                // either the timeout or m_cts stop the write.
                if (m_cts == CancellationToken.None)
                {
                    await requestStream.WriteAsync(postData, nSent, nBlock, tokenSource.Token);
                }
                else
                {
                    var newTokenSource = CancellationTokenSource.CreateLinkedTokenSource(m_cts, tokenSource.Token);
                    await requestStream.WriteAsync(postData, nSent, nBlock, newTokenSource.Token);
                }
            }
            catch (TaskCanceledException)
            {
                // Checking which source fired tells a timeout apart from cancellation by the
                // caller, and each becomes a different exception message.
                if (tokenSource.IsCancellationRequested)
                {
                    throw new System.Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                }
                else
                {
                    throw new System.Exception("Operation was cancelled!");
                }
            }

            nSent += nBlock;
            nLeft -= nBlock;

            // Progress is reported after every block with the running byte count and the full body
            // length.
            EventHandler<TransferProgressEventArgs> handlers1 = EventRegistrationTokenTable<EventHandler<TransferProgressEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref mOnSendContent).InvocationList;

            if (handlers1 != null)
            {
                TransferProgressEventArgs args = new TransferProgressEventArgs();
                args.Sent = nSent;
                args.Total = postData.Length;
                handlers1(this, args);
            }

            tokenSource = null;
        }

        log.Append("End to post data\r\n");
        await OnComandReply("End to post data\r\n");

        log.Append("Ready to get data\r\n");
        await OnComandReply("Ready to get data\r\n");
        // The response is requested only after the whole body has been written.
        WebResponse objResponse = await webRequest.GetResponseAsync();


        log.Append("End to get data\r\n");
        await OnComandReply("End to get data\r\n");

        // The request stream is disposed and the variable is reused to hold the response stream.
        requestStream.Dispose();
        requestStream = objResponse.GetResponseStream();


        byte[] data = await Read(requestStream, 0);
        requestStream.Dispose();
        objResponse.Dispose();
        String strResponse = Encoding.UTF8.GetString(data, 0, data.Length);
        log.Append(strResponse);

        await OnComandReply(strResponse);
        return strResponse;
        }
        catch (Exception exp) 
        {
            log.Append(exp.ToString());
            throw exp;
        }
    }

    internal async Task SendAsync(SmtpServer2 server, byte[] mail)
    {
            m_oServer = server.Copy();

            // The message travels as base64 inside t:MimeContent; m_saveToSentItems chooses
            // SendAndSaveCopy into the sentitems folder, otherwise SendOnly.
            StringBuilder strPostData = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
            strPostData.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n<soap:Body>\r\n");

            if (m_saveToSentItems)
            {
                strPostData.Append("<CreateItem MessageDisposition=\"SendAndSaveCopy\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n");
                strPostData.Append("<SavedItemFolderId>\r\n<t:DistinguishedFolderId Id=\"sentitems\" />\r\n</SavedItemFolderId>\r\n");
            }
            else
            {
                strPostData.Append("<CreateItem MessageDisposition=\"SendOnly\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n");
            }

            strPostData.Append("<Items>\r\n<t:Message>\r\n<t:MimeContent CharacterSet=\"utf-8\" >\r\n");
            strPostData.Append(Convert.ToBase64String(mail));
            strPostData.Append("</t:MimeContent>\r\n</t:Message>\r\n</Items>\r\n");
            strPostData.Append("</CreateItem>\r\n</soap:Body>\r\n</soap:Envelope>\r\n");

            // The logged copy of the envelope shows only the message length in place of the base64
            // content, which keeps large bodies out of the log.
            String strLogData =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n" +
            "<soap:Body>\r\n" +
            "<CreateItem MessageDisposition=\"SendAndSaveCopy\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n" +
            "<SavedItemFolderId>\r\n" +
            "<t:DistinguishedFolderId Id=\"sentitems\" />\r\n" +
            "</SavedItemFolderId>\r\n" +
            "<Items>\r\n" +
            "<t:Message>\r\n";
            strLogData += String.Format("[data steam] {0}\r\n", mail.Length);
            strLogData += "</t:Message>\r\n" +
            "</Items>\r\n" +
            "</CreateItem>\r\n" +
            "</soap:Body>\r\n" +
            "</soap:Envelope>\r\n";

            String strURL = m_oServer.Server;

            if (strURL.IndexOf("/") == -1)
            {
                strURL += "/ews/exchange.asmx";
            }

            // Only the first four characters are compared, ignoring case, so values that already
            // start with "http" or "HTTPS" keep their scheme.
            if (string.Compare(strURL, 0, "http", 0, "http".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (m_oServer.ConnectType == ConnectionMode.ConnectNormal)
                {
                    strURL = String.Format("http://{0}", strURL);
                }
                else
                {
                    strURL = String.Format("https://{0}", strURL);
                }
            }

            // The log, m_extraInfo and m_addresses are reset at the start of each send, so the log
            // holds only this send's conversation.
            log.Remove(0, log.Length);

            m_extraInfo = "";
            m_addresses.Clear();

            log.Append("Resolving server ...\r\n");
            log.Append(m_oServer.ToConversationString());
            log.Append("\r\n");

            await OnComandReply(log.ToString());

            byte[] postData = Encoding.UTF8.GetBytes(strPostData.ToString());

            log.Append("Prepare PostData\r\n");
            log.Append(strLogData);

            await OnComandReply("Prepare PostData\r\n");
            await OnComandReply(strLogData);

            String strResult = await sendHttpRequestAsync(strURL, m_oServer.User, m_oServer.Password, postData);

            // The quit event is raised after the HTTP response has arrived and before that
            // response is parsed.
            EventHandler<StatusEventArgs> handlers = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref mOnQuit).InvocationList;

            if (handlers != null)
            {
                StatusEventArgs args = new StatusEventArgs();
                args.Status = "Disconnecting ...";
                handlers(this, args);
            }

            // parse response and see whether we got an error message
            var doc = new Windows.Data.Xml.Dom.XmlDocument();
            // LoadXml throws if the response is not well-formed XML, so a non-XML reply fails here
            // and not at the code check.
            doc.LoadXml(strResult);
            var ns = new Windows.Foundation.Collections.PropertySet();
            ns.Add("s", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.Add("t", "http://schemas.microsoft.com/exchange/services/2006/types");
            ns.Add("m", "http://schemas.microsoft.com/exchange/services/2006/messages");
            var body = doc.DocumentElement;
            String strResponseClass;

            // The prefixes s, t and m are bound above for this XPath, which reads only the first
            // CreateItemResponseMessage.
            IXmlNode node = body.SelectSingleNodeNS("s:Body/m:CreateItemResponse/m:ResponseMessages/m:CreateItemResponseMessage/m:ResponseCode", ns);

            // A response without a ResponseCode element is treated as success.
            strResponseClass = "NoError";

            if (node != null)
            {
                strResponseClass = node.InnerText.Trim("\r\n \t".ToCharArray());
            }

            // Any code that does not begin with NoError, ignoring case, is thrown with MessageText
            // as detail, or "Server Error" when that element is missing.
            if (String.Compare(strResponseClass, 0, "NoError", 0, "NoError".Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                node = body.SelectSingleNodeNS("s:Body/m:CreateItemResponse/m:ResponseMessages/m:CreateItemResponseMessage/m:MessageText", ns);
                String strErr = "Server Error";
                if (node != null)
                {
                    strErr = node.InnerText;
                }

                throw new SmtpException(strResponseClass, strErr);
            }
    }

    /// <summary>
    /// Returns the upper-cased greeting reply so the caller can search it for further extensions.
    /// </summary>
    private async Task<String> SmtpHeloProcess(SmtpServer2 server, bool bSSL)
    {
        String strOption;

        this.m_bSupportXPipe = false;

        // EHLO is used when it is requested, when both user and password are non-empty, or when
        // delivery notification is wanted, since authentication and DSN need the extended
        // greeting.
        if (server.EHLO || (server.User.Length > 0 && server.Password.Length > 0) || server.DeliveryNotification != SmtpDeliveryNotification.NDN_NONE)
        {
            // Extended SMTP, send EHLO
            await SmtpCmdProcess(String.Format("EHLO {0}\r\n", server.HeloDomain));
        }
        else
        {
            // Send HELO
            await SmtpCmdProcess(String.Format("HELO {0}\r\n", server.HeloDomain));
        }

        String strCode = "";
        String strLastResp = "";

        SmtpResponse result = await SmtpResponseProcess();

        strCode = result.Code;
        strLastResp = result.Text;

        // Check reply code
        if (strCode[0] != '2')
        {
            // The exception carries the log so far, a copy of the server settings and m_extraInfo
            // so the caller can report the failed exchange.
            throw new SmtpException(strCode, strLastResp) { extraInfo = log.ToString(), oServer = m_oServer.Copy(), addressInfo = m_extraInfo };
        }

        // Upper-casing makes the keyword searches below case-insensitive.
        strOption = strLastResp.ToUpper();

        // Keywords are found as substrings anywhere in the reply text, not matched against whole
        // lines.
        if (strOption.IndexOf("STARTTLS") != -1)
        {
            this.m_bSecureTransfer = true;
        }
        else
        {
            this.m_bSecureTransfer = false;
        }


        if (strOption.IndexOf("PIPELINING") != -1)
        {
            this.m_bSupportXPipe = true;
        }
        else
        {
            this.m_bSupportXPipe = false;
        }

        // DSN must be followed by CRLF, so it is recognized only at the end of a reply line;
        // without it, requested notification throws code 500 unless
        // IgnoreDeliveryNotificationError is set.
        if (strOption.IndexOf("DSN\r\n") != -1)
        {
            this.m_bSupportDSN = true;
        }
        else
        {
            this.m_bSupportDSN = false;
            if (server.DeliveryNotification != SmtpDeliveryNotification.NDN_NONE
                && !server.IgnoreDeliveryNotificationError)
            {
                throw new SmtpException("500", "No supported DSN marshal found - Server does not support DeliveryNotification!") { extraInfo = log.ToString(), oServer = m_oServer.Copy(), addressInfo = m_extraInfo };
            }
        }

        // The remaining extension handling gets the upper-cased options and whether the link is
        // SSL.
        await SmtpEhloOptionsProcess(server, bSSL, strOption);

        return strOption;
    }
}

}
