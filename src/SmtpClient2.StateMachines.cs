/*
 * Carries out SMTP exchanges and log writes as asynchronous state machines: AUTH LOGIN and AUTH
 * PLAIN authentication, RSET, QUIT followed by closing the client, and appending text to a log
 * file. Each struct keeps its progress in State (-1 while running, 0 and up while suspended at a
 * numbered await, -2 when finished). Each also has its own AsyncTaskMethodBuilder, which completes
 * or faults the Task the caller awaits. The SMTP machines share the owning client's lastCommand,
 * SendTextAsync and ReadResponseAsync, so each command is sent and its reply read strictly in
 * turn. A rejected reply raises SmtpException carrying the conversation so far, a copy of the
 * current server and the last command.
 */
namespace CalsaFen
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text;
    using Windows.Storage;

    internal sealed partial class SmtpClient2 : ISmtpClientClass
    {
        private partial struct AuthenticateState : IAsyncStateMachine
        {
            /// <summary>
            /// Runs the AUTH LOGIN exchange: sends the command, then the Base64 user name, then the
            /// Base64 password, reading and checking one reply after each. When a step's task is
            /// not yet done, the step number is stored in State, the awaiter is saved in a field,
            /// and the method returns; the builder calls it again once that task completes.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    // The value on entry picks where to resume and is not updated as the method
                    // runs, so each later "state < n" test stays true after the resumed step and
                    // every following step runs in order. For example, entering with 1 skips the
                    // first send, restores the saved reply awaiter, then goes on through steps 2
                    // to 5.
                    int state = this.State;
                    // Both awaiters are locals so that a step which finished at once can hand its
                    // result straight to the next block without storing it in a field.
                    TaskAwaiter sendOp = default(TaskAwaiter);
                    TaskAwaiter<SmtpClient2.SmtpResponse> responseOp = default(TaskAwaiter<SmtpClient2.SmtpResponse>);

                    if (state < 0)
                    {
                        // lastCommand is kept on the client so that an SmtpException thrown later
                        // can report which command the server rejected.
                        this.Owner.lastCommand = "AUTH LOGIN\r\n";
                        sendOp = this.Owner.SendTextAsync(this.Owner.lastCommand).GetAwaiter();
                        if (!sendOp.IsCompleted)
                        {
                            this.State = 0;
                            this.SendAwaiter = sendOp;
                            // Passing this by ref lets the builder box the struct on the first
                            // suspension and call MoveNext on that copy when the send finishes;
                            // returning here leaves State at 0 for the resume.
                            this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                            return;
                        }
                    }
                    else if (state == 0)
                    {
                        // On resume after the first send, the saved awaiter is taken back and the
                        // field cleared so it no longer holds the finished task, and State returns
                        // to -1 to mark the machine as running.
                        sendOp = this.SendAwaiter;
                        this.SendAwaiter = default(TaskAwaiter);
                        this.State = -1;
                    }

                    if (state < 1)
                    {
                        // GetResult rethrows any failure of the send, which the outer catch turns
                        // into a faulted task.
                        sendOp.GetResult();
                        this.ResponseCode = "";
                        this.ResponseText = "";
                        responseOp = this.Owner.ReadResponseAsync().GetAwaiter();
                        if (!responseOp.IsCompleted)
                        {
                            this.State = 1;
                            this.ResponseAwaiter = responseOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                            return;
                        }
                    }
                    else if (state == 1)
                    {
                        responseOp = this.ResponseAwaiter;
                        this.ResponseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                        this.State = -1;
                    }

                    if (state < 2)
                    {
                        this.Response = responseOp.GetResult();
                        this.ResponseCode = this.Response.Code;
                        this.ResponseText = this.Response.Text;
                        // Only reply codes beginning with 2 or 3 pass, so a 334 prompt or a 235
                        // success goes on while a 4xx or 5xx fails. An empty code would throw
                        // IndexOutOfRangeException here, which also ends in a faulted task.
                        if (this.ResponseCode[0] != '3' && this.ResponseCode[0] != '2')
                        {
                            throw new SmtpException(this.ResponseCode, this.ResponseText) { Conversation = this.Owner.smtpConversation.ToString(), Server = this.Owner.currentSmtpServer.Copy(), Command = this.Owner.lastCommand };
                        }
                        // Both credentials are turned into UTF-8 before the first one is sent and
                        // kept in fields, so the password bytes survive the suspensions that
                        // follow.
                        this.UserNameBytes = Encoding.UTF8.GetBytes(this.UserName);
                        this.PasswordBytes = Encoding.UTF8.GetBytes(this.Password);
                        // The user name goes out as Base64 of its UTF-8 bytes plus CRLF, e.g. "ab"
                        // becomes "YWI=\r\n".
                        sendOp = this.Owner.SendTextAsync(string.Format("{0}\r\n", Convert.ToBase64String(this.UserNameBytes))).GetAwaiter();
                        if (!sendOp.IsCompleted)
                        {
                            this.State = 2;
                            this.SendAwaiter = sendOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                            return;
                        }
                    }
                    else if (state == 2)
                    {
                        sendOp = this.SendAwaiter;
                        this.SendAwaiter = default(TaskAwaiter);
                        this.State = -1;
                    }

                    if (state < 3)
                    {
                        sendOp.GetResult();
                        responseOp = this.Owner.ReadResponseAsync().GetAwaiter();
                        if (!responseOp.IsCompleted)
                        {
                            this.State = 3;
                            this.ResponseAwaiter = responseOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                            return;
                        }
                    }
                    else if (state == 3)
                    {
                        responseOp = this.ResponseAwaiter;
                        this.ResponseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                        this.State = -1;
                    }

                    if (state < 4)
                    {
                        this.Response = responseOp.GetResult();
                        this.ResponseCode = this.Response.Code;
                        this.ResponseText = this.Response.Text;
                        if (this.ResponseCode[0] != '3' && this.ResponseCode[0] != '2')
                        {
                            throw new SmtpException(this.ResponseCode, this.ResponseText) { Conversation = this.Owner.smtpConversation.ToString(), Server = this.Owner.currentSmtpServer.Copy(), Command = this.Owner.lastCommand };
                        }
                        // The encoded password line is stored as lastCommand, so a rejection of it
                        // reports that line.
                        this.Owner.lastCommand = string.Format("{0}\r\n", Convert.ToBase64String(this.PasswordBytes));
                        sendOp = this.Owner.SendTextAsync(this.Owner.lastCommand).GetAwaiter();
                        if (!sendOp.IsCompleted)
                        {
                            this.State = 4;
                            this.SendAwaiter = sendOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                            return;
                        }
                    }
                    else if (state == 4)
                    {
                        sendOp = this.SendAwaiter;
                        this.SendAwaiter = default(TaskAwaiter);
                        this.State = -1;
                    }

                    if (state < 5)
                    {
                        sendOp.GetResult();
                        responseOp = this.Owner.ReadResponseAsync().GetAwaiter();
                        if (!responseOp.IsCompleted)
                        {
                            this.State = 5;
                            this.ResponseAwaiter = responseOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                            return;
                        }
                    }
                    else if (state == 5)
                    {
                        responseOp = this.ResponseAwaiter;
                        this.ResponseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                        this.State = -1;
                    }

                    // This is the final reply, to the password; if it passes the check, the task
                    // completes successfully with no result value.
                    this.Response = responseOp.GetResult();
                    this.ResponseCode = this.Response.Code;
                    this.ResponseText = this.Response.Text;
                    if (this.ResponseCode[0] != '3' && this.ResponseCode[0] != '2')
                    {
                        throw new SmtpException(this.ResponseCode, this.ResponseText) { Conversation = this.Owner.smtpConversation.ToString(), Server = this.Owner.currentSmtpServer.Copy(), Command = this.Owner.lastCommand };
                    }
                }
                catch (Exception exception)
                {
                    // -2 marks the machine finished. The exception goes to the builder rather than
                    // escaping MoveNext, and the caller sees it when awaiting the task.
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                // Hands the boxed copy to the builder, so that later continuations resume that
                // copy rather than the original struct.
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Holds the state for sending RSET and checking its reply. The fields keep the client, the
        /// reply pieces and one saved awaiter per kind of await, so they survive between calls to
        /// MoveNext.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ResetState : IAsyncStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpClient2 Client;
            public string ResponseCode;
            public string ResponseText;
            public SmtpClient2.SmtpResponse Response;
            private TaskAwaiter awaiter;
            private TaskAwaiter<SmtpClient2.SmtpResponse> responseAwaiter;

            /// <summary>
            /// Sends "RSET", reads one reply and requires it to begin with 2. Steps 0 and 1 are the
            /// two possible suspension points, resumed by the same state ladder as the
            /// authentication machine.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    try
                    {
                        int state = this.State;
                        TaskAwaiter sendOp = default(TaskAwaiter);
                        TaskAwaiter<SmtpClient2.SmtpResponse> responseOp = default(TaskAwaiter<SmtpClient2.SmtpResponse>);

                        if (state < 0)
                        {
                            this.Client.lastCommand = "RSET\r\n";
                            sendOp = this.Client.SendTextAsync(this.Client.lastCommand).GetAwaiter();
                            if (!sendOp.IsCompleted)
                            {
                                this.State = 0;
                                this.awaiter = sendOp;
                                this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                                return;
                            }
                        }
                        else if (state == 0)
                        {
                            sendOp = this.awaiter;
                            this.awaiter = default(TaskAwaiter);
                            this.State = -1;
                        }

                        if (state < 1)
                        {
                            sendOp.GetResult();
                            this.ResponseCode = "";
                            this.ResponseText = "";
                            responseOp = this.Client.ReadResponseAsync().GetAwaiter();
                            if (!responseOp.IsCompleted)
                            {
                                this.State = 1;
                                this.responseAwaiter = responseOp;
                                this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                                return;
                            }
                        }
                        else if (state == 1)
                        {
                            responseOp = this.responseAwaiter;
                            this.responseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                            this.State = -1;
                        }

                        this.Response = responseOp.GetResult();
                        this.ResponseCode = this.Response.Code;
                        this.ResponseText = this.Response.Text;
                        // A 3xx reply counts as failure here, because only codes beginning with 2
                        // are accepted.
                        if (this.ResponseCode[0] != '2')
                        {
                            throw new SmtpException(this.ResponseCode, this.ResponseText) { Conversation = this.Client.smtpConversation.ToString(), Server = this.Client.currentSmtpServer.Copy(), Command = this.Client.lastCommand };
                        }
                    }
                    catch (Exception unexpectedException)
                    {
                        // Any failure, whether from the send, the read or the code check, is
                        // recorded in the client's lastErrorMessage before being passed on, so the
                        // message can still be read after the task faults.
                        this.Client.lastErrorMessage = unexpectedException.Message;
                        // The rethrow reaches the outer catch, which faults the task rather than
                        // letting the exception escape MoveNext.
                        throw unexpectedException;
                    }
                }
                catch (Exception exception)
                {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Holds the path parts and storage objects used to append Content to the client's log file
        /// through the Windows.Storage APIs.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ApplyConfigState : IAsyncStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpClient2 Client;
            public string Content;
            public string FilePath;
            /// <summary>
            /// Position of the last slash or backslash in the resolved path; it splits the folder
            /// from the file name.
            /// </summary>
            public int SeparatorIndex;
            public string FolderPath;
            public string FileName;
            public StorageFolder Folder;
            public StorageFile File;
            private TaskAwaiter<StorageFolder> folderAwaiter;
            private TaskAwaiter<StorageFile> fileAwaiter;
            private TaskAwaiter appendAwaiter;

            /// <summary>
            /// Appends Content as UTF-8 to the file named by the client's logFileName: resolve the
            /// path, get its folder, open or create the file, then append.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    int state = this.State;
                    // On the first entry the whole append is skipped when no log file name is set.
                    // On a resume (State 0 to 2) the test passes at once, so the pending step can
                    // finish.
                    if (state >= 0 || !string.IsNullOrEmpty(this.Client.logFileName))
                    {
                        // Every failure while writing the log is caught and ignored, including a
                        // missing folder, denied access or a bad path, so the task completes
                        // successfully even when nothing was written.
                        try
                        {
                            TaskAwaiter<StorageFolder> folderOp = default(TaskAwaiter<StorageFolder>);
                            TaskAwaiter<StorageFile> fileOp = default(TaskAwaiter<StorageFile>);
                            TaskAwaiter appendOp = default(TaskAwaiter);

                            if (state < 0)
                            {
                                this.FilePath = this.Client.logFileName;
                                this.FilePath = this.Client.ResolveLocalPath(this.FilePath);
                                // Splits on the last separator: "C:\logs\smtp.txt" gives 7, the
                                // folder "C:\logs" and the name "smtp.txt". A path with no
                                // separator gives -1, so Substring throws and the inner catch
                                // drops the error.
                                this.SeparatorIndex = this.FilePath.LastIndexOfAny("\\/".ToCharArray());
                                this.FolderPath = this.FilePath.Substring(0, this.SeparatorIndex);
                                this.FileName = this.FilePath.Substring(this.SeparatorIndex + 1);
                                folderOp = StorageFolder.GetFolderFromPathAsync(this.FolderPath).GetAwaiter();
                                if (!folderOp.IsCompleted)
                                {
                                    this.State = 0;
                                    this.folderAwaiter = folderOp;
                                    this.Builder.AwaitUnsafeOnCompleted(ref folderOp, ref this);
                                    return;
                                }
                            }
                            else if (state == 0)
                            {
                                folderOp = this.folderAwaiter;
                                this.folderAwaiter = default(TaskAwaiter<StorageFolder>);
                                this.State = -1;
                            }

                            if (state < 1)
                            {
                                this.Folder = folderOp.GetResult();
                                // OpenIfExists reuses an existing file, so each call adds to the
                                // end of the log rather than replacing it.
                                fileOp = this.Folder.CreateFileAsync(this.FileName, CreationCollisionOption.OpenIfExists).GetAwaiter();
                                if (!fileOp.IsCompleted)
                                {
                                    this.State = 1;
                                    this.fileAwaiter = fileOp;
                                    this.Builder.AwaitUnsafeOnCompleted(ref fileOp, ref this);
                                    return;
                                }
                            }
                            else if (state == 1)
                            {
                                fileOp = this.fileAwaiter;
                                this.fileAwaiter = default(TaskAwaiter<StorageFile>);
                                this.State = -1;
                            }

                            if (state < 2)
                            {
                                this.File = fileOp.GetResult();
                                appendOp = FileIO.AppendTextAsync(this.File, this.Content, Windows.Storage.Streams.UnicodeEncoding.Utf8).GetAwaiter();
                                if (!appendOp.IsCompleted)
                                {
                                    this.State = 2;
                                    this.appendAwaiter = appendOp;
                                    this.Builder.AwaitUnsafeOnCompleted(ref appendOp, ref this);
                                    return;
                                }
                            }
                            else if (state == 2)
                            {
                                appendOp = this.appendAwaiter;
                                this.appendAwaiter = default(TaskAwaiter);
                                this.State = -1;
                            }

                            // Rethrows any failure of the append into the inner catch, where it is
                            // ignored.
                            appendOp.GetResult();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Only exceptions raised outside the inner try reach here, such as a null
                    // Client, and they fault the task.
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Holds the state for AUTH PLAIN authentication: the credentials, their byte forms, the
        /// packed credential buffer and its Base64 text. These must live in fields because MoveNext
        /// may return and be called again between steps.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct ExecuteCommandState : IAsyncStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpClient2 Client;
            public string UserName;
            public string Password;
            public string ResponseCode;
            public string ResponseText;
            public SmtpClient2.SmtpResponse Response;
            public byte[] UserNameBytes;
            public byte[] PasswordBytes;
            public byte[] CredentialBytes;
            public string Base64Credentials;
            private TaskAwaiter awaiter;
            private TaskAwaiter<SmtpClient2.SmtpResponse> responseAwaiter;

            /// <summary>
            /// Sends "AUTH PLAIN" and expects a 2xx or 3xx reply. It then sends the user name and
            /// password together in one Base64 line and checks the final reply; steps 0 to 3 are
            /// the suspension points.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    int state = this.State;
                    TaskAwaiter sendOp = default(TaskAwaiter);
                    TaskAwaiter<SmtpClient2.SmtpResponse> responseOp = default(TaskAwaiter<SmtpClient2.SmtpResponse>);

                    if (state < 0)
                    {
                        this.Client.lastCommand = "AUTH PLAIN\r\n";
                        sendOp = this.Client.SendTextAsync(this.Client.lastCommand).GetAwaiter();
                        if (!sendOp.IsCompleted)
                        {
                            this.State = 0;
                            this.awaiter = sendOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                            return;
                        }
                    }
                    else if (state == 0)
                    {
                        sendOp = this.awaiter;
                        this.awaiter = default(TaskAwaiter);
                        this.State = -1;
                    }

                    if (state < 1)
                    {
                        sendOp.GetResult();
                        this.ResponseCode = "";
                        this.ResponseText = "";
                        responseOp = this.Client.ReadResponseAsync().GetAwaiter();
                        if (!responseOp.IsCompleted)
                        {
                            this.State = 1;
                            this.responseAwaiter = responseOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                            return;
                        }
                    }
                    else if (state == 1)
                    {
                        responseOp = this.responseAwaiter;
                        this.responseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                        this.State = -1;
                    }

                    if (state < 2)
                    {
                        this.Response = responseOp.GetResult();
                        this.ResponseCode = this.Response.Code;
                        this.ResponseText = this.Response.Text;
                        if (this.ResponseCode[0] != '3' && this.ResponseCode[0] != '2')
                        {
                            throw new SmtpException(this.ResponseCode, this.ResponseText) { Conversation = this.Client.smtpConversation.ToString(), Server = this.Client.currentSmtpServer.Copy(), Command = this.Client.lastCommand };
                        }
                        this.UserNameBytes = Encoding.UTF8.GetBytes(this.UserName);
                        this.PasswordBytes = Encoding.UTF8.GetBytes(this.Password);
                        // The buffer holds the user name and password plus two extra bytes, which
                        // stay zero: byte 0 and the byte between the two. Example: user "ab" (2
                        // bytes) and password "xyz" (3 bytes) give 7 bytes, with zero at 0, "ab"
                        // at 1 to 2, zero at 3 and "xyz" at 4 to 6. This is the SASL PLAIN layout
                        // with an empty authorization identity.
                        this.CredentialBytes = new byte[((this.UserNameBytes.Length + this.PasswordBytes.Length) + 2)];
                        Buffer.BlockCopy(this.UserNameBytes, 0, this.CredentialBytes, 1, this.UserNameBytes.Length);
                        // The offset is 1 + user name length + 1, which skips the leading zero,
                        // the user name and the separating zero.
                        Buffer.BlockCopy(this.PasswordBytes, 0, this.CredentialBytes, ((1 + this.UserNameBytes.Length) + 1), this.PasswordBytes.Length);
                        this.Base64Credentials = Convert.ToBase64String(this.CredentialBytes);
                        // lastCommand holds the encoded credential line, so an SmtpException for a
                        // rejected login reports that line.
                        this.Client.lastCommand = string.Format("{0}\r\n", this.Base64Credentials);
                        sendOp = this.Client.SendTextAsync(this.Client.lastCommand).GetAwaiter();
                        if (!sendOp.IsCompleted)
                        {
                            this.State = 2;
                            this.awaiter = sendOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                            return;
                        }
                    }
                    else if (state == 2)
                    {
                        sendOp = this.awaiter;
                        this.awaiter = default(TaskAwaiter);
                        this.State = -1;
                    }

                    if (state < 3)
                    {
                        sendOp.GetResult();
                        responseOp = this.Client.ReadResponseAsync().GetAwaiter();
                        if (!responseOp.IsCompleted)
                        {
                            this.State = 3;
                            this.responseAwaiter = responseOp;
                            this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                            return;
                        }
                    }
                    else if (state == 3)
                    {
                        responseOp = this.responseAwaiter;
                        this.responseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                        this.State = -1;
                    }

                    // This is the final reply, to the credentials; a code not beginning with 2 or
                    // 3 ends in SmtpException.
                    this.Response = responseOp.GetResult();
                    this.ResponseCode = this.Response.Code;
                    this.ResponseText = this.Response.Text;
                    if (this.ResponseCode[0] != '3' && this.ResponseCode[0] != '2')
                    {
                        throw new SmtpException(this.ResponseCode, this.ResponseText) { Conversation = this.Client.smtpConversation.ToString(), Server = this.Client.currentSmtpServer.Copy(), Command = this.Client.lastCommand };
                    }
                }
                catch (Exception exception)
                {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Holds the state for ending the session: the client, the Disconnecting handlers fetched
        /// at the start, and the reply to Quit.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct QuitState : IAsyncStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpClient2 Client;
            public EventHandler<SmtpStatusEventArgs> StatusHandler;
            public SmtpClient2.SmtpResponse Response;
            private TaskAwaiter sendAwaiter;
            private TaskAwaiter<SmtpClient2.SmtpResponse> responseAwaiter;

            /// <summary>
            /// Raises Disconnecting, sends "Quit", reads the reply and then closes the client.
            /// Errors from the exchange are ignored, so Close still runs when the send or read
            /// fails.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    int state = this.State;
                    if (state < 0)
                    {
                        // Reads the current handlers of the client's _Disconnecting event from its
                        // WinRT registration token table, creating the table if none exists yet;
                        // InvocationList is null when no handler is registered.
                        this.StatusHandler = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.Client._Disconnecting).InvocationList;
                        if (this.StatusHandler != null)
                        {
                            // The handlers run synchronously before anything is sent. An exception
                            // from one of them skips both the exchange and Close, and faults the
                            // task.
                            this.StatusHandler.Invoke(this.Client, new SmtpStatusEventArgs { Status = "Disconnecting ..." });
                        }
                        // This block runs on the first entry only; a resume (State 0 or 1) skips
                        // it, so the event is raised once per call.
                        this.Client.lastCommand = "Quit\r\n";
                    }

                    // Send and read failures are swallowed here. The reply is stored but its code
                    // is not checked, so a server error in answer to Quit does not stop the close.
                    try
                    {
                        TaskAwaiter sendOp = default(TaskAwaiter);
                        TaskAwaiter<SmtpClient2.SmtpResponse> responseOp = default(TaskAwaiter<SmtpClient2.SmtpResponse>);

                        if (state < 0)
                        {
                            sendOp = this.Client.SendTextAsync(this.Client.lastCommand).GetAwaiter();
                            if (!sendOp.IsCompleted)
                            {
                                this.State = 0;
                                this.sendAwaiter = sendOp;
                                this.Builder.AwaitUnsafeOnCompleted(ref sendOp, ref this);
                                return;
                            }
                        }
                        else if (state == 0)
                        {
                            sendOp = this.sendAwaiter;
                            this.sendAwaiter = default(TaskAwaiter);
                            this.State = -1;
                        }

                        if (state < 1)
                        {
                            sendOp.GetResult();
                            responseOp = this.Client.ReadResponseAsync().GetAwaiter();
                            if (!responseOp.IsCompleted)
                            {
                                this.State = 1;
                                this.responseAwaiter = responseOp;
                                this.Builder.AwaitUnsafeOnCompleted(ref responseOp, ref this);
                                return;
                            }
                        }
                        else if (state == 1)
                        {
                            responseOp = this.responseAwaiter;
                            this.responseAwaiter = default(TaskAwaiter<SmtpClient2.SmtpResponse>);
                            this.State = -1;
                        }

                        this.Response = responseOp.GetResult();
                    }
                    catch (Exception)
                    {
                    }
                    // Reached after a successful exchange or a swallowed failure; if Close itself
                    // throws, the outer catch faults the task.
                    this.Client.Close();
                }
                catch (Exception exception)
                {
                    this.State = -2;
                    this.Builder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                this.Builder.SetStateMachine(param0);
            }
        }
    }
}
