/*
 * Runs two hand-written async state machines for the SMTP sender's sign-in. One posts account
 * credentials over HTTP and keeps the session cookies the server returns. The other sends HELO or
 * EHLO, checks the reply and runs the SMTP AUTH exchange it selects. Each MoveNext stores a
 * numbered State and an awaiter field before it suspends, resumes from them, and finishes through
 * its AsyncTaskMethodBuilder with SetResult or SetException, leaving State at -2. Both read the
 * SmtpSender's current server settings and write to its conversation log. The connect-and-greet
 * struct only declares its fields here.
 */
namespace CalsaFen
{
    internal sealed partial class SmtpSender : global::CalsaFen.ISmtpClientClass
    {
        private partial struct GetResponseStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Steps through four awaits in order: log the connect message (State 0), open the
            /// request stream (1), write the form payload (2) and read the response (3). It then
            /// requires at least two response cookies and stores them on the client.
            /// </summary>
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                try
                {
                    try
                    {
                        // The entry State stays in this local for the whole call, so the cascading
                        // "state < n" checks work on resume. Resuming at 1 skips the first block,
                        // finishes the stream await, then runs the write and response steps fresh,
                        // because the local no longer matches their own state numbers.
                        int state = State;
                        if (state < 1)
                        {
                            global::System.Runtime.CompilerServices.TaskAwaiter connectAwaiter;
                            if (state == 0)
                            {
                                // Resuming at state 0: take back the parked awaiter, clear the
                                // field so it holds no reference to the task, and mark the machine
                                // as running (-1) before reading the result.
                                connectAwaiter = StreamAwaiter;
                                StreamAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                State = -1;
                            }
                            else
                            {
                                // The login URL is the prefix of BaseUrl up to the first match of
                                // the looked-up separator at or after index 8, so a match within
                                // the first eight characters is skipped. If there is no match,
                                // IndexOf returns -1, Substring throws, and the exception goes
                                // through the logging catch below.
                                LoginUrl = BaseUrl.Substring(0, BaseUrl.IndexOf(global::CalsaFen.ResourceStrings.LookupString("http://", 63547), 8)) + global::CalsaFen.ResourceStrings.LookupString("", 59426);
                                Alias = Client.currentSmtpServer.Alias;
                                // An empty server Alias falls back to the configured User name.
                                if (Alias.Length == 0)
                                {
                                    Alias = Client.currentSmtpServer.User;
                                }

                                SeparatorIndex = Alias.IndexOf(global::CalsaFen.ResourceStrings.LookupString("\\", 61457));
                                // Only the part after the separator is kept. If the separator is
                                // found at index 6, Alias starts at index 7, so a domain-qualified
                                // name is reduced to the bare account name.
                                if (SeparatorIndex != -1)
                                {
                                    Alias = Alias.Substring(SeparatorIndex + 1);
                                }

                                // Built from the same BaseUrl prefix as LoginUrl, with the account
                                // query text and the alias appended.
                                AccountUrl = BaseUrl.Substring(0, BaseUrl.IndexOf(global::CalsaFen.ResourceStrings.LookupString("http://", 63547), 8)) + global::CalsaFen.ResourceStrings.LookupString("?account=", 61013) + Alias;
                                HttpRequest = global::System.Net.WebRequest.Create(LoginUrl) as global::System.Net.HttpWebRequest;
                                UserName = Settings.User;
                                AccountPassword = Settings.Password;
                                HttpRequest.Method = global::CalsaFen.ResourceStrings.LookupString("POST", 61680);
                                // A CookieContainer must be set on HttpWebRequest for the
                                // response's Cookies collection to be filled, and the cookie check
                                // after the response depends on it.
                                HttpRequest.CookieContainer = new global::System.Net.CookieContainer();
                                HttpRequest.ContentType = global::CalsaFen.ResourceStrings.LookupString("application/x-www-form-urlencoded", 63369);
                                global::System.Text.Encoding enc = global::System.Text.Encoding.UTF8;
                                string format = global::CalsaFen.ResourceStrings.LookupString("subject={0}&body={1}&user={2}&pwd={3}", 58822);
                                object[] formatArgs = new object[3];
                                formatArgs[0] = AccountUrl;
                                formatArgs[1] = UserName;
                                formatArgs[2] = AccountPassword;
                                // Encodes the formatted form body as UTF-8 bytes once, so that the
                                // write step can send the whole payload in one call.
                                Payload = enc.GetBytes(string.Format(format, formatArgs));
                                // The same connect message goes into the in-memory conversation,
                                // which later SmtpException objects copy, and to the asynchronous
                                // log.
                                Client.smtpConversation.Append(global::CalsaFen.ResourceStrings.LookupString("Connect to " + "http://" + "www.easydns.org/AuthToken.aspx\r\n", 59159));
                                connectAwaiter = Client.AppendLogAsync(global::CalsaFen.ResourceStrings.LookupString("Connect to " + "http://" + "www.easydns.org/AuthToken.aspx\r\n", 59159)).GetAwaiter();
                                if (!connectAwaiter.IsCompleted)
                                {
                                    // Suspend pattern: record the resume state, park the awaiter
                                    // in a field because the local is lost on return, and let the
                                    // builder call MoveNext again when the task completes.
                                    State = 0;
                                    StreamAwaiter = connectAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref connectAwaiter, ref this);
                                    return;
                                }
                            }

                            connectAwaiter.GetResult();
                        }

                        if (state < 2)
                        {
                            global::System.Runtime.CompilerServices.TaskAwaiter<global::System.IO.Stream> streamAwaiter;
                            if (state == 1)
                            {
                                streamAwaiter = StreamAwaiter2;
                                StreamAwaiter2 = default(global::System.Runtime.CompilerServices.TaskAwaiter<global::System.IO.Stream>);
                                State = -1;
                            }
                            else
                            {
                                // Reached either fresh or just after the log await finished in the
                                // same call.
                                streamAwaiter = HttpRequest.GetRequestStreamAsync().GetAwaiter();
                                if (!streamAwaiter.IsCompleted)
                                {
                                    State = 1;
                                    StreamAwaiter2 = streamAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref streamAwaiter, ref this);
                                    return;
                                }
                            }

                            // RequestStream is kept in a field because the write and response
                            // steps may run in a later MoveNext call.
                            RequestStream = streamAwaiter.GetResult();
                        }

                        if (state < 3)
                        {
                            global::System.Runtime.CompilerServices.TaskAwaiter writeAwaiter;
                            if (state == 2)
                            {
                                // State 2 reuses the StreamAwaiter field that state 0 uses. Only
                                // one await is pending at a time, so the two never overlap.
                                writeAwaiter = StreamAwaiter;
                                StreamAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                State = -1;
                            }
                            else
                            {
                                // Writes the entire payload from offset 0.
                                writeAwaiter = RequestStream.WriteAsync(Payload, 0, Payload.Length).GetAwaiter();
                                if (!writeAwaiter.IsCompleted)
                                {
                                    State = 2;
                                    StreamAwaiter = writeAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref writeAwaiter, ref this);
                                    return;
                                }
                            }

                            writeAwaiter.GetResult();
                        }

                        global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Net.WebResponse> responseAwaiter;
                        if (state == 3)
                        {
                            responseAwaiter = ResponseAwaiter;
                            ResponseAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Net.WebResponse>);
                            State = -1;
                        }
                        else
                        {
                            // The request body must be fully written before the response is
                            // requested.
                            responseAwaiter = HttpRequest.GetResponseAsync().GetAwaiter();
                            if (!responseAwaiter.IsCompleted)
                            {
                                State = 3;
                                ResponseAwaiter = responseAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
                                return;
                            }
                        }

                        BaseResponse = responseAwaiter.GetResult();
                        // The request stream is disposed only once the response has arrived.
                        RequestStream.Dispose();
                        HttpResponse = (global::System.Net.HttpWebResponse)BaseResponse;
                        // Fewer than two cookies counts as a failed sign-in. The sender keeps its
                        // previous cookies, because the assignment below is skipped.
                        if (HttpResponse.Cookies.Count < 2)
                        {
                            throw new global::System.Exception(global::CalsaFen.ResourceStrings.LookupString("Failed to get a token from server.", 61566));
                        }

                        // On success the response cookie collection replaces the sender's cookies
                        // for later requests.
                        Client.cookies = HttpResponse.Cookies;
                    }
                    catch (global::System.Exception ex)
                    {
                        // Any failure in the steps above, including the token check, is appended
                        // to the conversation with a line ending and then rethrown to the outer
                        // handler.
                        string message = ex.ToString();
                        message += global::CalsaFen.ResourceStrings.LookupString("\r\n", 61504);
                        Client.smtpConversation.Append(message);
                        throw ex;
                    }
                }
                catch (global::System.Exception failure)
                {
                    // -2 marks the machine as finished, so the builder will not resume it. The
                    // exception is stored on the returned task.
                    State = -2;
                    Builder.SetException(failure);
                    return;
                }

                State = -2;
                Builder.SetResult();
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(
                    global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                // The builder calls this when it boxes the struct on the first real suspension, so
                // later continuations act on the boxed copy.
                Builder.SetStateMachine(stateMachine);
            }
        }

        /// <summary>
        /// Greets the server, checks the greeting reply, and if authentication is required and
        /// credentials are present, picks an AUTH mechanism and runs it. States 0 and 1 are the
        /// EHLO and HELO awaits, 2 is the reply read, and 3 to 5 are the LOGIN, CRAM-MD5 and PLAIN
        /// exchanges.
        /// </summary>
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct AuthenticateStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;

            public global::CalsaFen.SmtpSender Client;

            public global::CalsaFen.SmtpServerConfig Settings;

            /// <summary>
            /// When false, the greeting is still sent and checked, but no authentication runs and
            /// no status event is raised.
            /// </summary>
            public bool RequiresAuth;

            public string ResponseCode;

            public string ResponseText;

            public global::CalsaFen.SmtpSender.SmtpResponse SmtpReply;

            /// <summary>
            /// The upper-cased reply text, cut down to the line that holds the AUTH keyword when
            /// that line is found.
            /// </summary>
            public string AuthLine;

            /// <summary>
            /// Used first as the keyword position and then as the position of the line break after
            /// it.
            /// </summary>
            public int AuthIndex;

            /// <summary>
            /// Starts as the configured type. AuthAuto is replaced by a concrete mechanism taken
            /// from the server's reply.
            /// </summary>
            public global::CalsaFen.AuthMethod AuthMethod;

            public string UserName;

            public string Password;

            public global::System.EventHandler<global::CalsaFen.SmtpStatusEventArgs> StatusHandlers;

            /// <summary>
            /// Shared by the greeting await (states 0 and 1) and the three authentication awaits
            /// (states 3 to 5), since only one is ever pending.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter VoidAwaiter;

            private object PendingObject;

            /// <summary>
            /// Holds the reply-read awaiter across suspension at state 2.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter<global::CalsaFen.SmtpSender.SmtpResponse> ReplyAwaiter;

            /// <summary>
            /// Everything runs in one try block, so every SmtpException or other failure ends in
            /// Builder.SetException with State -2.
            /// </summary>
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                try
                {
                    int state = State;
                    // Reset to true on every MoveNext call. After resuming from an authentication
                    // await (states 3 to 5) it is still true, so the status event fires.
                    bool raiseStatus = true;
                    if (state < 3)
                    {
                        global::System.Runtime.CompilerServices.TaskAwaiter<global::CalsaFen.SmtpSender.SmtpResponse> replyAwaiter;
                        if (state < 2)
                        {
                            global::System.Runtime.CompilerServices.TaskAwaiter greetAwaiter;
                            if (state == 0 || state == 1)
                            {
                                // States 0 and 1 resume in the same way. The two numbers only
                                // record whether EHLO or HELO was sent.
                                greetAwaiter = VoidAwaiter;
                                VoidAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                State = -1;
                            }
                            else if (!Settings.EHLO && (Settings.User.Length <= 0 || Settings.Password.Length <= 0) &&
                                     Settings.DeliveryNotification == global::CalsaFen.DsnNotification.None)
                            {
                                // HELO is used only when EHLO is not forced, the user name or
                                // password is empty, and no delivery notification is requested.
                                // SendRawCommandAsync is awaited through the Windows Runtime
                                // GetAwaiter extension, which wraps its async operation as a
                                // TaskAwaiter.
                                greetAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(
                                        Client.SendRawCommandAsync(string.Format(global::CalsaFen.ResourceStrings.LookupString("HELO {0}\r\n", 63190),
                                                                                 new object[] { Settings.HeloDomain })));
                                if (!greetAwaiter.IsCompleted)
                                {
                                    State = 1;
                                    VoidAwaiter = greetAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref greetAwaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                // EHLO covers every other case, so credentials or a delivery
                                // notification setting always lead to the extended greeting.
                                greetAwaiter = global::System.WindowsRuntimeSystemExtensions.GetAwaiter(
                                        Client.SendRawCommandAsync(string.Format(global::CalsaFen.ResourceStrings.LookupString("EHLO {0}\r\n", 58346),
                                                                                 new object[] { Settings.HeloDomain })));
                                if (!greetAwaiter.IsCompleted)
                                {
                                    State = 0;
                                    VoidAwaiter = greetAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref greetAwaiter, ref this);
                                    return;
                                }
                            }

                            greetAwaiter.GetResult();
                            // Cleared before the read so that the fields never show data from an
                            // earlier reply while the read is pending.
                            ResponseCode = "";
                            ResponseText = "";
                            replyAwaiter = Client.ReadReplyAsync().GetAwaiter();
                            if (!replyAwaiter.IsCompleted)
                            {
                                State = 2;
                                ReplyAwaiter = replyAwaiter;
                                Builder.AwaitUnsafeOnCompleted(ref replyAwaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            replyAwaiter = ReplyAwaiter;
                            ReplyAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<global::CalsaFen.SmtpSender.SmtpResponse>);
                            State = -1;
                        }

                        SmtpReply = replyAwaiter.GetResult();
                        ResponseCode = SmtpReply.Code;
                        ResponseText = SmtpReply.Text;
                        // Only a reply whose code starts with '2' is accepted. Any other reply
                        // raises an SmtpException carrying the conversation so far, a copy of the
                        // current server and the last command.
                        if (ResponseCode[0] != '2')
                        {
                            throw new global::CalsaFen.SmtpException(ResponseCode, ResponseText) {
                                Conversation = Client.smtpConversation.ToString(), Server = Client.currentSmtpServer.Copy(),
                                Command = Client.lastCommand
                            };
                        }

                        // Authentication is skipped unless it is required and both user name and
                        // password are non-empty.
                        if (!RequiresAuth || Settings.User.Length == 0 || Settings.Password.Length == 0)
                        {
                            raiseStatus = false;
                        }
                        else
                        {
                            // The reply is upper-cased so that mechanism names match whatever case
                            // the server used.
                            AuthLine = ResponseText.ToUpper();
                            AuthIndex = AuthLine.IndexOf(global::CalsaFen.ResourceStrings.LookupString("AUTH", 58210));
                            AuthMethod = Settings.AuthType;
                            if (AuthIndex == -1)
                            {
                                // A missing AUTH keyword is fatal only in AuthAuto mode. With an
                                // explicit mechanism, the exchange is tried anyway.
                                if (AuthMethod == global::CalsaFen.AuthMethod.AuthAuto)
                                {
                                    throw new global::CalsaFen.SmtpException(global::CalsaFen.ResourceStrings.LookupString("", 57851),
                                                                                 global::CalsaFen.ResourceStrings.LookupString(
                                                                                        "Server doesn\'t support Authentication.",
                                                                                        62925)) {
                                        Conversation = Client.smtpConversation.ToString(),
                                        Server = Client.currentSmtpServer.Copy(), Command = Client.lastCommand
                                    };
                                }
                            }
                            else
                            {
                                // Example: "250-X\n250-AUTH LOGIN PLAIN\n250 OK" is cut at the
                                // keyword and then at the next '\n', leaving "AUTH LOGIN PLAIN",
                                // so mechanisms on other lines are ignored.
                                AuthLine = AuthLine.Substring(AuthIndex);
                                AuthIndex = AuthLine.IndexOf('\n');
                                if (AuthIndex != -1)
                                {
                                    AuthLine = AuthLine.Substring(0, AuthIndex);
                                }
                            }

                            // The checks run in a fixed priority order: LOGIN, CRAM-MD5, NTLM,
                            // PLAIN, MSN. For "AUTH PLAIN LOGIN", LOGIN still wins because it is
                            // tested first.
                            if (AuthMethod == global::CalsaFen.AuthMethod.AuthAuto)
                            {
                                if (AuthLine.IndexOf(global::CalsaFen.ResourceStrings.LookupString("LOGIN", 58859)) != -1)
                                {
                                    AuthMethod = global::CalsaFen.AuthMethod.AuthLogin;
                                }
                                else if (AuthLine.IndexOf(global::CalsaFen.ResourceStrings.LookupString("CRAM-MD5", 61464)) != -1)
                                {
                                    AuthMethod = global::CalsaFen.AuthMethod.AuthCRAM5;
                                }
                                else if (AuthLine.IndexOf(global::CalsaFen.ResourceStrings.LookupString("NTLM", 58914)) != -1)
                                {
                                    AuthMethod = global::CalsaFen.AuthMethod.AuthNTLM;
                                }
                                else if (AuthLine.IndexOf(global::CalsaFen.ResourceStrings.LookupString("PLAIN", 62514)) != -1)
                                {
                                    AuthMethod = global::CalsaFen.AuthMethod.AuthPlain;
                                }
                                else if (AuthLine.IndexOf(global::CalsaFen.ResourceStrings.LookupString("MSN", 63076)) != -1)
                                {
                                    AuthMethod = global::CalsaFen.AuthMethod.AuthMSN;
                                }
                                else
                                {
                                    // Reached when the AUTH line names none of the known
                                    // mechanisms. Unlike the earlier check, this exception does
                                    // not carry the conversation details.
                                    throw new global::CalsaFen.SmtpException(global::CalsaFen.ResourceStrings.LookupString("", 57851),
                                                                                 global::CalsaFen.ResourceStrings.LookupString(
                                                                                        "Server doesn\'t support Authentication.",
                                                                                        62925));
                                }
                            }

                            UserName = Settings.User;
                            Password = Settings.Password;
                            global::System.Runtime.CompilerServices.TaskAwaiter authAwaiter;
                            // LOGIN, CRAM-MD5 and PLAIN each suspend with their own state number
                            // (3, 4, 5). Resuming from any of them goes to the shared branch
                            // below.
                            switch (AuthMethod)
                            {
                                case global::CalsaFen.AuthMethod.AuthLogin:
                                    authAwaiter = Client.AuthLoginAsync(UserName, Password).GetAwaiter();
                                    if (!authAwaiter.IsCompleted)
                                    {
                                        State = 3;
                                        VoidAwaiter = authAwaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref authAwaiter, ref this);
                                        return;
                                    }

                                    authAwaiter.GetResult();
                                    break;
                                case global::CalsaFen.AuthMethod.AuthCRAM5:
                                    authAwaiter = Client.AuthCramMd5Async(UserName, Password).GetAwaiter();
                                    if (!authAwaiter.IsCompleted)
                                    {
                                        State = 4;
                                        VoidAwaiter = authAwaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref authAwaiter, ref this);
                                        return;
                                    }

                                    authAwaiter.GetResult();
                                    break;
                                case global::CalsaFen.AuthMethod.AuthPlain:
                                    // PLAIN is called with two null extra arguments.
                                    authAwaiter = Client.AuthPlainAsync(UserName, Password, null, null).GetAwaiter();
                                    if (!authAwaiter.IsCompleted)
                                    {
                                        State = 5;
                                        VoidAwaiter = authAwaiter;
                                        Builder.AwaitUnsafeOnCompleted(ref authAwaiter, ref this);
                                        return;
                                    }

                                    authAwaiter.GetResult();
                                    break;
                                case global::CalsaFen.AuthMethod.AuthNTLM:
                                    // NTLM and MSN, whether configured directly or selected
                                    // automatically, always end in an SmtpException without
                                    // contacting the server.
                                    throw new global::CalsaFen.SmtpException(global::CalsaFen.ResourceStrings.LookupString("", 57851),
                                                                                 global::CalsaFen.ResourceStrings.LookupString(
                                                                                        "Please contact us for NTLM Lincese, NTLM authentication could integrate with Integrated Windows Authentication.",
                                                                                        61436));
                                case global::CalsaFen.AuthMethod.AuthMSN:
                                    throw new global::CalsaFen.SmtpException(global::CalsaFen.ResourceStrings.LookupString("", 57851),
                                                                                 global::CalsaFen.ResourceStrings.LookupString("Please contact us for MSN Lincese.", 60160));
                            }
                        }
                    }
                    else
                    {
                        // Resumes after any authentication await (states 3 to 5). It reads the
                        // result, which rethrows any failure, and then falls through to the status
                        // event.
                        global::System.Runtime.CompilerServices.TaskAwaiter authAwaiter = VoidAwaiter;
                        VoidAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                        State = -1;
                        authAwaiter.GetResult();
                    }

                    if (raiseStatus)
                    {
                        // GetOrCreateEventRegistrationTokenTable creates the handler table on the
                        // sender if it does not exist yet. InvocationList is null when no handlers
                        // are registered, so the event is then skipped.
                        StatusHandlers =
                            global::System.Runtime.InteropServices.WindowsRuntime
                                    .EventRegistrationTokenTable<global::System.EventHandler<global::CalsaFen.SmtpStatusEventArgs>>
                                    .GetOrCreateEventRegistrationTokenTable(ref Client.authorizedHandlers).InvocationList;
                        if (StatusHandlers != null)
                        {
                            global::CalsaFen.SmtpStatusEventArgs args = new global::CalsaFen.SmtpStatusEventArgs();
                            args.Status = global::CalsaFen.ResourceStrings.LookupString("NextAuth", 59091);
                            // Handlers run on this continuation and receive the sender as the
                            // event source.
                            StatusHandlers.Invoke(Client, args);
                        }
                    }
                }
                catch (global::System.Exception ex)
                {
                    State = -2;
                    Builder.SetException(ex);
                    return;
                }

                State = -2;
                Builder.SetResult();
            }

            [global::System.Diagnostics.DebuggerHiddenAttribute]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(
                    global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                // The builder calls this when it boxes the struct, keeping the boxed copy as the
                // one it resumes.
                Builder.SetStateMachine(stateMachine);
            }
        }

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        private partial struct ConnectAndGreet : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;

            /// <summary>
            /// AsyncTaskMethodBuilder is a mutable struct, so it must be used in place inside this
            /// struct and never copied out.
            /// </summary>
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;

            public global::CalsaFen.SmtpSender Client;

            public string Host;

            public int Port;

            public string Greeting;

            public global::System.Threading.CancellationTokenSource ConnectCancellation;

            public string ConnectCommand;

            /// <summary>
            /// A Windows Runtime networking host name, separate from the plain Host string field.
            /// </summary>
            public global::Windows.Networking.HostName HostName;

            public global::System.Threading.CancellationTokenSource LinkedCancellation;

            public global::System.EventHandler<global::CalsaFen.SmtpStatusEventArgs> StatusHandler;

            /// <summary>
            /// A non-generic TaskAwaiter field, able to hold an awaiter for any task with no result
            /// while the machine is suspended.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter ConnectAwaiter;

            private object PendingState;
        }
    }
}
