/*
 * Runs two SMTP exchanges as hand-written async state machines on the SmtpSender, plus closure
 * classes that start the raw-send and recipient-test operations. The disconnect machine notifies
 * disconnecting handlers, sends one command, reads one reply and closes the connection even if the
 * exchange fails. The authentication machine sends a first command and needs a 2xx or 3xx reply.
 * It then sends a second command carrying Base64 credentials and needs another 2xx or 3xx reply.
 * Each machine keeps its position in State: -1 while running, -2 when finished, and a non-negative
 * value naming the await it is suspended on.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    internal sealed partial class SmtpSender : ISmtpClientClass
    {
        private partial struct QuitState : IAsyncStateMachine
        {
            /// <summary>
            /// State 0 means the send is pending and 1 means the reply read is pending; any other
            /// value is a fresh start.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                try
                {
                    // The disconnecting notification and command selection happen only on first
                    // entry, so resuming after an await does not raise the event a second time.
                    if (num != 0 && num != 1)
                    {
                        // The invocation list is null when no handler is registered, which is why
                        // it is checked before being invoked.
                        StatusHandler = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref Client.disconnectingHandlers).InvocationList;
                        if (StatusHandler != null)
                        {
                            SmtpStatusEventArgs args = new SmtpStatusEventArgs();
                            args.Status = ResourceStrings.LookupString("", 61616);
                            StatusHandler(Client, args);
                        }
                        // The command goes into lastCommand before sending, where the
                        // authentication machine also reads it when building error reports.
                        Client.lastCommand = ResourceStrings.LookupString("", 61450);
                    }
                    // Failures in sending the command or reading the reply are caught here, so
                    // control always reaches Close. Only errors from the notification step or from
                    // Close itself fault the task.
                    try
                    {
                        TaskAwaiter<SmtpResponse> readAwaiter;
                        if (num != 1)
                        {
                            TaskAwaiter sendAwaiter;
                            if (num == 0)
                            {
                                // On resume, the saved awaiter is moved into a local and the field
                                // is reset before GetResult, and State goes back to -1 to mark the
                                // machine as running.
                                sendAwaiter = awaiter;
                                awaiter = default(TaskAwaiter);
                                num = (State = -1);
                            }
                            else
                            {
                                sendAwaiter = Client.SendTextAsync(Client.lastCommand).GetAwaiter();
                                if (!sendAwaiter.IsCompleted)
                                {
                                    num = (State = 0);
                                    awaiter = sendAwaiter;
                                    // Passing the struct by ref lets the builder keep the machine
                                    // alive across the suspension. Returning here ends this
                                    // MoveNext call until the send completes.
                                    Builder.AwaitUnsafeOnCompleted<TaskAwaiter, QuitState>(ref sendAwaiter, ref this);
                                    return;
                                }
                            }
                            sendAwaiter.GetResult();
                            readAwaiter = Client.ReadResponseAsync().GetAwaiter();
                            if (!readAwaiter.IsCompleted)
                            {
                                num = (State = 1);
                                responseAwaiter = readAwaiter;
                                Builder.AwaitUnsafeOnCompleted<TaskAwaiter<SmtpResponse>, QuitState>(ref readAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            readAwaiter = responseAwaiter;
                            responseAwaiter = default(TaskAwaiter<SmtpResponse>);
                            num = (State = -1);
                        }
                        Response = readAwaiter.GetResult();
                    }
                    catch (Exception)
                    {
                    }
                    // This runs whether or not the exchange succeeded, because the inner catch
                    // absorbs all failures.
                    Client.Close();
                }
                catch (Exception exception)
                {
                    // Setting -2 before SetException marks the machine finished, so a later
                    // MoveNext cannot re-enter any step.
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Runs a two-step credential exchange. It uses four suspension points, 0 to 3, in strict
        /// order: send command, read reply, send credentials, read reply.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct AuthenticateState : IAsyncStateMachine
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public SmtpSender Owner;

            public string UserName;

            public string Password;

            /// <summary>
            /// ResponseCode and ResponseText hold the most recent reply, overwritten after each
            /// read.
            /// </summary>
            public string ResponseCode;

            public string ResponseText;

            public SmtpResponse Response;

            public byte[] UserNameBytes;

            public byte[] PasswordBytes;

            public byte[] CredentialBytes;

            public string EncodedCredentials;

            /// <summary>
            /// A single TaskAwaiter slot is shared by both sends (states 0 and 2), and a single
            /// reply slot by both reads (states 1 and 3), since only one await is ever outstanding.
            /// </summary>
            private TaskAwaiter commandAwaiter;

            private TaskAwaiter<SmtpResponse> responseAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                try
                {
                    TaskAwaiter sendAwaiter = default(TaskAwaiter);
                    TaskAwaiter<SmtpResponse> readAwaiter = default(TaskAwaiter<SmtpResponse>);
                    // When resuming at state 2 or 3, this block and the reply check below are
                    // skipped, so each step runs exactly once however many times MoveNext is
                    // called.
                    if (num != 1 && num != 2 && num != 3)
                    {
                        if (num == 0)
                        {
                            sendAwaiter = commandAwaiter;
                            commandAwaiter = default(TaskAwaiter);
                            num = (State = -1);
                        }
                        else
                        {
                            Owner.lastCommand = ResourceStrings.LookupString("Str_C", 60711);
                            sendAwaiter = Owner.SendTextAsync(Owner.lastCommand).GetAwaiter();
                            if (!sendAwaiter.IsCompleted)
                            {
                                num = (State = 0);
                                commandAwaiter = sendAwaiter;
                                Builder.AwaitUnsafeOnCompleted<TaskAwaiter, AuthenticateState>(ref sendAwaiter, ref this);
                                return;
                            }
                        }
                        // GetResult rethrows any failure of the send, which the outer catch turns
                        // into a faulted task.
                        sendAwaiter.GetResult();
                        sendAwaiter = default(TaskAwaiter);
                        ResponseCode = "";
                        ResponseText = "";
                        readAwaiter = Owner.ReadResponseAsync().GetAwaiter();
                        if (!readAwaiter.IsCompleted)
                        {
                            num = (State = 1);
                            responseAwaiter = readAwaiter;
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter<SmtpResponse>, AuthenticateState>(ref readAwaiter, ref this);
                            return;
                        }
                    }
                    else if (num == 1)
                    {
                        readAwaiter = responseAwaiter;
                        responseAwaiter = default(TaskAwaiter<SmtpResponse>);
                        num = (State = -1);
                    }

                    if (num != 2 && num != 3)
                    {
                        Response = readAwaiter.GetResult();
                        readAwaiter = default(TaskAwaiter<SmtpResponse>);
                        ResponseCode = Response.Code;
                        ResponseText = Response.Text;
                        // Only the first character is tested. A reply code such as "334" or "250"
                        // continues, while "535" raises SmtpException.
                        if ((ResponseCode[0] != '3') && (ResponseCode[0] != '2'))
                        {
                            // The exception records the conversation so far, a copy of the current
                            // server settings and the command that drew the reply.
                            throw new SmtpException(ResponseCode, ResponseText)
                            {
                                Conversation = Owner.smtpConversation.ToString(),
                                Server = Owner.currentSmtpServer.Copy(),
                                Command = Owner.lastCommand
                            };
                        }
                        // Credentials are laid out as a zero byte, the user name, a zero byte,
                        // then the password. The two zero bytes come from the fresh array's
                        // default contents at offsets 0 and 1 + user length.
                        UserNameBytes = Encoding.UTF8.GetBytes(UserName);
                        PasswordBytes = Encoding.UTF8.GetBytes(Password);
                        // Example: user "ab" (2 bytes) and password "xyz" (3 bytes) give a 7-byte
                        // array. Index 0 is zero, indexes 1–2 hold "ab", index 3 is zero and
                        // indexes 4–6 hold "xyz".
                        CredentialBytes = new byte[(UserNameBytes.Length + PasswordBytes.Length) + 2];
                        Buffer.BlockCopy(UserNameBytes, 0, CredentialBytes, 1, UserNameBytes.Length);
                        Buffer.BlockCopy(PasswordBytes, 0, CredentialBytes, 1 + UserNameBytes.Length + 1, PasswordBytes.Length);
                        EncodedCredentials = Convert.ToBase64String(CredentialBytes);
                        // The Base64 text is inserted into a resource-provided format string to
                        // make the second command, and lastCommand is updated so a failure is
                        // reported against it.
                        Owner.lastCommand = string.Format(ResourceStrings.LookupString("Str_D", 60920), EncodedCredentials);
                        sendAwaiter = Owner.SendTextAsync(Owner.lastCommand).GetAwaiter();
                        if (!sendAwaiter.IsCompleted)
                        {
                            num = (State = 2);
                            commandAwaiter = sendAwaiter;
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter, AuthenticateState>(ref sendAwaiter, ref this);
                            return;
                        }
                    }
                    else if (num == 2)
                    {
                        sendAwaiter = commandAwaiter;
                        commandAwaiter = default(TaskAwaiter);
                        num = (State = -1);
                    }

                    // This is reached directly after a synchronous send, or via state 2 after an
                    // asynchronous one. Either way the credential send's result is observed before
                    // the final reply is read.
                    if (num != 3)
                    {
                        sendAwaiter.GetResult();
                        sendAwaiter = default(TaskAwaiter);
                        readAwaiter = Owner.ReadResponseAsync().GetAwaiter();
                        if (!readAwaiter.IsCompleted)
                        {
                            num = (State = 3);
                            responseAwaiter = readAwaiter;
                            Builder.AwaitUnsafeOnCompleted<TaskAwaiter<SmtpResponse>, AuthenticateState>(ref readAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        readAwaiter = responseAwaiter;
                        responseAwaiter = default(TaskAwaiter<SmtpResponse>);
                        num = (State = -1);
                    }

                    Response = readAwaiter.GetResult();
                    readAwaiter = default(TaskAwaiter<SmtpResponse>);
                    ResponseCode = Response.Code;
                    ResponseText = Response.Text;
                    // The final reply uses the same 2xx/3xx rule. Completing without an exception
                    // is the only sign of successful authentication, because the task carries no
                    // result value.
                    if ((ResponseCode[0] != '3') && (ResponseCode[0] != '2'))
                    {
                        SmtpException exception = new SmtpException(ResponseCode, ResponseText);
                        exception.Conversation = Owner.smtpConversation.ToString();
                        exception.Server = Owner.currentSmtpServer.Copy();
                        exception.Command = Owner.lastCommand;
                        throw exception;
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }
                State = -2;
                Builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine param0)
            {
                Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Captures the raw-send arguments so SendMailAsync can run later with only a cancellation
        /// token.
        /// </summary>
        private sealed class SendRawMailAsyncState
        {
            public SmtpSender Client;

            public SmtpServerConfig Server;

            public byte[] Data;

            public MailAddress2 Sender;

            public AddressCollection2 Recipients;

            public Task SendMailAsync(CancellationToken cancellation)
            {
                // The previous error message is cleared and the token is stored on the client
                // instance rather than passed to the core method.
                Client.lastErrorMessage = "";
                Client.cancellationToken = cancellation;
                return Client.SendRawMailCoreAsync(Server, Data, Sender, Recipients);
            }
        }

        /// <summary>
        /// Captures the server and message for a recipient test, started later with a cancellation
        /// token.
        /// </summary>
        private sealed class TestRecipientsState
        {
            public SmtpSender Client;

            public SmtpServerConfig Server;

            public MailMessage Message;

            public Task RunAsync(CancellationToken cancellation)
            {
                // Works like SendMailAsync above: the error is reset and the token is stored on
                // the client before the core test runs.
                Client.lastErrorMessage = "";
                Client.cancellationToken = cancellation;
                return Client.TestRecipientsCoreAsync(Server, Message);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private partial struct SendMailStateMachine3
        {
            public int State;

            public AsyncTaskMethodBuilder Builder;

            public SmtpSender Owner;

            public byte[] Content;

            public MailAddress2 Sender;

            public AddressCollection2 Recipients;

            public string ResponseCode;

            public string ResponseText;

            public string FromAddress;

            public SmtpResponse Response;

            public AddressCollection2 CurrentRecipients;

            public int FailureCount;

            public int RecipientIndex;

            public MailAddress2 CurrentRecipient;

            /// <summary>
            /// Awaiter and ResponseAwaiter are separate slots because a plain TaskAwaiter and a
            /// TaskAwaiter&lt;SmtpResponse&gt; are different types.
            /// </summary>
            private TaskAwaiter Awaiter;

            private object pendingValue;

            private TaskAwaiter<SmtpResponse> ResponseAwaiter;
        }
    }
}
