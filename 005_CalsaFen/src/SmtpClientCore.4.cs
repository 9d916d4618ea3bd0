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
            currentServer = server.Copy();
            isSendingData = false;
            isSslConnection = false;
            isStartTlsSupported = false;
            await WriteLineAsync(currentServer.Server, currentServer.Port);
            ConnectionMode connectType = currentServer.ConnectType;
            if (connectType == ConnectionMode.ConnectNormal)
            {
                await ReadGreetingAsync();
                await AuthenticateAsync(currentServer, true);
                return;
            }
            if (connectType == ConnectionMode.ConnectSSLAuto)
            {
                connectType = (currentServer.Port == 25 || currentServer.Port == 587) ? ConnectionMode.ConnectSTARTTLS : ConnectionMode.ConnectDirectSSL;
            }
            if (connectType == ConnectionMode.ConnectDirectSSL)
            {
                EventHandler<StatusEventArgs> socketReaderEventHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref securingTokens).InvocationList;
                if (socketReaderEventHandler != null)
                {
                    socketReaderEventHandler(this, new StatusEventArgs { Status = "Securing ..." });
                }
                CancellationTokenSource linkedCts = new CancellationTokenSource();
                try
                {
                    linkedCts.CancelAfter(timeoutSeconds * 1000);
                    if (cancellationToken == CancellationToken.None)
                    {
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(linkedCts.Token);
                    }
                    else
                    {
                        CancellationTokenSource linkedCts2 = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, linkedCts.Token);
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(linkedCts2.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    if (linkedCts.IsCancellationRequested) throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    else throw new Exception("Operation was cancelled!");
                }
                isSslConnection = true;
                await ReadGreetingAsync();
                await AuthenticateAsync(currentServer, true);
                return;
            }
            if (connectType == ConnectionMode.ConnectSTARTTLS || connectType == ConnectionMode.ConnectTryTLS)
            {
                await ReadGreetingAsync();
                currentServer.EHLO = true;
                string rsp = await AuthenticateAsync(currentServer, false);
                string starttls_greeting = rsp;
                if (!isStartTlsSupported && connectType == ConnectionMode.ConnectTryTLS)
                {
                    await SignInAsync(currentServer, true, starttls_greeting);
                    return;
                }
                string extcap = "";
                string extdata = "";
                await SendTextAsync("STARTTLS\r\n");
                SmtpResponse res = await ReadResponseAsync();
                extcap = res.Code;
                extdata = res.Text;
                if (extcap[0] != '2')
                {
                    throw new SmtpException(extcap, extdata)
                    {
                        Conversation = smtpConversation.ToString(),
                        Server = currentServer.Copy(),
                        Command = lastCommand
                    };
                }
                EventHandler<StatusEventArgs> socketReaderEventHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref securingTokens).InvocationList;
                if (socketReaderEventHandler != null)
                {
                    socketReaderEventHandler(this, new StatusEventArgs { Status = "Securing ..." });
                }
                CancellationTokenSource linkedCts = new CancellationTokenSource();
                try
                {
                    linkedCts.CancelAfter(timeoutSeconds * 1000);
                    if (cancellationToken == CancellationToken.None)
                    {
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(linkedCts.Token);
                    }
                    else
                    {
                        CancellationTokenSource linkedCts2 = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, linkedCts.Token);
                        await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentServer.Server)).AsTask(linkedCts2.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    if (linkedCts.IsCancellationRequested) throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                    else throw new Exception("Operation was cancelled!");
                }
                isSslConnection = true;
                await AuthenticateAsync(currentServer, true);
            }
        }
        catch (Exception ex)
        {
            lastErrorMessage = ex.Message;
            throw ex;
        }
    }

    private async Task DavSubmitAsync(SmtpServer2 serverInfo, byte[] buffer)
    {
        cookies = null;
        currentServer = serverInfo.Copy();
        string aliasTest = currentServer.Alias;

        if (aliasTest.Length == 0)
            aliasTest = currentServer.User;

        int domIndex = aliasTest.IndexOf("\\");
        if (domIndex != -1)
            aliasTest = aliasTest.Substring(domIndex + 1);

        string localID = "";
        int localPID = 0;

        DateTime timeCreated = DateTime.Now;
        long ticks = timeCreated.Ticks;

        string strId = MimeHelper.GenerateMessageId(localID, (ReplyQuoteStyle)localPID, ticks, messageIdCounter++);

        if (messageIdCounter > 90)
        {
            messageIdCounter = 0;
        }
        strId = strId.Substring(1);

        domIndex = strId.LastIndexOf('@');
        if (domIndex != -1)
            strId = strId.Substring(0, domIndex - 1);
        else
            strId = strId.Substring(0, strId.Length - 1);

        string server = currentServer.Server;
        string foldername = serverInfo.Drafts;

        if (foldername.Length == 0)
        {
            foldername = "drafts";
        }

        if (server.IndexOf("/") == -1)
        {
            server = server + "/exchange/" + aliasTest + "/" + foldername + "/" + strId + ".eml";
        }

        if (string.Compare(server, 0, "http", 0, "http".Length) != 0)
        {
            if (currentServer.ConnectType == ConnectionMode.ConnectNormal)
            {
                server = "http://" + server;
            }
            else
            {
                server = "https://" + server;
            }
        }

        string submissionURI = server;
        int index = server.IndexOf("/" + aliasTest + "/");
        if (index != -1)
        {
            submissionURI = server.Substring(0, index + aliasTest.Length + 2);
            submissionURI += "##DavMailSubmissionURI##/";
        }

        smtpConversation.Remove(0, smtpConversation.Length);
        lastCommand = "";
        recipientsFailed.Clear();
        smtpConversation.Append("Resolving server ...\r\n");
        smtpConversation.Append(currentServer.ToConversationString());
        smtpConversation.Append("\r\n");
        await ConnectAsync2(smtpConversation.ToString());

        smtpConversation.Append("Prepare PUT DATA\r\n");
        await ConnectAsync2("Prepare PUT DATA\r\n");

        smtpConversation.Append(server);
        smtpConversation.Append("\r\n");
        await ConnectAsync2(server);
        await ConnectAsync2("\r\n");

        EventHandler<StatusEventArgs> socketReaderEventHandler = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref disconnectingTokens).InvocationList;

        try
        {
            await SendMailAsync3(server, currentServer.User, currentServer.Password, buffer, submissionURI);

            if (socketReaderEventHandler != null)
            {
                socketReaderEventHandler(this, new StatusEventArgs { Status = "Disconnecting ..." });
            }
            return;
        }
        //When status code is 440 must re-build the request
        catch (WebException ex)
        {
            HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;
            if (errorResponse == null)
                throw ex;
            if ((int)errorResponse.StatusCode != 440)
                throw ex;
        }

        await SendCommandAsync(serverInfo, server);
        await SendMailAsync3(server, currentServer.User, currentServer.Password, buffer, submissionURI);

        if (socketReaderEventHandler != null)
        {
            socketReaderEventHandler(this, new StatusEventArgs { Status = "Disconnecting ..." });
        }
    }
}
}
