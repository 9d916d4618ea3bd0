/*
 * Handles SMTP server replies and an HTTP SOAP send for SmtpClientCore, written as nested async
 * state machines. BatchStateMachine reads the pipelined MAIL FROM, RCPT TO and DATA replies.
 * CloseStateMachine reads a single closing reply. SendMailOperation posts the message as a SOAP
 * CreateItem request. AuthenticateStateMachine sends EHLO or HELO, records the server's
 * capabilities, then calls SignInAsync. The machines with a MoveNext keep their locals as fields,
 * so they survive a suspension. Before returning they store the pending awaiter and a resume
 * number in state, and they end with state -2. They share the owner's smtpConversation,
 * lastCommand, currentServer and recipientsFailed, so the errors they raise carry the conversation
 * so far.
 */
namespace CalsaFen {
    internal sealed partial class SmtpClientCore : ISmtpClientClass {
        private partial struct BatchStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// A value of 0 means a line read is pending and MoveNext resumes it; any other value
            /// on entry starts a fresh read, and -2 marks completion.
            /// </summary>
            public int state;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
            public SmtpClientCore owner;
            public MailAddress2 sender;
            public AddressCollection2 recipients;
            /// <summary>
            /// Holds every reply line read so far, concatenated in order; each pass re-splits the
            /// whole text rather than only the newest line.
            /// </summary>
            public string responseText;
            /// <summary>
            /// Holds responseText split on '\n' with empty entries dropped, so blank lines never
            /// count toward the number of replies awaited.
            /// </summary>
            public string[] replyLines;
            /// <summary>
            /// Ensures the check of the MAIL FROM reply in the read loop runs once, on the first
            /// pass only.
            /// </summary>
            public bool checkedFirstLine;
            public int dataReplyIndex;
            private System.Runtime.CompilerServices.TaskAwaiter<string> lineAwaiter;
            /// <summary>
            /// Carries the text accumulated before a suspended read across the return, because the
            /// local previousText does not survive it.
            /// </summary>
            private object awaitState;
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                try {
                    // On a fresh start the accumulators are cleared. On a resume they must keep
                    // what was gathered before the suspension.
                    bool resuming = state == 0;
                    if (!resuming) {
                        responseText = "";
                        replyLines = null;
                        checkedFirstLine = false;
                    }
                    // Reads one line per pass until there are enough replies for MAIL FROM, each
                    // recipient and DATA.
                    while (true) {
                        string previousText;
                        System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;
                        if (resuming) {
                            resuming = false;
                            // Restores the pre-read text and clears the saved copy and awaiter, so
                            // neither is held once the machine is running again.
                            previousText = (string)awaitState;
                            awaitState = null;
                            awaiter = lineAwaiter;
                            lineAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                            state = -1;
                        } else {
                            previousText = responseText;
                            // The read result is appended to the text held before the call. The
                            // text is saved to awaitState only if the read does not complete at
                            // once.
                            awaiter = owner.ReadLineAsync("\n").GetAwaiter();
                            if (!awaiter.IsCompleted) {
                                awaitState = previousText;
                                state = 0;
                                lineAwaiter = awaiter;
                                // Schedules MoveNext to run again when the read finishes.
                                // Returning leaves the caller's task pending until then.
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        string received = awaiter.GetResult();
                        responseText = previousText + received;
                        replyLines = responseText.Split("\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                        // Checks the first reply as soon as it arrives. A rejected MAIL FROM
                        // therefore fails at once instead of waiting for the RCPT and DATA
                        // replies.
                        if (!checkedFirstLine) {
                            checkedFirstLine = true;
                            string firstLine = replyLines[0];
                            if (firstLine[0] != '2') {
                                int firstPos = firstLine.IndexOf(" ");
                                // The code is the text before the first space, e.g. "550 denied"
                                // gives "550". A line with no space, or one starting with a space,
                                // falls back to "500".
                                string firstCode = firstPos == -1 ? "500" : firstLine.Substring(0, firstPos);
                                if (firstCode.Length == 0) {
                                    firstCode = "500";
                                }
                                // The error carries the full accumulated text and
                                // owner.lastCommand, not just the first line.
                                throw CreateError(firstCode, responseText, owner.lastCommand);
                            }
                        }
                        // Example: 3 recipients need at least 5 lines. Extra lines do not stop the
                        // loop from ending.
                        if (replyLines.Length >= recipients.Count + 2) {
                            break;
                        }
                    }
                    dataReplyIndex = recipients.Count + 1;
                    // Walks the replies in order: MAIL FROM, then each RCPT TO, then DATA. The
                    // loop stops at the DATA reply, so lines after it are never examined.
                    for (int index = 0; index < replyLines.Length; index++) {
                        string line = replyLines[index];
                        int pos = line.IndexOf(" ");
                        // Any line without a space is treated as malformed. The error then carries
                        // the whole reply text, not the single line.
                        if (pos == -1) {
                            throw CreateError("500", responseText, owner.lastCommand);
                        }
                        string code = line.Substring(0, pos);
                        if (code.Length == 0) {
                            throw CreateError("500", responseText, owner.lastCommand);
                        }
                        if (index == 0) {
                            if (code[0] == '2') {
                                continue;
                            }
                            throw CreateError(code, line, string.Format("MAIL FROM: <{0}>\r\n", new object[] { sender.Address }));
                        }
                        // The DATA reply must start with '3' (e.g. 354) for the batch to succeed.
                        // Any other code fails with the command "DATA".
                        if (index == dataReplyIndex) {
                            if (code[0] == '3') {
                                break;
                            }
                            throw CreateError(code, line, "DATA");
                        }
                        // An RCPT reply starting with '2' means the recipient was accepted;
                        // nothing is recorded for it.
                        if (code[0] == '2') {
                            continue;
                        }
                        MailAddress2 recipient = recipients[index - 1];
                        // The error is stored in InnerTag of the Copy, not the recipient itself.
                        // The Copy goes into owner.recipientsFailed, which is filled before any
                        // throw.
                        MailAddress2 failedRecipient = recipient.Copy();
                        SmtpException error = CreateError(code, line, owner.lastCommand);
                        failedRecipient.InnerTag = error;
                        owner.recipientsFailed.Add(failedRecipient);
                        // Reads the current rcpt-error subscribers from the owner's token table;
                        // the list is null when none are registered.
                        System.EventHandler<RcptErrorEventArgs> handler = System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<RcptErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref owner.rcptToErrorTokens).InvocationList;
                        // The default comes from continueOnRcptError. A handler may override it
                        // through SendNext after seeing the reply line and the address.
                        bool sendNext = owner.continueOnRcptError;
                        if (handler != null) {
                            RcptErrorEventArgs args = new RcptErrorEventArgs();
                            args.put_Error(line);
                            args.put_Rcpt(recipient.Address);
                            args.put_SendNext(sendNext);
                            handler.Invoke(owner, args);
                            sendNext = args.get_SendNext();
                        }
                        // When not continuing, this RCPT failure ends the whole batch. With
                        // continuing on, later recipients and the DATA reply are still checked.
                        if (!sendNext) {
                            throw error;
                        }
                    }
                } catch (System.Exception ex) {
                    // Any exception, including the SmtpExceptions thrown above, faults the
                    // returned task instead of escaping MoveNext.
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }
            /// <summary>
            /// Builds an SmtpException with the given code and text. It adds a snapshot of the
            /// conversation so far, a Copy of currentServer and the command the caller names.
            /// </summary>
            private SmtpException CreateError(string code, string text, string command) {
                SmtpException error = new SmtpException(code, text);
                error.Conversation = owner.smtpConversation.ToString();
                error.Server = owner.currentServer.Copy();
                error.Command = command;
                return error;
            }
            /// <summary>
            /// Forwards to the builder, which needs the machine reference when the struct is moved
            /// to the heap at the first suspension.
            /// </summary>
            [System.Diagnostics.DebuggerHiddenAttribute]
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                builder.SetStateMachine(param0);
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct CloseStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// A value of 0 means ReadResponseAsync is pending; -2 marks completion.
            /// </summary>
            public int state;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
            public SmtpClientCore owner;
            public string replyCode;
            public string replyMessage;
            public SmtpClientCore.SmtpResponse reply;
            private System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse> replyAwaiter;
            private object savedValue;
            /// <summary>
            /// Reads one server reply and succeeds only if its code starts with '2'; anything else
            /// faults the task with an SmtpException.
            /// </summary>
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                try {
                    System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse> awaiter;
                    if (state == 0) {
                        awaiter = replyAwaiter;
                        replyAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse>);
                        state = -1;
                    } else {
                        // Cleared before the read, so that after a failed read the fields do not
                        // hold text from an earlier use.
                        replyCode = "";
                        replyMessage = "";
                        awaiter = owner.ReadResponseAsync().GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            state = 0;
                            replyAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    reply = awaiter.GetResult();
                    replyCode = reply.Code;
                    replyMessage = reply.Text;
                    // An empty reply code would throw an index error here rather than a
                    // SmtpException.
                    if (replyCode[0] != '2') {
                        // Filled the same way as CreateError in the batch machine, using
                        // owner.lastCommand as the command.
                        SmtpException error = new SmtpException(replyCode, replyMessage);
                        error.Conversation = owner.smtpConversation.ToString();
                        error.Server = owner.currentServer.Copy();
                        error.Command = owner.lastCommand;
                        throw error;
                    }
                } catch (System.Exception ex) {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }
            [System.Diagnostics.DebuggerHiddenAttribute]
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                builder.SetStateMachine(param0);
            }
        }
        /// <summary>
        /// Keeps the owner and the server settings together, so a cancellation-aware call can start
        /// the session with a token supplied later.
        /// </summary>
        private sealed class CancellableSendContext {
            public SmtpClientCore owner;
            public SmtpServer2 settings;
            public CancellableSendContext() {
            }
            public System.Threading.Tasks.Task RunWithCancellation(System.Threading.CancellationToken cancellationToken) {
                // The token is stored on the owner before the session begins, so it is in place
                // while OpenSessionAsync runs.
                owner.cancellationToken = cancellationToken;
                return owner.OpenSessionAsync(settings);
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct SendMailOperation : System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// Values 0–2 mean a log append is pending, 3 means the HTTP post is pending, and -2
            /// marks completion.
            /// </summary>
            public int state;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
            public SmtpClientCore owner;
            public SmtpServer2 settings;
            public byte[] messageBytes;
            public string serverUrl;
            public string soapRequest;
            public string logRequest;
            public byte[] bodyBytes;
            public string responseXml;
            public System.EventHandler<StatusEventArgs> statusHandler;
            public Windows.Data.Xml.Dom.XmlDocument xmlDocument;
            public Windows.Foundation.Collections.PropertySet xmlNamespaces;
            public Windows.Data.Xml.Dom.XmlElement xmlRoot;
            public Windows.Data.Xml.Dom.IXmlNode responseNode;
            public string responseCode;
            public string errorText;
            private System.Runtime.CompilerServices.TaskAwaiter voidAwaiter;
            private object savedValue;
            private System.Runtime.CompilerServices.TaskAwaiter<string> stringAwaiter;
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                try {
                    // Each stage below runs when resumeFrom is at most its own number. A fresh
                    // start (negative) therefore passes through every stage, and a resume at stage
                    // n skips the stages before it.
                    int resumeFrom = state;
                    System.Runtime.CompilerServices.TaskAwaiter awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                    if (resumeFrom < 0) {
                        // currentServer is set from a Copy of settings. Its Server value is the
                        // base of the request URL.
                        owner.currentServer = settings.Copy();
                        serverUrl = owner.currentServer.Server;
                        if (serverUrl.IndexOf("/") == -1) {
                            serverUrl += "/ews/exchange.asmx";
                        }
                        // Only the first four characters are compared, so both "http" and "https"
                        // addresses are kept as given; otherwise ConnectNormal picks http and any
                        // other connection mode picks https.
                        if (string.Compare(serverUrl, 0, "http", 0, "http".Length, System.StringComparison.OrdinalIgnoreCase) != 0) {
                            if (owner.currentServer.ConnectType == ConnectionMode.ConnectNormal) {
                                serverUrl = string.Concat("http://", serverUrl);
                            } else {
                                serverUrl = string.Concat("https://", serverUrl);
                            }
                        }
                        // The conversation log, last command and failed-recipient list are reset
                        // so errors from this send carry only this send's data.
                        owner.smtpConversation.Remove(0, owner.smtpConversation.Length);
                        owner.lastCommand = "";
                        owner.recipientsFailed.Clear();
                        owner.smtpConversation.Append("Resolving server ...\r\n");
                        owner.smtpConversation.Append(owner.currentServer.ToConversationString());
                        owner.smtpConversation.Append("\r\n");
                        // The whole conversation text, including the server description, is
                        // written to the log before the request is built.
                        awaiter = owner.AppendLogAsync(owner.smtpConversation.ToString()).GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            state = 0;
                            voidAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    } else if (resumeFrom == 0) {
                        awaiter = voidAwaiter;
                        voidAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        state = -1;
                    }
                    if (resumeFrom <= 0) {
                        awaiter.GetResult();
                        // The SOAP envelope is built by string concatenation with the soap and t
                        // prefixes declared on the envelope.
                        soapRequest = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n<soap:Body>\r\n";
                        // saveCopy selects SendAndSaveCopy with the sent-items folder; otherwise
                        // the request uses SendOnly with no folder.
                        if (owner.saveCopy) {
                            soapRequest += "<CreateItem MessageDisposition=\"SendAndSaveCopy\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n<SavedItemFolderId>\r\n<t:DistinguishedFolderId Id=\"sentitems\" />\r\n</SavedItemFolderId>\r\n";
                        } else {
                            soapRequest += "<CreateItem MessageDisposition=\"SendOnly\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n";
                        }
                        soapRequest += "<Items>\r\n<t:Message>\r\n<t:MimeContent CharacterSet=\"utf-8\" >\r\n";
                        // The raw message bytes go into MimeContent as Base64, so the MIME text
                        // needs no XML escaping.
                        soapRequest += System.Convert.ToBase64String(messageBytes);
                        soapRequest += "</t:MimeContent>\r\n</t:Message>\r\n</Items>\r\n</CreateItem>\r\n</soap:Body>\r\n</soap:Envelope>\r\n";
                        // logRequest is the copy for the log. It replaces the Base64 body with a
                        // line giving the message length in bytes, and it always shows the
                        // SendAndSaveCopy form whatever saveCopy is.
                        logRequest = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">\r\n<soap:Body>\r\n<CreateItem MessageDisposition=\"SendAndSaveCopy\" xmlns=\"http://schemas.microsoft.com/exchange/services/2006/messages\" >\r\n<SavedItemFolderId>\r\n<t:DistinguishedFolderId Id=\"sentitems\" />\r\n</SavedItemFolderId>\r\n<Items>\r\n<t:Message>\r\n";
                        logRequest = string.Concat(logRequest, string.Format("[data steam] {0}\r\n", new object[] { messageBytes.Length }));
                        logRequest += "</t:Message>\r\n</Items>\r\n</CreateItem>\r\n</soap:Body>\r\n</soap:Envelope>\r\n";
                        // The UTF-8 bytes of the full request, with the Base64 body, form the POST
                        // body.
                        bodyBytes = System.Text.Encoding.UTF8.GetBytes(soapRequest);
                        owner.smtpConversation.Append("Prepare PostData\r\n");
                        owner.smtpConversation.Append(logRequest);
                        // Only the header line is appended to the log here; logRequest follows as
                        // a separate append in the next stage.
                        awaiter = owner.AppendLogAsync("Prepare PostData\r\n").GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            state = 1;
                            voidAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    } else if (resumeFrom == 1) {
                        awaiter = voidAwaiter;
                        voidAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        state = -1;
                    }
                    if (resumeFrom <= 1) {
                        awaiter.GetResult();
                        awaiter = owner.AppendLogAsync(logRequest).GetAwaiter();
                        if (!awaiter.IsCompleted) {
                            state = 2;
                            voidAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    } else if (resumeFrom == 2) {
                        awaiter = voidAwaiter;
                        voidAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        state = -1;
                    }
                    System.Runtime.CompilerServices.TaskAwaiter<string> postAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                    if (resumeFrom <= 2) {
                        awaiter.GetResult();
                        // Posts the body to serverUrl with the server's user and password; the
                        // awaited string is the response XML.
                        postAwaiter = owner.SendDataAsync(serverUrl, owner.currentServer.User, owner.currentServer.Password, bodyBytes).GetAwaiter();
                        if (!postAwaiter.IsCompleted) {
                            state = 3;
                            stringAwaiter = postAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref postAwaiter, ref this);
                            return;
                        }
                    } else {
                        postAwaiter = stringAwaiter;
                        stringAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                        state = -1;
                    }
                    responseXml = postAwaiter.GetResult();
                    // Raises the "Disconnecting ..." status after the post completes and before
                    // the response is parsed.
                    statusHandler = System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<System.EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref owner.disconnectingTokens).InvocationList;
                    if (statusHandler != null) {
                        StatusEventArgs args = new StatusEventArgs();
                        args.Status = "Disconnecting ...";
                        statusHandler.Invoke(owner, args);
                    }
                    xmlDocument = new Windows.Data.Xml.Dom.XmlDocument();
                    // A response that is not well-formed XML makes LoadXml throw, which faults the
                    // task.
                    xmlDocument.LoadXml(responseXml);
                    // Binds the s, m and t prefixes used in the XPath expressions below to their
                    // namespaces.
                    xmlNamespaces = new Windows.Foundation.Collections.PropertySet();
                    ((System.Collections.Generic.IDictionary<string, object>)xmlNamespaces).Add("s", "http://schemas.xmlsoap.org/soap/envelope/");
                    ((System.Collections.Generic.IDictionary<string, object>)xmlNamespaces).Add("t", "http://schemas.microsoft.com/exchange/services/2006/types");
                    ((System.Collections.Generic.IDictionary<string, object>)xmlNamespaces).Add("m", "http://schemas.microsoft.com/exchange/services/2006/messages");
                    xmlRoot = xmlDocument.DocumentElement;
                    responseNode = xmlRoot.SelectSingleNodeNS("s:Body/m:CreateItemResponse/m:ResponseMessages/m:CreateItemResponseMessage/m:ResponseCode", xmlNamespaces);
                    // With no ResponseCode element in the response, the send counts as successful.
                    responseCode = "NoError";
                    if (responseNode != null) {
                        responseCode = responseNode.InnerText.Trim("\r\n \t".ToCharArray());
                    }
                    // Compares only the first 7 characters, ignoring case. Any other code throws
                    // with the MessageText element's text, or "Server Error" when that element is
                    // absent.
                    if (string.Compare(responseCode, 0, "NoError", 0, "NoError".Length, System.StringComparison.OrdinalIgnoreCase) != 0) {
                        responseNode = xmlRoot.SelectSingleNodeNS("s:Body/m:CreateItemResponse/m:ResponseMessages/m:CreateItemResponseMessage/m:MessageText", xmlNamespaces);
                        errorText = "Server Error";
                        if (responseNode != null) {
                            errorText = responseNode.InnerText;
                        }
                        throw new SmtpException(responseCode, errorText);
                    }
                } catch (System.Exception ex) {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }
            [System.Diagnostics.DebuggerHiddenAttribute]
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                builder.SetStateMachine(param0);
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct AuthenticateStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// Values 0 and 1 mean the EHLO or HELO send is pending, 2 the reply read, 3 the
            /// sign-in, and -2 completion.
            /// </summary>
            public int state;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;
            public SmtpClientCore owner;
            public SmtpServer2 settings;
            /// <summary>
            /// Passed through unchanged to SignInAsync.
            /// </summary>
            public bool authEnabled;
            public string replyCode;
            public string replyText;
            public SmtpClientCore.SmtpResponse reply;
            /// <summary>
            /// The upper-cased greeting reply. It is used for every capability test and is the
            /// machine's result.
            /// </summary>
            public string upperReplyText;
            private System.Runtime.CompilerServices.TaskAwaiter voidAwaiter;
            private object savedValue;
            private System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse> replyAwaiter;
            private System.Runtime.CompilerServices.TaskAwaiter<string> stringAwaiter;
            void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext() {
                string result;
                try {
                    int resumeFrom = state;
                    System.Runtime.CompilerServices.TaskAwaiter awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                    if (resumeFrom < 0) {
                        // Cleared first, so the flag is false if the greeting exchange fails
                        // before the capabilities are read.
                        owner.isPipeliningSupported = false;
                        string greeting;
                        int greetingState;
                        // EHLO is sent when settings ask for it, when both user and password are
                        // non-empty, or when delivery notification is requested; otherwise HELO is
                        // sent.
                        if (settings.EHLO || (settings.User.Length > 0 && settings.Password.Length > 0) || settings.DeliveryNotification != DsnNotifyOptions.None) {
                            greeting = string.Format("EHLO {0}\r\n", new object[] { settings.HeloDomain });
                            greetingState = 0;
                        } else {
                            greeting = string.Format("HELO {0}\r\n", new object[] { settings.HeloDomain });
                            greetingState = 1;
                        }
                        // SendTextAsync returns a Windows Runtime async operation; the extension
                        // GetAwaiter adapts it for awaiting.
                        awaiter = System.WindowsRuntimeSystemExtensions.GetAwaiter(owner.SendTextAsync(greeting));
                        if (!awaiter.IsCompleted) {
                            state = greetingState;
                            voidAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    } else if (resumeFrom <= 1) {
                        awaiter = voidAwaiter;
                        voidAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                        state = -1;
                    }
                    System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse> responseAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse>);
                    if (resumeFrom <= 1) {
                        awaiter.GetResult();
                        replyCode = "";
                        replyText = "";
                        responseAwaiter = owner.ReadResponseAsync().GetAwaiter();
                        if (!responseAwaiter.IsCompleted) {
                            state = 2;
                            replyAwaiter = responseAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
                            return;
                        }
                    } else if (resumeFrom == 2) {
                        responseAwaiter = replyAwaiter;
                        replyAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<SmtpClientCore.SmtpResponse>);
                        state = -1;
                    }
                    System.Runtime.CompilerServices.TaskAwaiter<string> authAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                    if (resumeFrom <= 2) {
                        reply = responseAwaiter.GetResult();
                        replyCode = reply.Code;
                        replyText = reply.Text;
                        // A greeting reply whose code does not start with '2' fails before any
                        // capability is recorded.
                        if (replyCode[0] != '2') {
                            throw new SmtpException(replyCode, replyText) { Conversation = owner.smtpConversation.ToString(), Server = owner.currentServer.Copy(), Command = owner.lastCommand };
                        }
                        // Capabilities are found by substring search on the upper-cased text, e.g.
                        // "250-PIPELINING" sets the pipelining flag.
                        upperReplyText = replyText.ToUpper();
                        if (upperReplyText.IndexOf("STARTTLS") != -1) {
                            owner.isStartTlsSupported = true;
                        } else {
                            owner.isStartTlsSupported = false;
                        }
                        if (upperReplyText.IndexOf("PIPELINING") != -1) {
                            owner.isPipeliningSupported = true;
                        } else {
                            owner.isPipeliningSupported = false;
                        }
                        // DSN counts as supported only where "DSN" is followed directly by CR LF
                        // in the reply text.
                        if (upperReplyText.IndexOf("DSN\r\n") != -1) {
                            owner.isDsnSupported = true;
                        } else {
                            owner.isDsnSupported = false;
                            // Without DSN support, a requested delivery notification fails with
                            // code 500 unless IgnoreDeliveryNotificationError is set.
                            if (settings.DeliveryNotification != DsnNotifyOptions.None && !settings.IgnoreDeliveryNotificationError) {
                                throw new SmtpException("500", "No supported DSN marshal found - Server does not support DeliveryNotification!") { Conversation = owner.smtpConversation.ToString(), Server = owner.currentServer.Copy(), Command = owner.lastCommand };
                            }
                        }
                        // SignInAsync receives the settings, the flag and the upper-cased
                        // capabilities. Its string result is awaited but not used.
                        authAwaiter = owner.SignInAsync(settings, authEnabled, upperReplyText).GetAwaiter();
                        if (!authAwaiter.IsCompleted) {
                            state = 3;
                            stringAwaiter = authAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref authAwaiter, ref this);
                            return;
                        }
                    } else {
                        authAwaiter = stringAwaiter;
                        stringAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                        state = -1;
                    }
                    authAwaiter.GetResult();
                    // The machine returns the upper-cased greeting reply, not the sign-in result.
                    result = upperReplyText;
                } catch (System.Exception ex) {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult(result);
            }
            [System.Diagnostics.DebuggerHiddenAttribute]
            void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine param0) {
                builder.SetStateMachine(param0);
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private partial struct AuthenticateStateMachine2 : System.Runtime.CompilerServices.IAsyncStateMachine {
            /// <summary>
            /// Has the same state, builder, client, settings and flag fields as
            /// AuthenticateStateMachine, plus fields for the greeting, capabilities, an index, an
            /// AuthMethod and credentials.
            /// </summary>
            public int State;
            public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> Builder;
            public SmtpClientCore Client;
            public SmtpServer2 Settings;
            public bool AuthEnabled;
            public string Greeting;
            public string Capabilities;
            public int AuthIndex;
            public AuthMethod AuthType;
            public string UserName;
            public string Password;
            /// <summary>
            /// Holds a StatusEventArgs handler list, the event type the send operation uses for its
            /// status messages.
            /// </summary>
            public System.EventHandler<StatusEventArgs> Handlers;
            private System.Runtime.CompilerServices.TaskAwaiter Awaiter;
            private object savedValue;
        }
    }
}
