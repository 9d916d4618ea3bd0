using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace CalsaFen
{
    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        #region Encoding
        /// <summary>
        /// Builds the raw bytes handed to the transport: optional X-DK-File line, server config
        /// header, X-Charset, X-DeliveryNotification, optional X-Sender and X-Rcpt-To, then the
        /// encoded message. A null server skips validation and the server header and encodes as
        /// plain SMTP.
        /// </summary>
        private static System.Byte[] BuildMessageBytes(SmtpClient2 client, SmtpServer2 server, MailMessageImpl mail)
        {
            if (server != null)
            {
                server.Validate();
            }

            // The X-DK-File value is blanked before encoding and put back afterwards, so it never
            // appears inside the encoded content. It is written once, as the first routing line,
            // ahead of everything else.
            string dkFile = mail.Headers.GetValueOfKey("X-DK-File");
            if (dkFile.Length > 0)
            {
                mail.Headers.ReplaceHeader("X-DK-File", "");
            }

            MailProtocol protocol = MailProtocol.SMTP;
            if (server != null)
            {
                protocol = (MailProtocol)server.Protocol;
            }
            // Encoding must happen while X-DK-File is blank; moving this call after the restore
            // would put the header into the content as well as into the prefix.
            byte[] content = mail.u_EncodedContent(protocol);
            if (dkFile.Length > 0)
            {
                // Restores the caller's header so the mail object is left as it was passed in, as
                // long as encoding did not throw.
                mail.Headers.ReplaceHeader("X-DK-File", dkFile);
            }

            byte[] dkFileHeader = null;
            if (dkFile.Length > 0)
            {
                // Uses the mail's charset, so a file name outside ASCII is encoded the same way as
                // the content. An unknown charset name makes GetEncoding throw.
                Encoding encoding = Encoding.GetEncoding(mail.Charset);
                dkFileHeader = encoding.GetBytes(string.Format("X-DK-File: {0}\r\n", dkFile));
            }

            byte[] serverHeader = null;
            if (server != null)
            {
                serverHeader = BuildDeliveryServerHeader(server);
            }

            string senderText = "";
            byte[] senderHeader = null;
            // X-Sender is only added when the mail carries no non-blank X-Sender of its own. An
            // explicit header is never overwritten or duplicated.
            if (mail.Headers.GetValueOfKey("X-Sender").Trim().Length == 0)
            {
                senderText = "X-Sender:";
                // An empty return-path address falls back to From. Otherwise the return path wins,
                // even when it differs from From.
                if (mail.ReturnPath.Address.Length == 0)
                {
                    senderText += mail.From.ToEncodedString(mail.HeaderEncoding, mail.Charset);
                }
                else
                {
                    senderText += mail.ReturnPath.ToEncodedString(mail.HeaderEncoding, mail.Charset);
                }
                senderText += "\r\n";
                Encoding senderEncoding = Encoding.GetEncoding(mail.Charset);
                senderHeader = senderEncoding.GetBytes(senderText);
            }

            // Charset and notification lines are always UTF-8, unlike the sender and recipient
            // lines, which use the mail charset. The notification is written as its numeric enum
            // value, for example "X-DeliveryNotification:0\r\n".
            string charsetText = string.Format("X-Charset:{0}\r\n", mail.Charset);
            byte[] charsetHeader = Encoding.UTF8.GetBytes(charsetText);
            string notificationText = string.Format("X-DeliveryNotification:{0}\r\n", (int)mail.DeliveryNotification);
            byte[] notificationHeader = Encoding.UTF8.GetBytes(notificationText);

            string recipientText = "";
            byte[] recipientHeader = null;
            // Same rule as X-Sender: a caller-supplied non-blank X-Rcpt-To suppresses the
            // generated recipient list.
            if (mail.Headers.GetValueOfKey("X-Rcpt-To").Trim().Length == 0)
            {
                recipientText = "X-Rcpt-To:";
                recipientText += mail.Recipients.ToEncodedString(mail.HeaderEncoding, mail.Charset);
                recipientText += "\r\n";
                Encoding recipientEncoding = Encoding.GetEncoding(mail.Charset);
                recipientHeader = recipientEncoding.GetBytes(recipientText);
            }

            // Sizes the buffer exactly. Each optional piece counted here must also be copied
            // below, in the same order, or the offsets will no longer line up with the buffer
            // length.
            int headerLength = 0;
            if (dkFileHeader != null)
            {
                headerLength += dkFileHeader.Length;
            }
            if (serverHeader != null)
            {
                headerLength += serverHeader.Length;
            }
            headerLength += charsetHeader.Length;
            headerLength += notificationHeader.Length;
            if (senderHeader != null)
            {
                headerLength += senderHeader.Length;
            }
            if (recipientHeader != null)
            {
                headerLength += recipientHeader.Length;
            }

            // For example, header parts of 20, 30 and 25 bytes with 1000 bytes of content give a
            // 1075-byte buffer, and the content lands at offset 75.
            byte[] result = new byte[headerLength + content.Length];
            int offset = 0;
            if (dkFileHeader != null)
            {
                System.Buffer.BlockCopy(dkFileHeader, 0, result, offset, dkFileHeader.Length);
                offset += dkFileHeader.Length;
            }
            if (serverHeader != null)
            {
                System.Buffer.BlockCopy(serverHeader, 0, result, offset, serverHeader.Length);
                offset += serverHeader.Length;
            }
            System.Buffer.BlockCopy(charsetHeader, 0, result, offset, charsetHeader.Length);
            offset += charsetHeader.Length;
            System.Buffer.BlockCopy(notificationHeader, 0, result, offset, notificationHeader.Length);
            offset += notificationHeader.Length;
            if (senderHeader != null)
            {
                System.Buffer.BlockCopy(senderHeader, 0, result, offset, senderHeader.Length);
                offset += senderHeader.Length;
            }
            if (recipientHeader != null)
            {
                System.Buffer.BlockCopy(recipientHeader, 0, result, offset, recipientHeader.Length);
                offset += recipientHeader.Length;
            }
            System.Buffer.BlockCopy(content, 0, result, offset, content.Length);
            return result;
        }
        #endregion

        #region ImplAsync
        /// <summary>
        /// Each of these wrappers fills a state-machine struct and starts it by hand. State -1
        /// means not yet started. The builder is copied to a local for Start, and the Task is then
        /// read back from the struct field.
        /// </summary>
#if REPEATED_IN_008
        private System.Threading.Tasks.Task SendDataAsync(SmtpServer2 account, System.Byte[] messageBytes)
        {
            SendDataStateMachine2 stateMachine = default(SendDataStateMachine2);
            stateMachine.Client = this;
            stateMachine.Account = account;
            stateMachine.MessageBytes = messageBytes;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task<System.Byte[]> ReadBytesAsync(System.IO.Stream stream, int initialSize)
        {
            ReadBytesStateMachine stateMachine = default(ReadBytesStateMachine);
            stateMachine.Owner = this;
            stateMachine.Stream = stream;
            stateMachine.InitialSize = initialSize;
            stateMachine.Builder = AsyncTaskMethodBuilder<byte[]>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<byte[]> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task SendLineAsync(SmtpServer2 settings, string requestUrl)
        {
            HttpSendStateMachine stateMachine = default(HttpSendStateMachine);
            stateMachine.Owner = this;
            stateMachine.Settings = settings;
            stateMachine.RequestUrl = requestUrl;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task<System.String> AuthenticateAsync(System.String command, System.String argument, System.String boundary, System.Byte[] payload, System.String contentType)
        {
            AuthenticateStateMachine2 stateMachine = default(AuthenticateStateMachine2);
            stateMachine.Owner = this;
            stateMachine.Command = command;
            stateMachine.Argument = argument;
            stateMachine.Boundary = boundary;
            stateMachine.Payload = payload;
            stateMachine.ContentType = contentType;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task<System.String> SendRequestAsync(System.String command, System.String argument, System.String boundary, System.Byte[] payload)
        {
            SendRequestStateMachine stateMachine = default(SendRequestStateMachine);
            stateMachine.Owner = this;
            stateMachine.Command = command;
            stateMachine.Argument = argument;
            stateMachine.Boundary = boundary;
            stateMachine.Payload = payload;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task SendMessageAsync(SmtpServer2 server, System.Byte[] messageBytes)
        {
            SendMessageStateMachine stateMachine = default(SendMessageStateMachine);
            stateMachine.Owner = this;
            stateMachine.Config = server;
            stateMachine.MessageBytes = messageBytes;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task SetupConnectionAsync(SmtpServer2 server, System.Boolean authenticate)
        {
            AuthenticateStateMachine stateMachine = default(AuthenticateStateMachine);
            stateMachine.Owner = this;
            stateMachine.Config = server;
            stateMachine.Authenticate = authenticate;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
#endif

        /// <summary>
        /// Public entry point that wraps the cancellable connect task as a Windows Runtime
        /// IAsyncAction. The token supplied by AsyncInfo.Run reaches the starter's RunWithToken.
        /// </summary>
        public Windows.Foundation.IAsyncAction ConnectAsync(SmtpServer2 server)
        {
            CancellableStarter starter = new CancellableStarter();
            starter.Config = server;
            starter.Owner = this;
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(new System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task>(starter.RunWithToken));
        }

#if REPEATED_IN_008
        private System.Threading.Tasks.Task NegotiateAsync(SmtpServer2 server)
        {
            ConnectStateMachine stateMachine = default(ConnectStateMachine);
            stateMachine.Owner = this;
            stateMachine.Config = server;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task DisconnectAsync()
        {
            DisconnectStateMachine stateMachine = default(DisconnectStateMachine);
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
#endif

        /// <summary>
        /// The getter and setter do nothing but store and return the value. Nothing here checks its
        /// range or unit.
        /// </summary>
        public System.Int32 Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

#if REPEATED_IN_008
        private System.Threading.Tasks.Task SendCommandAsync(System.String host, System.Int32 port)
        {
            ConnectStateMachine2 stateMachine = default(ConnectStateMachine2);
            stateMachine.Owner = this;
            stateMachine.Host = host;
            stateMachine.Port = port;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task<SmtpResponse> ReadSmtpResponseAsync()
        {
            ReadResponseStateMachine stateMachine = default(ReadResponseStateMachine);
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder<SmtpResponse>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<SmtpResponse> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task WriteDataAsync(System.Byte[] data)
        {
            SendDataStateMachine stateMachine = default(SendDataStateMachine);
            stateMachine.Owner = this;
            stateMachine.Data = data;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
#endif

        /// <summary>
        /// Returns a Windows Runtime action rather than a Task, so callers can cancel it through
        /// the WinRT async interface.
        /// </summary>
        private Windows.Foundation.IAsyncAction SendTextAsync(System.String text)
        {
            SendTextContext context = new SendTextContext();
            context.Text = text;
            context.Owner = this;
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(new System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task>(context.Run));
        }

#if REPEATED_IN_008
        private Windows.Foundation.IAsyncAction SendBytesAsync(System.Byte[] data)
        {
            SendBytesContext context = new SendBytesContext();
            context.Data = data;
            context.Owner = this;
            return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(new System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task>(context.Run));
        }

        private System.Threading.Tasks.Task WriteBufferAsync(System.Byte[] buffer)
        {
            WriteBufferStateMachine stateMachine = default(WriteBufferStateMachine);
            stateMachine.Owner = this;
            stateMachine.Buffer = buffer;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task<System.Byte[]> ReadDataAsync()
        {
            ReadBufferStateMachine stateMachine = default(ReadBufferStateMachine);
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder<byte[]>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<byte[]> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private System.Threading.Tasks.Task<System.String> ReadTextAsync(System.String terminator)
        {
            ReadTextStateMachine stateMachine = default(ReadTextStateMachine);
            stateMachine.Owner = this;
            stateMachine.Terminator = terminator;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }
#endif
        #endregion

        #region SendEmail
        /// <summary>
        /// Also clears isSslConnection, the flag set once the connection is upgraded to TLS.
        /// Shutdown releases only the socket and leaves that flag untouched.
        /// </summary>
        public void Close()
        {
            // Any exception from disposing is swallowed, so calling Close twice, or after a failed
            // connect, does not throw. Socket is nulled so a repeated call skips disposal.
            try
            {
                isSslConnection = false;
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

        /// <summary>
        /// Clears the last error and stores the token before the reset runs, so the reset and any
        /// later steps see the new token instead of one left over from a previous call.
        /// </summary>
        private System.Threading.Tasks.Task RunResetAsync(System.Threading.CancellationToken token)
        {
            lastErrorMessage = "";
            cancellationToken = token;
            return ResetInternalAsync();
        }

        private System.Threading.Tasks.Task RunQuitAsync(System.Threading.CancellationToken token)
        {
            // The quit sequence runs with no token, so a cancelled caller still gets a disconnect
            // attempt.
            cancellationToken = System.Threading.CancellationToken.None;
            return QuitInternalAsync();
        }
        #endregion

#if REPEATED_IN_008
        [StructLayout(LayoutKind.Auto)]
        private partial struct AuthenticateStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Field set for the connection-setup state machine. State -1 means not yet started.
            /// The awaiter fields hold pending awaits between resumptions.
            /// </summary>
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpClient2 Owner;
            public SmtpServer2 Config;
            public bool Authenticate;
            public string ResponseCode;
            public string ResponseText;
            public SmtpResponse Reply;
            public string UpperResponse;
            public int AuthIndex;
            public AuthenticationType AuthType;
            public string User;
            public string Password;
            public EventHandler<SmtpStatusEventArgs> Handlers;
            private TaskAwaiter awaiter;
            private object pendingState;
            private TaskAwaiter<SmtpResponse> responseAwaiter;
        }
#endif
    }
}
