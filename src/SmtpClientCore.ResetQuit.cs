namespace CalsaFen {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed partial class SmtpClientCore : ISmtpClientClass {

        #region Asynchronous Methods

        #region CramMd5Auth
        private partial struct CramMd5Auth : global::System.Runtime.CompilerServices.IAsyncStateMachine {
            [global::System.Diagnostics.DebuggerHiddenAttribute()]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                this.Builder.SetStateMachine(param0);
            }
            /// <summary>
            /// Drives the CRAM-MD5 exchange. State -1 means running, 0 to 3 mean suspended at one
            /// of the four awaits, and -2 means finished. Each resume jumps past the steps already
            /// done by comparing the saved state.
            /// </summary>
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                int state = this.State;
                try {
                    TaskAwaiter sendAwaiter = new TaskAwaiter();
                    TaskAwaiter<SmtpResponse> readAwaiter = new TaskAwaiter<SmtpResponse>();
                    // On the first entry the state is negative. The command goes into lastCommand
                    // so that a SmtpException can report the last client line the server
                    // saw.
                    if (state < 0) {
                        this.Client.lastCommand = "AUTH CRAM-MD5\r\n";
                        sendAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.Client.SendTextAsync(this.Client.lastCommand));
                        if (!sendAwaiter.IsCompleted) {
                            this.State = 0;
                            this.VoidAwaiter = sendAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
                            return;
                        }
                    }
                    else if (state == 0) {
                        sendAwaiter = this.VoidAwaiter;
                        this.VoidAwaiter = new TaskAwaiter();
                        this.State = -1;
                    }
                    if (state <= 0) {
                        sendAwaiter.GetResult();
                        sendAwaiter = new TaskAwaiter();
                        this.ReplyCode = "";
                        this.ReplyText = "";
                        readAwaiter = this.Client.ReadResponseAsync().GetAwaiter();
                        if (!readAwaiter.IsCompleted) {
                            this.State = 1;
                            this.ResponseAwaiter = readAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref this);
                            return;
                        }
                    }
                    else if (state == 1) {
                        readAwaiter = this.ResponseAwaiter;
                        this.ResponseAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.State = -1;
                    }
                    if (state <= 1) {
                        this.Response = readAwaiter.GetResult();
                        readAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.ReplyCode = this.Response.Code;
                        this.ReplyText = this.Response.Text;
                        // Both 2xx and 3xx count as success here. If the reply code is empty,
                        // indexing it throws, and the catch below hands that exception to the
                        // returned task.
                        if (this.ReplyCode[0] != '3' && this.ReplyCode[0] != '2') {
                            throw new global::CalsaFen.SmtpException(this.ReplyCode, this.ReplyText) {
                                Conversation = this.Client.smtpConversation.ToString(),
                                Server = this.Client.currentServer.Copy(),
                                Command = this.Client.lastCommand
                            };
                        }
                        // The challenge is taken as everything after the first space in the reply
                        // text. A reply text with no space is rejected rather than decoded.
                        this.SpaceIndex = this.ReplyText.IndexOf(' ');
                        if (this.SpaceIndex == -1) {
                            throw new global::CalsaFen.SmtpException(this.ReplyCode, this.ReplyText) {
                                Conversation = this.Client.smtpConversation.ToString(),
                                Server = this.Client.currentServer.Copy(),
                                Command = this.Client.lastCommand
                            };
                        }
                        // Only spaces, CR and LF are trimmed before decoding. Any other stray
                        // character makes FromBase64String throw, and that becomes the task's
                        // exception.
                        this.Challenge = this.ReplyText.Substring(this.SpaceIndex + 1).Trim(" \r\n".ToCharArray());
                        this.ChallengeBytes = global::System.Convert.FromBase64String(this.Challenge);
                        this.PasswordBytes = global::System.Text.Encoding.UTF8.GetBytes(this.Password);
                        // The digest buffer is 16 bytes because HMAC-MD5 always yields 16 bytes.
                        // ComputeHmacMd5 fills this buffer in place.
                        this.Digest = new byte[16];
                        this.Client.ComputeHmacMd5(this.ChallengeBytes, this.PasswordBytes, this.Digest);
                        this.DigestHex = new StringBuilder();
                        // Each byte becomes two lowercase hex digits, so the digest text is always
                        // 32 characters long. For example, 0x0A becomes "0a", never "a".
                        for (int i = 0; i < this.Digest.Length; i++) {
                            byte b = this.Digest[i];
                            this.DigestHex.Append(b.ToString("x2"));
                        }
                        // The reply is the user, one space, then the hex digest, UTF-8 encoded and
                        // then Base64 encoded, with a CRLF ending.
                        this.Credentials = global::System.String.Format("{0} {1}", this.UserAddress, this.DigestHex.ToString());
                        this.CredentialBytes = global::System.Text.Encoding.UTF8.GetBytes(this.Credentials);
                        this.Client.lastCommand = global::System.String.Format("{0}\r\n", global::System.Convert.ToBase64String(this.CredentialBytes));
                        sendAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.Client.SendTextAsync(this.Client.lastCommand));
                        if (!sendAwaiter.IsCompleted) {
                            this.State = 2;
                            this.VoidAwaiter = sendAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
                            return;
                        }
                    }
                    else if (state == 2) {
                        sendAwaiter = this.VoidAwaiter;
                        this.VoidAwaiter = new TaskAwaiter();
                        this.State = -1;
                    }
                    if (state <= 2) {
                        sendAwaiter.GetResult();
                        sendAwaiter = new TaskAwaiter();
                        readAwaiter = this.Client.ReadResponseAsync().GetAwaiter();
                        if (!readAwaiter.IsCompleted) {
                            this.State = 3;
                            this.ResponseAwaiter = readAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref this);
                            return;
                        }
                    }
                    else {
                        readAwaiter = this.ResponseAwaiter;
                        this.ResponseAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.State = -1;
                    }
                    this.Response = readAwaiter.GetResult();
                    readAwaiter = new TaskAwaiter<SmtpResponse>();
                    this.ReplyCode = this.Response.Code;
                    this.ReplyText = this.Response.Text;
                    // The final reply to the digest is checked with the same 2xx-or-3xx rule as
                    // the challenge reply.
                    if (this.ReplyCode[0] != '3' && this.ReplyCode[0] != '2') {
                        throw new global::CalsaFen.SmtpException(this.ReplyCode, this.ReplyText) {
                            Conversation = this.Client.smtpConversation.ToString(), Server = this.Client.currentServer.Copy(), Command = this.Client.lastCommand
                        };
                    }
                }
                catch (global::System.Exception exception) {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        #endregion CramMd5Auth


        #region AuthenticateState
        /// <summary>
        /// Drives the AUTH PLAIN exchange with the same state numbering: -1 running, 0 to 3
        /// suspended, -2 done.
        /// </summary>
        private struct AuthenticateState : global::System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SmtpClientCore Owner;
            public string UserName;
            public string Password;
            public string ReplyCode;
            public string ReplyText;
            public SmtpResponse Response;
            public byte[] UserNameBytes;
            public byte[] PasswordBytes;
            public byte[] AuthBlob;
            public string AuthBase64;
            private global::System.Runtime.CompilerServices.TaskAwaiter commandAwaiter;
            private object awaitState;
            private global::System.Runtime.CompilerServices.TaskAwaiter<SmtpResponse> responseAwaiter;
            [global::System.Diagnostics.DebuggerHiddenAttribute()]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                this.Builder.SetStateMachine(param0);
            }
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                int state = this.State;
                try {
                    TaskAwaiter sendAwaiter = new TaskAwaiter();
                    TaskAwaiter<SmtpResponse> readAwaiter = new TaskAwaiter<SmtpResponse>();
                    if (state < 0) {
                        // The command is kept in lastCommand so that a later exception can name
                        // the last client command.
                        this.Owner.lastCommand = "AUTH PLAIN\r\n";
                        sendAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.Owner.SendTextAsync(this.Owner.lastCommand));
                        if (!sendAwaiter.IsCompleted) {
                            this.State = 0;
                            this.commandAwaiter = sendAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
                            return;
                        }
                    }
                    else if (state == 0) {
                        sendAwaiter = this.commandAwaiter;
                        this.commandAwaiter = new TaskAwaiter();
                        this.State = -1;
                    }
                    if (state <= 0) {
                        sendAwaiter.GetResult();
                        sendAwaiter = new TaskAwaiter();
                        this.ReplyCode = "";
                        this.ReplyText = "";
                        readAwaiter = this.Owner.ReadResponseAsync().GetAwaiter();
                        if (!readAwaiter.IsCompleted) {
                            this.State = 1;
                            this.responseAwaiter = readAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref this);
                            return;
                        }
                    }
                    else if (state == 1) {
                        readAwaiter = this.responseAwaiter;
                        this.responseAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.State = -1;
                    }
                    if (state <= 1) {
                        this.Response = readAwaiter.GetResult();
                        readAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.ReplyCode = this.Response.Code;
                        this.ReplyText = this.Response.Text;
                        // After AUTH PLAIN, a 2xx or 3xx reply lets the credentials follow. Any
                        // other leading digit stops the exchange with a SmtpException.
                        if (this.ReplyCode[0] != '3' && this.ReplyCode[0] != '2') {
                            throw new global::CalsaFen.SmtpException(this.ReplyCode, this.ReplyText) {
                                Conversation = this.Owner.smtpConversation.ToString(), Server = this.Owner.currentServer.Copy(), Command = this.Owner.lastCommand
                            };
                        }
                        this.UserNameBytes = global::System.Text.Encoding.UTF8.GetBytes(this.UserName);
                        this.PasswordBytes = global::System.Text.Encoding.UTF8.GetBytes(this.Password);
                        // The blob is two bytes longer than the user and password bytes combined,
                        // to leave room for two zero separators. For example, user "ab" (2 bytes)
                        // and password "xyz" (3 bytes) give 7 bytes: [0]=0, [1..2]="ab", [3]=0,
                        // [4..6]="xyz".
                        this.AuthBlob = new byte[this.UserNameBytes.Length + this.PasswordBytes.Length + 2];
                        // The user bytes start at offset 1, so byte 0 stays at its zero default
                        // and acts as the first separator.
                        global::System.Buffer.BlockCopy(this.UserNameBytes, 0, this.AuthBlob, 1, this.UserNameBytes.Length);
                        // The password starts at offset UserNameBytes.Length + 2, which leaves one
                        // zero byte between the user and the password. Changing either offset
                        // corrupts the blob.
                        global::System.Buffer.BlockCopy(this.PasswordBytes, 0, this.AuthBlob, 1 + (this.UserNameBytes.Length + 1), this.PasswordBytes.Length);
                        // The whole blob is sent as one Base64 line ending in CRLF.
                        this.AuthBase64 = global::System.Convert.ToBase64String(this.AuthBlob);
                        this.Owner.lastCommand = global::System.String.Format("{0}\r\n", this.AuthBase64);
                        sendAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.Owner.SendTextAsync(this.Owner.lastCommand));
                        if (!sendAwaiter.IsCompleted) {
                            this.State = 2;
                            this.commandAwaiter = sendAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
                            return;
                        }
                    }
                    else if (state == 2) {
                        sendAwaiter = this.commandAwaiter;
                        this.commandAwaiter = new TaskAwaiter();
                        this.State = -1;
                    }
                    if (state <= 2) {
                        sendAwaiter.GetResult();
                        sendAwaiter = new TaskAwaiter();
                        readAwaiter = this.Owner.ReadResponseAsync().GetAwaiter();
                        if (!readAwaiter.IsCompleted) {
                            this.State = 3;
                            this.responseAwaiter = readAwaiter;
                            this.Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref this);
                            return;
                        }
                    }
                    else {
                        readAwaiter = this.responseAwaiter;
                        this.responseAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.State = -1;
                    }
                    this.Response = readAwaiter.GetResult();
                    readAwaiter = new TaskAwaiter<SmtpResponse>();
                    this.ReplyCode = this.Response.Code;
                    this.ReplyText = this.Response.Text;
                    // The credentials are accepted on a 2xx or 3xx reply. Any other reply raises a
                    // SmtpException carrying the conversation so far and the Base64 line
                    // that was sent.
                    if (this.ReplyCode[0] != '3' && this.ReplyCode[0] != '2') {
                        throw new global::CalsaFen.SmtpException(this.ReplyCode, this.ReplyText) {
                            Conversation = this.Owner.smtpConversation.ToString(), Server = this.Owner.currentServer.Copy(), Command = this.Owner.lastCommand
                        };
                    }
                }
                catch (global::System.Exception exception) {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        #endregion AuthenticateState


        #region ResetSession
        /// <summary>
        /// Sends RSET and waits for a single reply. The state runs from -1 to 1, and -2 marks
        /// completion.
        /// </summary>
        private struct ResetSession : global::System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SmtpClientCore Owner;
            public string ReplyCode;
            public string ReplyText;
            public SmtpResponse Response;
            private global::System.Runtime.CompilerServices.TaskAwaiter commandAwaiter;
            private object awaitState;
            private global::System.Runtime.CompilerServices.TaskAwaiter<SmtpResponse> responseAwaiter;
            [global::System.Diagnostics.DebuggerHiddenAttribute()]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                this.Builder.SetStateMachine(param0);
            }
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                int state = this.State;
                try {
                    try {
                        TaskAwaiter sendAwaiter = new TaskAwaiter();
                        TaskAwaiter<SmtpResponse> readAwaiter = new TaskAwaiter<SmtpResponse>();
                        if (state < 0) {
                            this.Owner.lastCommand = "RSET\r\n";
                            sendAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.Owner.SendTextAsync(this.Owner.lastCommand));
                            if (!sendAwaiter.IsCompleted) {
                                this.State = 0;
                                this.commandAwaiter = sendAwaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
                                return;
                            }
                        }
                        else if (state == 0) {
                            sendAwaiter = this.commandAwaiter;
                            this.commandAwaiter = new TaskAwaiter();
                            this.State = -1;
                        }
                        if (state <= 0) {
                            sendAwaiter.GetResult();
                            sendAwaiter = new TaskAwaiter();
                            this.ReplyCode = "";
                            this.ReplyText = "";
                            readAwaiter = this.Owner.ReadResponseAsync().GetAwaiter();
                            if (!readAwaiter.IsCompleted) {
                                this.State = 1;
                                this.responseAwaiter = readAwaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref this);
                                return;
                            }
                        }
                        else {
                            readAwaiter = this.responseAwaiter;
                            this.responseAwaiter = new TaskAwaiter<SmtpResponse>();
                            this.State = -1;
                        }
                        this.Response = readAwaiter.GetResult();
                        readAwaiter = new TaskAwaiter<SmtpResponse>();
                        this.ReplyCode = this.Response.Code;
                        this.ReplyText = this.Response.Text;
                        // Unlike authentication, only a 2xx reply is accepted here. A 3xx reply to
                        // RSET is treated as a failure.
                        if (this.ReplyCode[0] != '2') {
                            throw new global::CalsaFen.SmtpException(this.ReplyCode, this.ReplyText) {
                                Conversation = this.Owner.smtpConversation.ToString(), Server = this.Owner.currentServer.Copy(), Command = this.Owner.lastCommand
                            };
                        }
                    }
                    catch (global::System.Exception error) {
                        // The failure message is stored in lastErrorMessage before the exception
                        // is rethrown. Callers reading LastErrorMessage afterwards therefore see
                        // why the reset failed.
                        this.Owner.lastErrorMessage = error.Message;
                        throw error;
                    }
                }
                catch (global::System.Exception exception) {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        #endregion ResetSession


        #region DisconnectSession
        /// <summary>
        /// Tells the listeners about the disconnect, sends Quit, and then closes the connection
        /// whatever the server answers.
        /// </summary>
        private struct DisconnectSession : global::System.Runtime.CompilerServices.IAsyncStateMachine {
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SmtpClientCore Owner;
            public global::System.EventHandler<StatusEventArgs> DisconnectHandlers;
            public SmtpResponse Response;
            private global::System.Runtime.CompilerServices.TaskAwaiter commandAwaiter;
            private object awaitState;
            private global::System.Runtime.CompilerServices.TaskAwaiter<SmtpResponse> responseAwaiter;
            [global::System.Diagnostics.DebuggerHiddenAttribute()]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                this.Builder.SetStateMachine(param0);
            }
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                int state = this.State;
                try {
                    if (state < 0) {
                        // The handlers come from the token table of disconnectingTokens. If
                        // nothing is registered, the invocation list is null and no event is
                        // raised.
                        this.DisconnectHandlers = global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable( ref this.Owner.disconnectingTokens ).InvocationList;
                        if (this.DisconnectHandlers != null) {
                            // Listeners run synchronously before Quit is sent. An exception from a
                            // listener skips Quit and Close and faults the task.
                            this.DisconnectHandlers( this.Owner, new StatusEventArgs() {
                                Status = "Disconnecting ..."
                            } );
                        }
                        // The command is stored only on the first entry. Resumes at state 0 or 1
                        // skip this block so that listeners are not notified twice.
                        this.Owner.lastCommand = "Quit\r\n";
                    }
                    // Send and read errors during Quit are swallowed, because the connection is
                    // closed next in any case.
                    try {
                        TaskAwaiter sendAwaiter = new TaskAwaiter();
                        TaskAwaiter<SmtpResponse> readAwaiter = new TaskAwaiter<SmtpResponse>();
                        if (state < 0) {
                            sendAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(this.Owner.SendTextAsync(this.Owner.lastCommand));
                            if (!sendAwaiter.IsCompleted) {
                                this.State = 0;
                                this.commandAwaiter = sendAwaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref this);
                                return;
                            }
                        }
                        else if (state == 0) {
                            sendAwaiter = this.commandAwaiter;
                            this.commandAwaiter = new TaskAwaiter();
                            this.State = -1;
                        }
                        if (state <= 0) {
                            sendAwaiter.GetResult();
                            sendAwaiter = new TaskAwaiter();
                            readAwaiter = this.Owner.ReadResponseAsync().GetAwaiter();
                            if (!readAwaiter.IsCompleted) {
                                this.State = 1;
                                this.responseAwaiter = readAwaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref readAwaiter, ref this);
                                return;
                            }
                        }
                        else {
                            readAwaiter = this.responseAwaiter;
                            this.responseAwaiter = new TaskAwaiter<SmtpResponse>();
                            this.State = -1;
                        }
                        this.Response = readAwaiter.GetResult();
                    }
                    catch (global::System.Exception) {
                    }
                    // Close runs after Quit succeeds or fails. Only an exception thrown by Close
                    // itself reaches the returned task.
                    this.Owner.Close();
                }
                catch (global::System.Exception exception) {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }
        }

        #endregion DisconnectSession


        #region ConnectClosure
        /// <summary>
        /// Captures the owner, server and mail for a recipient test that takes a cancellation token.
        /// </summary>
        private sealed class ConnectClosure {
            public SmtpClientCore Owner;
            public SmtpServer2 Settings;
            public MailMessageImpl Message;

            /// <summary>
            /// lastErrorMessage is cleared and the token is stored before the recipient test
            /// starts. This way the test sees this call's token, and no message left over from an
            /// earlier session remains.
            /// </summary>
            public Task RunTest(CancellationToken cancellationToken) {
                this.Owner.lastErrorMessage = "";
                this.Owner.cancellationToken = cancellationToken;
                return this.Owner.TestRecipientsWithServerAsync(this.Settings, this.Message);
            }
        }

        #endregion ConnectClosure


        #region SendMessageState
#if REPEATED_AS_SENDRAWDATAASYNC
        private partial struct SendMessageState : global::System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// Holds the state that survives across awaits while a message is sent. State follows
            /// the same rule as the other machines: negative while running, and -2 when done.
            /// </summary>
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SmtpClientCore Owner;
            public byte[] Data;
            public MailAddress2 Envelope;
            public AddressCollection2 Recipient;
            public string ReplyCode;
            public string ReplyText;
            public string Body;
            public SmtpResponse Reply;
            public DsnNotifyOptions Notification;
            public AddressCollection2 CurrentRecipient;
            /// <summary>
            /// Counts the recipients the server accepted. Index walks the recipient collection, so
            /// the pair must be updated together when a recipient is handled.
            /// </summary>
            public int AcceptedCount;
            public int Index;
            public MailAddress2 CurrentEnvelope;
            private global::System.Runtime.CompilerServices.TaskAwaiter commandAwaiter;
            /// <summary>
            /// awaitState is declared but not read by any of the shown machines.
            /// </summary>
            private object awaitState;
            private global::System.Runtime.CompilerServices.TaskAwaiter<SmtpResponse> pendingResultAwaiter;
        }

#endif
        #endregion SendMessageState

        #endregion Asynchronous methods

    }
}
