/*
 * Opens an SMTP session in the mode the server settings ask for, or submits a message over
 * Exchange WebDAV, and writes each step to the conversation log. ConnectCoreAsync resets the
 * per-connection flags, opens the socket and reads the greeting. It then either authenticates in
 * plain text, upgrades to SSL at once, or issues STARTTLS and upgrades before authenticating
 * again. DavSubmitAsync builds a drafts URL and a submission URI from the alias and a fresh
 * message id, then sends the data. If the server answers 440, it logs in with forms-based
 * authentication and tries exactly once more.
 */
using System;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;

namespace CalsaFen
{
internal sealed partial class SmtpClientCore : ISmtpClientClass
{
    private async Task ConnectCoreAsync(SmtpServer2 server)
    {
        try
        {
            ServerProtocol protocol = ServerProtocol.SMTP;
            // A null server leaves the protocol as SMTP, so the two Exchange checks below only
            // reject servers whose protocol is set.
            if (server != null)
            {
                protocol = server.Protocol;
            }
            if (protocol == ServerProtocol.ExchangeEWS)
            {
                throw new Exception("Exchange Web Service does not support this method!");
            }
            if (protocol == ServerProtocol.ExchangeWebDav)
            {
                throw new Exception("Exchange WebDav does not support this method!");
            }
            // The working copy is what the rest of the connection reads and changes, for example
            // EHLO below, so the caller's object stays as it was.
            currentServer = server.Copy();
            isSendingData = false;
            isSslConnection = false;
            // These flags are reset before each connect; isStartTlsSupported is read again once
            // the EHLO exchange has run.
            isStartTlsSupported = false;
            await ConnectAsync(currentServer.Server, currentServer.Port);
            ConnectionMode connectType = currentServer.ConnectType;
            if (connectType == ConnectionMode.ConnectNormal)
            {
                await ReadGreetingAsync();
                await AuthenticateAsync(currentServer, true);
                return;
            }
            if (connectType == ConnectionMode.ConnectSSLAuto)
            {
                // Auto mode picks STARTTLS only for ports 25 and 587; any other port, such as 465,
                // gets a direct SSL upgrade before the greeting.
                connectType = (currentServer.Port == 25 || currentServer.Port == 587) ? ConnectionMode.ConnectSTARTTLS : ConnectionMode.ConnectDirectSSL;
            }
            if (connectType == ConnectionMode.ConnectDirectSSL)
            {
                // The current subscribers are read from the token table, and a "Securing ..."
                // status is raised only if there is at least one.
                EventHandler<StatusEventArgs> securingHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref securingTokens).InvocationList;
                if (securingHandler != null)
                {
                    securingHandler(this, new StatusEventArgs { Status = "Securing ..." });
                }
                CancellationTokenSource timeoutSource = new CancellationTokenSource();
                try
                {
                    // The timeout is given in seconds and converted to milliseconds, so 30 becomes
                    // 30000.
                    timeoutSource.CancelAfter(timeoutSeconds * 1000);
                    // Without a caller token only the timeout can cancel the upgrade; otherwise a
                    // linked source lets either the timeout or the caller cancel it.
                    if (cancellationToken == CancellationToken.None)
                    {
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(timeoutSource.Token);
                    }
                    else
                    {
                        CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(linkedSource.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Which source fired decides the message: the timeout gives the
                    // connection-timeout text, and anything else is reported as a user cancel.
                    if (timeoutSource.IsCancellationRequested) throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    else throw new Exception("Operation was cancelled!");
                }
                isSslConnection = true;
                // In direct SSL mode the greeting is read only after the handshake, because the
                // server sends it over the encrypted channel.
                await ReadGreetingAsync();
                await AuthenticateAsync(currentServer, true);
                return;
            }
            if (connectType == ConnectionMode.ConnectSTARTTLS || connectType == ConnectionMode.ConnectTryTLS)
            {
                await ReadGreetingAsync();
                currentServer.EHLO = true;
                // The first pass with false uses EHLO to learn the server's extensions, and its
                // returned reply text is kept for a possible fallback sign-in.
                string starttls_greeting = await AuthenticateAsync(currentServer, false);
                if (!isStartTlsSupported && connectType == ConnectionMode.ConnectTryTLS)
                {
                    // TryTLS falls back to signing in over the unencrypted connection when the
                    // server does not offer STARTTLS; STARTTLS mode goes on and fails at the reply
                    // check instead.
                    await SignInAsync(currentServer, true, starttls_greeting);
                    return;
                }
                string replyCode = "";
                string replyText = "";
                await SendTextAsync("STARTTLS\r\n");
                SmtpResponse res = await ReadResponseAsync();
                replyCode = res.Code;
                replyText = res.Text;
                // Only a reply code that starts with '2', such as 220, lets the upgrade go ahead;
                // any other code throws with the full conversation and the last command attached.
                if (replyCode[0] != '2')
                {
                    throw new SmtpException(replyCode, replyText)
                    {
                        Conversation = smtpConversation.ToString(),
                        Server = currentServer.Copy(),
                        Command = lastCommand
                    };
                }
                EventHandler<StatusEventArgs> securingHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref securingTokens).InvocationList;
                if (securingHandler != null)
                {
                    securingHandler(this, new StatusEventArgs { Status = "Securing ..." });
                }
                CancellationTokenSource timeoutSource = new CancellationTokenSource();
                try
                {
                    timeoutSource.CancelAfter(timeoutSeconds * 1000);
                    if (cancellationToken == CancellationToken.None)
                    {
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(timeoutSource.Token);
                    }
                    else
                    {
                        CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(linkedSource.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    if (timeoutSource.IsCancellationRequested) throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    else throw new Exception("Operation was cancelled!");
                }
                isSslConnection = true;
                // After the TLS upgrade the session starts over, so authentication runs again on
                // the secured socket, this time with true.
                await AuthenticateAsync(currentServer, true);
            }
        }
        catch (Exception ex)
        {
            // The message is stored in lastErrorMessage before the exception is thrown again.
            lastErrorMessage = ex.Message;
            throw ex;
        }
    }

    private async Task DavSubmitAsync(SmtpServer2 serverInfo, byte[] buffer)
    {
        // Cookies are cleared so each submission starts without session cookies left from an
        // earlier call.
        cookies = null;
        currentServer = serverInfo.Copy();
        string alias = currentServer.Alias;

        // An empty alias falls back to the user name.
        if (alias.Length == 0)
            alias = currentServer.User;

        // A domain prefix is cut off, so "CORP\joe" becomes "joe".
        int domIndex = alias.IndexOf("\\");
        if (domIndex != -1)
            alias = alias.Substring(domIndex + 1);

        string localID = "";

        long ticks = DateTime.Now.Ticks;

        // The counter is used and then incremented, and it wraps to 0 once it passes 90, so ids
        // draw on values 0 through 90.
        string strId = MimeHelper.GenerateMessageId(localID, ReplyQuoteStyle.EASendMailStyle, ticks, messageIdCounter++);

        if (messageIdCounter > 90)
        {
            messageIdCounter = 0;
        }
        // The first character of the generated id is dropped. If an '@' is present, the text is
        // then cut to end two characters before the last '@'; otherwise only the final character
        // is dropped.
        strId = strId.Substring(1);

        domIndex = strId.LastIndexOf('@');
        if (domIndex != -1)
            strId = strId.Substring(0, domIndex - 1);
        else
            strId = strId.Substring(0, strId.Length - 1);

        string url = currentServer.Server;
        string foldername = serverInfo.Drafts;

        if (foldername.Length == 0)
        {
            foldername = "drafts";
        }

        // The default path is built only when the server setting has no '/', for example "host"
        // becomes "host/exchange/joe/drafts/ID.eml".
        if (url.IndexOf("/") == -1)
        {
            url = url + "/exchange/" + alias + "/" + foldername + "/" + strId + ".eml";
        }

        // A scheme is added only if the URL does not already start with "http": plain mode gets
        // http and every other mode gets https.
        if (string.Compare(url, 0, "http", 0, "http".Length) != 0)
        {
            if (currentServer.ConnectType == ConnectionMode.ConnectNormal)
            {
                url = "http://" + url;
            }
            else
            {
                url = "https://" + url;
            }
        }

        string submissionURI = url;
        int index = url.IndexOf("/" + alias + "/");
        if (index != -1)
        {
            submissionURI = url.Substring(0, index + alias.Length + 2);
            submissionURI += "##DavMailSubmissionURI##/";
        }

        // The conversation log, the last command and the failed recipients are cleared so the log
        // describes only this submission.
        smtpConversation.Remove(0, smtpConversation.Length);
        lastCommand = "";
        recipientsFailed.Clear();
        smtpConversation.Append("Resolving server ...\r\n");
        smtpConversation.Append(currentServer.ToConversationString());
        smtpConversation.Append("\r\n");
        await AppendLogAsync(smtpConversation.ToString());

        smtpConversation.Append("Prepare PUT DATA\r\n");
        await AppendLogAsync("Prepare PUT DATA\r\n");

        smtpConversation.Append(url);
        smtpConversation.Append("\r\n");
        await AppendLogAsync(url);
        await AppendLogAsync("\r\n");

        // The handler is read once, before the try, and both the first-attempt path and the retry
        // path use it.
        EventHandler<StatusEventArgs> disconnectingHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref disconnectingTokens).InvocationList;

        try
        {
            await SendMailByDavAsync(url, currentServer.User, currentServer.Password, buffer, submissionURI);

            if (disconnectingHandler != null)
            {
                disconnectingHandler(this, new StatusEventArgs { Status = "Disconnecting ..." });
            }
            return;
        }
        //When status code is 440 must re-build the request
        catch (WebException ex)
        {
            // An error with no response, or with any status other than 440, is passed up
            // unchanged.
            HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;
            if (errorResponse == null)
                throw ex;
            if ((int)errorResponse.StatusCode != 440)
                throw ex;
        }

        // After a 440 the code logs in through forms-based authentication and sends once more; a
        // second failure is not caught here.
        await FbaLoginAsync(url, serverInfo);
        await SendMailByDavAsync(url, currentServer.User, currentServer.Password, buffer, submissionURI);

        if (disconnectingHandler != null)
        {
            disconnectingHandler(this, new StatusEventArgs { Status = "Disconnecting ..." });
        }
    }
}
}
