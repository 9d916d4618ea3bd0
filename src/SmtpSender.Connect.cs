/*
 * Opens an SMTP session over a Windows Runtime socket and brings it to a ready, authenticated
 * state, choosing plain, direct SSL or STARTTLS from the settings' connect mode. ConnectAsyncInner
 * copies the settings, connects the socket, reads the server greeting through ReadGreetingAsync,
 * and calls HelloAndAuthenticateAsync, upgrading the socket to SSL first or midway depending on
 * the mode. The session's cancellationToken field, which SendMessageAsyncState.RunAsync assigns,
 * is linked with a per-upgrade timeout so that a timeout and a caller cancellation raise different
 * errors. Any failure's message is recorded in lastErrorMessage before the exception is rethrown.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    internal sealed partial class SmtpSender : global::CalsaFen.ISmtpClientClass
    {
        /// <summary>
        /// Pairs a session with a message so that a send can be started later from a single
        /// RunAsync call carrying only a cancellation token.
        /// </summary>
        private sealed class SendMessageAsyncState
        {
            public global::CalsaFen.SmtpSender Session;

            public global::CalsaFen.MailMessage Message;

            /// <summary>
            /// Clears the previous error and stores the token on the session before sending,
            /// because the session's own methods read cancellationToken from that field rather than
            /// taking it as a parameter.
            /// </summary>
            public System.Threading.Tasks.Task RunAsync(System.Threading.CancellationToken cancellationToken)
            {
                this.Session.lastErrorMessage = "";
                this.Session.cancellationToken = cancellationToken;
                return this.Session.SendMessageCoreAsync(this.Message);
            }
        }

        async System.Threading.Tasks.Task ConnectAsyncInner(global::CalsaFen.SmtpServerConfig Settings)
        {
            try
            {
                // Protocol is SMTP unless the settings supply another one; the two Exchange
                // protocols are refused here with a message naming the client to use instead.
                global::CalsaFen.ServerProtocol Protocol = global::CalsaFen.ServerProtocol.SMTP;
                if (Settings != null)
                {
                    Protocol = Settings.Protocol;
                }

                if (Protocol == global::CalsaFen.ServerProtocol.ExchangeEWS)
                {
                    throw new Exception("Please invoke EWSClient.ConnectAsync.");
                }
                else if (Protocol == global::CalsaFen.ServerProtocol.ExchangeWebDav)
                {
                    throw new Exception("Please invoke WebDavClient.ConnectAsync.");
                }

                // Later steps work on currentSmtpServer, the result of Settings.Copy(), so the
                // STARTTLS branch can set EHLO on it and exceptions can attach a further Copy() of
                // it.
                this.currentSmtpServer = Settings.Copy();
                this.isSendingData = false;
                await this.ConnectSocketAsync(this.currentSmtpServer.Server, this.currentSmtpServer.Port);

                // ConnectNormal completes here and leaves ConnectMode unchanged, so neither SSL
                // branch below runs for it.
                global::CalsaFen.ConnectionType ConnectMode = this.currentSmtpServer.ConnectType;
                if (ConnectMode == global::CalsaFen.ConnectionType.ConnectNormal)
                {
                    await this.ReadGreetingAsync();
                    await this.HelloAndAuthenticateAsync(this.currentSmtpServer, true);
                }
                else if (ConnectMode == global::CalsaFen.ConnectionType.ConnectSSLAuto)
                {
                    // Auto mode maps the well-known submission ports to STARTTLS and every other
                    // port to direct SSL; for example, port 587 gives STARTTLS, while port 465
                    // gives ConnectDirectSSL.
                    ConnectMode = ((this.currentSmtpServer.Port == 25) || (this.currentSmtpServer.Port == 587)) ? global::CalsaFen.ConnectionType.ConnectSTARTTLS : global::CalsaFen.ConnectionType.ConnectDirectSSL;
                }


                if (ConnectMode == global::CalsaFen.ConnectionType.ConnectDirectSSL)
                {
                    // The invocation list is null when no handler is registered, so the status
                    // event is raised only when there is at least one subscriber.
                    EventHandler<SmtpStatusEventArgs> StatusHandlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.securingHandlers).InvocationList;
                    if (StatusHandlers != null)
                    {
                        SmtpStatusEventArgs statusChangedEventArgs = new SmtpStatusEventArgs();
                        statusChangedEventArgs.Status = "Initiate SSL";
                        StatusHandlers(this, statusChangedEventArgs);
                    }

                    System.Threading.CancellationTokenSource ConnectCancellation = new System.Threading.CancellationTokenSource();
                    try
                    {
                        // The timeout is in milliseconds; for example, a timeoutSeconds of 30 lets
                        // the SSL handshake run for at most 30000 ms.
                        ConnectCancellation.CancelAfter(this.timeoutSeconds * 1000);
                        // With no caller token, only the timeout token is passed; otherwise a
                        // linked source lets either the caller or the timeout cancel the
                        // handshake.
                        if (this.cancellationToken == System.Threading.CancellationToken.None)
                        {
                            await this.socket.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new global::Windows.Networking.HostName(this.currentSmtpServer.Server)).AsTask(ConnectCancellation.Token);
                        }
                        else
                        {
                            System.Threading.CancellationTokenSource LinkedCancellation = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, ConnectCancellation.Token);
                            await this.socket.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new global::Windows.Networking.HostName(this.currentSmtpServer.Server)).AsTask(LinkedCancellation.Token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Checking the timeout source tells the two cancellation causes apart: if
                        // it fired, the attempt timed out; otherwise the caller's token cancelled
                        // it.
                        if (ConnectCancellation.IsCancellationRequested)
                        {
                            throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        }

                        throw new Exception("User cancelled.");
                    }

                    // The flag is set only after the upgrade has completed, and the greeting is
                    // read over the encrypted stream because the socket was secured before any
                    // SMTP exchange.
                    this.isSslConnection = true;
                    await this.ReadGreetingAsync();
                    await this.HelloAndAuthenticateAsync(this.currentSmtpServer, true);
                }
                else if (ConnectMode == global::CalsaFen.ConnectionType.ConnectSTARTTLS)
                {
                    await this.ReadGreetingAsync();
                    // EHLO is forced because SMTP servers advertise STARTTLS only in the extended
                    // hello reply; the false argument marks this first hello as coming before the
                    // upgrade.
                    this.currentSmtpServer.EHLO = true;
                    await this.HelloAndAuthenticateAsync(this.currentSmtpServer, false);

                    string ReplyCode = "";
                    string ReplyText = "";
                    // The command text comes from the resource table; a reply whose code does not
                    // start with '2' aborts before the socket is upgraded.
                    await this.SendTextAsync(global::CalsaFen.ResourceStrings.LookupString("", 60052));
                    SmtpResponse LastResponse = await this.ReadResponseAsync();
                    ReplyCode = LastResponse.Code;
                    ReplyText = LastResponse.Text;
                    if (ReplyCode[0] != '2')
                    {
                        // The exception carries the conversation so far, a copy of the server
                        // settings and the last command, which lets the caller see where the
                        // exchange failed.
                        SmtpException ex = new SmtpException(ReplyCode, ReplyText);
                        ex.Conversation = this.smtpConversation.ToString();
                        ex.Server = this.currentSmtpServer.Copy();
                        ex.Command = this.lastCommand;
                        throw ex;
                    }

                    EventHandler<SmtpStatusEventArgs> ProgressHandlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.securingHandlers).InvocationList;
                    if (ProgressHandlers != null)
                    {
                        SmtpStatusEventArgs statusChangedEventArgs = new SmtpStatusEventArgs();
                        statusChangedEventArgs.Status = "Initiate SSL";
                        ProgressHandlers(this, statusChangedEventArgs);
                    }

                    // Same timeout and cancellation handling as the direct SSL branch, applied
                    // here to the upgrade that follows the accepted STARTTLS reply.
                    System.Threading.CancellationTokenSource CancelSource = new System.Threading.CancellationTokenSource();
                    try
                    {
                        CancelSource.CancelAfter(this.timeoutSeconds * 1000);
                        if (this.cancellationToken == System.Threading.CancellationToken.None)
                        {
                            await this.socket.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new global::Windows.Networking.HostName(this.currentSmtpServer.Server)).AsTask(CancelSource.Token);
                        }
                        else
                        {
                            System.Threading.CancellationTokenSource LinkedSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(this.cancellationToken, CancelSource.Token);
                            await this.socket.UpgradeToSslAsync(Windows.Networking.Sockets.SocketProtectionLevel.Ssl, new global::Windows.Networking.HostName(this.currentSmtpServer.Server)).AsTask(LinkedSource.Token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        if (CancelSource.IsCancellationRequested)
                        {
                            throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
                        }

                        throw new Exception("User cancelled.");
                    }

                    this.isSslConnection = true;
                    // No new greeting is read after the upgrade, since an SMTP server does not
                    // send one after STARTTLS; the hello is repeated with true to finish the
                    // session over TLS.
                    await this.HelloAndAuthenticateAsync(this.currentSmtpServer, true);
                }
            }
            catch (Exception ex)
            {
                // Keeps the message available on the session for callers that only inspect
                // lastErrorMessage, then lets the exception propagate.
                this.lastErrorMessage = ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// Reads one server reply and accepts it only when its code begins with '2'; any other
        /// reply becomes an SmtpException built the same way as in the STARTTLS step.
        /// </summary>
        async System.Threading.Tasks.Task ReadGreetingAsync()
        {
            string ReplyCode = "";
            string ReplyText = "";
            SmtpResponse Response = await this.ReadResponseAsync();
            ReplyCode = Response.Code;
            ReplyText = Response.Text;
            if (ReplyCode[0] != '2')
            {
                SmtpException ex = new SmtpException(ReplyCode, ReplyText);
                ex.Conversation = this.smtpConversation.ToString();
                ex.Server = this.currentSmtpServer.Copy();
                ex.Command = this.lastCommand;
                throw ex;
            }
        }
    }
}
