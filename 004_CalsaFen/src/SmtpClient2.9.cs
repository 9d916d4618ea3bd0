/*
 * Connects an SMTP client, authenticates it and checks the batch of replies that comes back for
 * pipelined commands. Connect copies the settings into lk, calls mw with the server and port, then
 * takes one of three paths: call mv and mr at once, upgrade to SSL first, or exchange EHLO, send
 * via mz, read a '2' reply with mx and upgrade in mid-session. On the TryTLS path, Connect may
 * instead hand the EHLO response to Authenticate and stop. SendClosure stores a cancellation token
 * in ls before Connect runs, and both SSL upgrades honour that token. CheckPipelinedResponses
 * expects replies in MAIL, RCPT and DATA order.
 */
namespace CalsaFen
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    sealed partial class SmtpClient2 : ISmtpClientClass
    {

        /// <summary>
        /// Returns the server text it was given in every case that does not throw. The real work is
        /// a side effect: it picks a mechanism, awaits the matching helper and raises the kv event.
        /// Nothing is attempted unless auth is required and both user and password are non-empty.
        /// </summary>
        async public Task<string> Authenticate(SmtpServer2 settings, bool authRequired, string server)
        {

            if (authRequired && settings.User.Length != 0 && settings.Password.Length != 0)
            {
                // authLine starts as the whole server text and is cut down only when an "AUTH "
                // capability is found. With an explicit AuthType and no AUTH line, the full text
                // is kept but only read by the automatic branch.
                string authLine = server;
                int pos = authLine.IndexOf("AUTH ");
                AuthType authType = settings.AuthType;
                if (pos == -1)
                {
                    // Automatic mode has nothing to choose from without an AUTH line, so it fails
                    // here. An explicit type goes on and is tried anyway.
                    if (authType == AuthType.AuthAuto)
                        throw new SmtpException("500", "No supported authentication marshal found!") { alt = ld.ToString(), als = lk.Copy(), alr = ll };
                }
                else
                {
                    // Keeps the text from "AUTH " to the end of that line. For example,
                    // "250-SIZE\n250 AUTH PLAIN LOGIN\n" becomes "AUTH PLAIN LOGIN".
                    authLine = authLine.Substring(pos);
                    pos = authLine.IndexOf('\n');
                    if (pos != -1)
                        authLine = authLine.Substring(0, pos);
                }
                if (authType == AuthType.AuthAuto)
                {
                    // The order of these checks sets the preference, not the server's order. "AUTH
                    // PLAIN LOGIN" selects LOGIN because LOGIN is tested first. "AUTH XOAUTH2
                    // PLAIN" selects PLAIN, since PLAIN is tested before XOAUTH2.
                    if (authLine.IndexOf("LOGIN") != -1)
                        authType = AuthType.AuthLogin;
                    else if (authLine.IndexOf("CRAM-MD5") != -1)
                        authType = AuthType.AuthCRAM5;
                    else if (authLine.IndexOf("NTLM") != -1)
                        authType = AuthType.AuthNTLM;
                    else if (authLine.IndexOf("PLAIN") != -1)
                        authType = AuthType.AuthPlain;
                    else if (authLine.IndexOf("MSN") != -1)
                        authType = AuthType.AuthMSN;
                    else if (authLine.IndexOf("XOAUTH2") != -1)
                        authType = AuthType.XOAUTH2;
                    else
                        throw new SmtpException("500", "No supported authentication marshal found!");
                }
                string host = settings.User;
                string password = settings.Password;
                switch (authType)
                {
                    case AuthType.AuthLogin:
                        await mc(host, password);
                        break;
                    case AuthType.AuthCRAM5:
                        await lz(host, password, null);
                        break;
                    case AuthType.AuthPlain:
                        await ly(host, password, null, null);
                        break;
                    // NTLM and MSN can be detected but are always rejected. A server that offers
                    // only these fails even in automatic mode.
                    case AuthType.AuthNTLM:
                        throw new SmtpException("500", "No supported authentication marshal found - NTLM!");
                    case AuthType.AuthMSN:
                        throw new SmtpException("500", "No supported authentication marshal found - MSN!");
                    case AuthType.XOAUTH2:
                        await mb(host, password, null, null, null);
                        break;
                };

                // The delegate is copied to a local before the null check, so the handler that was
                // checked is the one invoked.
                var callback = kv;
                if (callback != null)
                {
                    callback(this, new StatusEventArgs { Status = "Authorized" });
                }
            }

            return server;
        }

        /// <summary>
        /// Pairs a client with its settings so a send can be started from a method that receives
        /// only a cancellation token.
        /// </summary>
        sealed class SendClosure
        {
            public SmtpServer2 Settings;
            public SmtpClient2 Client;
            public SendClosure()
            {
            }

			internal Task StartSend(CancellationToken c)
			{
				// ls must be set before Connect. Both SSL upgrades read it to decide whether to
				// link the caller's token with their timeout.
				Client.ls = c;
				return Client.Connect(Settings);
			}
		}

		/// <summary>
		/// Any failure on any path is stored in lf as its message and then rethrown. Callers see
		/// the exception, and lf keeps its text.
		/// </summary>
		async public Task Connect(SmtpServer2 settings)
        {
            try
            {
                MailProtocol protocol = MailProtocol.SMTP;
                if (settings != null)
                {
                    protocol = settings.Protocol;
                }

                // The Exchange protocols are refused before any state is touched or any socket is
                // opened.
                if (protocol == MailProtocol.ExchangeEWS)
                {
                    throw new Exception("Exchange Web Service does not support this method!");
                }
                else if (protocol == MailProtocol.ExchangeWebDav)
                {
                    throw new Exception("Exchange WebDav does not support this method!");
                }

                // Work uses a copy of the settings. Later changes, such as setting EHLO to true,
                // do not reach the caller's object.
                lk = settings.Copy();
                // These flags are cleared on every call, so values from an earlier connection do
                // not carry over into this one.
                lg = false;
                ln = false;
                lq = false;
                await mw(lk.Server, lk.Port);

                ConnectionType connectMode = lk.ConnectType;

                if (connectMode == ConnectionType.ConnectNormal)
                {
                    await mv();
                    await mr(lk, true);
                }
                else
                {
                    if (connectMode == ConnectionType.ConnectSSLAuto)
                    {
                        // Automatic mode picks by port. 25 and 587 try STARTTLS, while any other
                        // port, such as 465, upgrades to SSL directly.
                        connectMode = (lk.Port == 25 || lk.Port == 587) ? ConnectionType.ConnectTryTLS : ConnectionType.ConnectDirectSSL;
                    }

                    if (connectMode == ConnectionType.ConnectDirectSSL)
                    {

                        {
                            var callback = ku;
                            if (callback != null)
                            {
                                callback(this, new StatusEventArgs { Status = "Securing ..." });
                            }

                        }

                        {
                            // CancelAfter takes milliseconds, so kz is a count of seconds. For
                            // example, kz = 30 gives a 30000 ms limit on the upgrade.
                            CancellationTokenSource directSslTimeout = new CancellationTokenSource();

                            try
                            {
                                directSslTimeout.CancelAfter(kz * 1000);

                                // With no caller token, only the timeout can cancel. Otherwise the
                                // linked source cancels when either the caller's token or the
                                // timeout fires.
                                if (ls == CancellationToken.None)
                                {
                                    await ky.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new Windows.Networking.HostName(lk.Server)).AsTask(directSslTimeout.Token);
                                }
                                else
                                {
                                    var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(ls, directSslTimeout.Token);
                                    await ky.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new Windows.Networking.HostName(lk.Server)).AsTask(linkedSource.Token);
                                }
                            }
                            catch (TaskCanceledException)
                            {
                                // The timeout source's own flag tells the two causes apart. If it
                                // is set, the timeout fired; if not, cancellation came from ls.
                                if (directSslTimeout.IsCancellationRequested)
                                {
                                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                                }
                                else
                                {
                                    throw new Exception("Operation was cancelled!");
                                }
                            }
                        }

                        // ln is set only after the upgrade succeeds. mv and mr then run over the
                        // secured stream.
                        ln = true;
                        await mv();
                        await mr(lk, true);
                    }
                    else if (connectMode == ConnectionType.ConnectSTARTTLS || connectMode == ConnectionType.ConnectTryTLS)
                    {
                        await mv();
                        // EHLO is forced on this path. mr is called with false before the upgrade
                        // and again with true after it.
                        lk.EHLO = true;
                        string response = await mr(lk, false);
                        string ehloResponse = response;
                        // When lq is still false after the EHLO exchange, TryTLS gives up on TLS.
                        // It authenticates over the plain connection and returns without
                        // upgrading.
                        if (lq == false && connectMode == ConnectionType.ConnectTryTLS)
                        {
                            await Authenticate(lk, true, ehloResponse);
                            return;
                        }

                        string code = "";
                        string message = "";

                        await mz("");

                        var reply = await mx();
                        code = reply.ng;
                        message = reply.nh;

                        // Only a reply that starts with '2' allows the upgrade. Any other code is
                        // thrown with the current state attached.
                        if (code[0] != '2')
                            throw new SmtpException(code, message) { alt = ld.ToString(), als = lk.Copy(), alr = ll };


                        {
                            var callback = ku;
                            if (callback != null)
                            {
                                callback(this, new StatusEventArgs { Status = "Securing ..." });
                            }
                        }

                        {
                            CancellationTokenSource startTlsTimeout = new CancellationTokenSource();

                            try
                            {
                                startTlsTimeout.CancelAfter(kz * 1000);

                                if (ls == CancellationToken.None)
                                {
                                    await ky.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new Windows.Networking.HostName(lk.Server)).AsTask(startTlsTimeout.Token);
                                }
                                else
                                {
                                    var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(ls, startTlsTimeout.Token);
                                    await ky.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new Windows.Networking.HostName(lk.Server)).AsTask(linkedSource.Token);
                                }
                            }
                            catch (TaskCanceledException)
                            {
                                if (startTlsTimeout.IsCancellationRequested)
                                {
                                    throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                                }
                                else
                                {
                                    throw new Exception("Operation was cancelled!");
                                }
                            }
                        }

                        // Marks the stream secure before the final mr call, just as the direct SSL
                        // path does.
                        ln = true;

                        await mr(lk, true);
                    }

                }

            }
            catch (Exception exp)
            {
                lf = exp.Message;
                throw exp;
            }

        }


        async public Task CheckPipelinedResponses(AddressCollection2 recipients, MailAddress2 sender)
        {
            string firstLine;
            string response = "";
            String[] lines = null;
            String pendingText = null;
            bool greetingChecked = false;
            while (true)
            {
                pendingText = response;
                // Each pass appends the next chunk read through nd with "\n" to the text gathered
                // so far. The whole text is split again every time.
                response = pendingText + await nd("\n");
                pendingText = null;

                // Empty entries are dropped, so blank lines do not shift the expected line
                // positions.
                lines = response.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // The first line is checked only once, on the first read. A failing code is taken
                // from before the first space, with "500" used when there is none.
                if (greetingChecked == false)
                {
                    greetingChecked = true;

                    firstLine = lines[0];
                    if (firstLine[0] != '2')
                    {
                        string sCode = null;
                        string sErrMsg = null;
                        int nCodePos = firstLine.IndexOf(" ");

                        sCode = "";
                        sErrMsg = "";

                        if (nCodePos == -1)
                            sCode = "500";
                        else
                            sCode = firstLine.Substring(0, nCodePos);

                        if (sCode.Length == 0)
                            sCode = "500";

                        sErrMsg = response;
                        throw new SmtpException(sCode, sErrMsg) { alt = ld.ToString(), als = lk.Copy(), alr = ll };
                    }
                }

                // Reading stops once there is one line per recipient plus two. With 2 recipients,
                // it waits for at least 4 lines.
                if (lines.Length >= recipients.Count + 2)
                    break;

            }

			// j is the index of the DATA reply. With 2 recipients, j = 3.
			int j = recipients.Count + 1;
            int k = 0;

            while (k < lines.Length)
            {

				string line = lines[k];
                int nCodePos = line.IndexOf(" ");

                string sCode = "";
                string sErrMsg = "";

                // A line with no space, or one that starts with a space, has no readable code. It
                // is reported as "500" with the whole response text.
                if (nCodePos == -1)
                {
                    sCode = "500";
                    sErrMsg = response;
                    throw new SmtpException(sCode, sErrMsg) { alt = ld.ToString(), als = lk.Copy(), alr = ll };
                }
                else
                {
                    sCode = line.Substring(0, nCodePos);
                }

                if (sCode.Length == 0)
                {
                    sCode = "500";
                    sErrMsg = response;
                    throw new SmtpException(sCode, sErrMsg) { alt = ld.ToString(), als = lk.Copy(), alr = ll };
                }

                sErrMsg = line;

                if (k == 0)
                {
                    if (sCode[0] != '2')
                        throw new SmtpException(sCode, sErrMsg) { alt = ld.ToString(), als = lk.Copy(), alr = "MAIL FROM: <" + sender.Address + ">\r\n" };
                }
                else if (k == j)
                {
                    // DATA must get a 3xx reply, and any further lines after it are ignored.
                    if (sCode[0] != '3')
                        throw new SmtpException(sCode, sErrMsg) { alt = ld.ToString(), als = lk.Copy(), alr = "DATA" };
                    break;
                }
                else
                {
                    // A failing RCPT reply at index k belongs to recipient k - 1. The exception is
                    // stored as InnerTag on a copy of that recipient, while the original recipient
                    // is added to lr.
                    if (sCode[0] != '2')
                    {
                        MailAddress2 rc = recipients[k - 1];
                        MailAddress2 rcpt = rc.Copy();
                        SmtpException ex1 = new SmtpException(sCode, sErrMsg);
                        ex1.alt = ld.ToString();
                        ex1.als = lk.Copy();
                        ex1.alr = ll;
                        rcpt.InnerTag = ex1;
                        lr.Add(rc);

                        var callback = kx;
                        if (callback != null)
                        {
                            // SendNext starts as lh, so the handler sees the default and can
                            // change it. If it ends up false, the batch stops with this
                            // recipient's exception.
                            var sf1 = new FailureEventArgs()
                            {
                                Error = sErrMsg,
                                Rcpt = rc.Address,
                                SendNext = lh
                            };

                            callback(this, sf1);
                            var bSkip = sf1.SendNext;

                            if (bSkip == false)
                                throw ex1;
                        }
                        else if (lh != true)
                            throw (ex1);

                    }
                }



                k++;

            }

        }




    }
}
