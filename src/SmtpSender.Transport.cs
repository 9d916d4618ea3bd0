/*
 * Implements connecting to an SMTP server, reading a server reply and writing message data for
 * SmtpSender, as structs implementing IAsyncStateMachine that a method builder drives through
 * MoveNext. Each machine keeps State at -1 while running, at a non-negative number while suspended
 * at that await, and at -2 once the task has a result or an exception. ConnectAndGreet resets the
 * owner's conversation buffer, logs each step, opens a StreamSocket with a timeout and raises the
 * connected event. ReadResponse accumulates reads until a line yields a reply code, and
 * SendDataChunks writes data in bounded chunks while raising progress events. TokenSendClosure
 * stores a cancellation token on the owner, and ConnectAndGreet then reads it to choose its
 * cancellation source.
 */
#pragma warning disable 1591
#pragma warning disable 1634, 1691

namespace CalsaFen {    
    internal sealed partial class SmtpSender : global::CalsaFen.ISmtpClientClass
    {
        private partial struct ConnectAndGreet : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// Each "if (resumeState == -1 || resumeState == N)" block runs either on a fresh pass
            /// or when resuming at await N. Every resume branch resets resumeState to -1, so after
            /// one block resumes, all later blocks run as a fresh pass. Any exception that escapes
            /// the body faults the returned task through the outer catch.
            /// </summary>
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                // The state is copied into a local because the resume branches overwrite
                // this.State before the code that follows reads resumeState.
                int resumeState = this.State;
                try
                {
                    global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
                    if (resumeState == -1 || resumeState == 0)
                    {
                        if (resumeState == -1)
                        {
                            // A fresh pass first closes any earlier connection and clears the
                            // conversation, last command and failed recipients, so nothing from a
                            // previous session leaks into this one.
                            this.Client.Close();
                            this.Client.smtpConversation.Remove(0, this.Client.smtpConversation.Length);
                            this.Client.lastCommand = "";
                            this.Client.recipientsFailed.Clear();
                            this.Client.smtpConversation.Append(ResourceStrings.LookupString("", 59793));
                            this.Client.smtpConversation.Append(this.Client.currentSmtpServer.ToConversationString());
                            this.Client.smtpConversation.Append(ResourceStrings.LookupString("", 61504));
                            // The whole header just built is logged as one entry once the server's
                            // conversation string has been appended between the two resource
                            // strings.
                            awaiter = this.Client.AppendLogAsync(this.Client.smtpConversation.ToString()).GetAwaiter();
                            // When the log write has not finished, the awaiter is saved and the
                            // struct is registered as its continuation, and MoveNext returns. The
                            // builder calls MoveNext again with State 0, which takes the else
                            // branch below.
                            if (!awaiter.IsCompleted)
                            {
                                this.State = 0;
                                this.ConnectAwaiter = awaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            // On resume the saved awaiter is taken back and its field is cleared
                            // so the struct no longer holds the finished task.
                            awaiter = this.ConnectAwaiter;
                            this.ConnectAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                            this.State = -1;
                            resumeState = -1;
                        }
                        // GetResult rethrows any failure of the log write, which ends the whole
                        // connect through the outer catch.
                        awaiter.GetResult();
                    }

                    if (resumeState == -1 || resumeState == 1)
                    {
                        try
                        {
                            if (resumeState == -1)
                            {
                                // The greeting is built with string.Format and no arguments. It is
                                // kept in a field because its log write may suspend before the
                                // method continues.
                                this.Greeting = (string.Format(ResourceStrings.LookupString("", 60273)));
                                this.Client.smtpConversation.Append(this.Greeting);
                                awaiter = this.Client.AppendLogAsync(this.Greeting).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    this.State = 1;
                                    this.ConnectAwaiter = awaiter;
                                    this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = this.ConnectAwaiter;
                                this.ConnectAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                this.State = -1;
                                resumeState = -1;
                            }
                            awaiter.GetResult();
                            // A new socket is created only after the greeting is logged. It
                            // replaces whatever socket the owner held, which Close released on the
                            // fresh pass.
                            this.Client.socket = new global::Windows.Networking.Sockets.StreamSocket();
                        }
                        catch (System.Exception ex)
                        {
                            // Failures while logging the greeting or creating the socket are
                            // recorded in the conversation with the exception message and then
                            // rethrown, so the task still faults.
                            string message = (string.Format(ResourceStrings.LookupString("", 60920), ex.Message));
                            this.Client.smtpConversation.Append(message);
                            
                            throw ex;
                        }
                        
                        // This source carries only the connection timeout. Its timer is not
                        // started until just before the host name is built, so the time spent on
                        // the log writes before it does not count.
                        this.ConnectCancellation = new global::System.Threading.CancellationTokenSource();
                    }

                    try
                    {
                        if (resumeState == -1 || resumeState == 2)
                        {
                            if (resumeState == -1)
                            {
                                // The same resource string is looked up twice, once for the
                                // conversation buffer and once for the log, so both hold the same
                                // text.
                                this.Client.smtpConversation.Append((ResourceStrings.LookupString("", 59538)));
                                awaiter = this.Client.AppendLogAsync((ResourceStrings.LookupString("", 59538))).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    this.State = 2;
                                    this.ConnectAwaiter = awaiter;
                                    this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = this.ConnectAwaiter;
                                this.ConnectAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                this.State = -1;
                                resumeState = -1;
                            }
                            awaiter.GetResult();
                        }

                        if (resumeState == -1 || resumeState == 3)
                        {
                            if (resumeState == -1)
                            {
                                // The connect command text is built from the host and port so that
                                // the log shows which endpoint is being tried before the attempt
                                // starts.
                                this.ConnectCommand = (string.Format(ResourceStrings.LookupString("", 59337), this.Host, this.Port));
                                this.Client.smtpConversation.Append(this.ConnectCommand);
                                awaiter = this.Client.AppendLogAsync(this.ConnectCommand).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    this.State = 3;
                                    this.ConnectAwaiter = awaiter;
                                    this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = this.ConnectAwaiter;
                                this.ConnectAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                this.State = -1;
                                resumeState = -1;
                            }
                            awaiter.GetResult();
                            // The timeout is converted from seconds to milliseconds, so 30 gives
                            // CancelAfter(30000). A value of 0 cancels at once, so the connect
                            // below would fail with the timeout message.
                            this.ConnectCancellation.CancelAfter(this.Client.timeoutSeconds * 1000);
                            this.HostName = new global::Windows.Networking.HostName(this.Host);
                        }

                        if (resumeState == -1 || resumeState == 4 || resumeState == 5)
                        {
                            if (resumeState == -1)
                            {
                                // With no caller token, only the timeout token guards
                                // ConnectAsync, and the suspension uses state 4. Otherwise a
                                // linked source is created so that either the caller's token or
                                // the timeout cancels the connect, and the suspension uses state
                                // 5.
                                if (this.Client.cancellationToken == global::System.Threading.CancellationToken.None)
                                {
                                    // AsTask turns the WinRT connect operation into a Task that
                                    // observes the token, so a cancellation ends the await with
                                    // TaskCanceledException.
                                    awaiter = global::System.WindowsRuntimeSystemExtensions.AsTask(this.Client.socket.ConnectAsync(this.HostName, string.Format(ResourceStrings.LookupString("", 60075), this.Port)), this.ConnectCancellation.Token).GetAwaiter();
                                    if (!awaiter.IsCompleted)
                                    {
                                        this.State = 4;
                                        this.ConnectAwaiter = awaiter;
                                        this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                        return;
                                    }
                                }
                                else
                                {
                                    this.LinkedCancellation = global::System.Threading.CancellationTokenSource.CreateLinkedTokenSource(this.Client.cancellationToken, this.ConnectCancellation.Token);
                                    awaiter = global::System.WindowsRuntimeSystemExtensions.AsTask(this.Client.socket.ConnectAsync(this.HostName, string.Format(ResourceStrings.LookupString("", 60075), this.Port)), this.LinkedCancellation.Token).GetAwaiter();
                                    if (!awaiter.IsCompleted)
                                    {
                                        this.State = 5;
                                        this.ConnectAwaiter = awaiter;
                                        this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // States 4 and 5 share one resume path, because both saved the
                                // same kind of awaiter in the same field.
                                awaiter = this.ConnectAwaiter;
                                this.ConnectAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                this.State = -1;
                                resumeState = -1;
                            }
                            awaiter.GetResult();
                        }

                        // By this point resumeState is either -1 for a fresh pass or 6 when
                        // resuming after the final log write. Every other state was reset to -1 in
                        // the blocks above.
                        if (resumeState == -1)
                        {
                            this.Client.smtpConversation.Append((ResourceStrings.LookupString("", 60981)));
                            awaiter = this.Client.AppendLogAsync(ResourceStrings.LookupString("", 60981)).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                this.State = 6;
                                this.ConnectAwaiter = awaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = this.ConnectAwaiter;
                            this.ConnectAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                            this.State = -1;
                            resumeState = -1;
                        }
                        awaiter.GetResult();
                    }

                    catch (global::System.Threading.Tasks.TaskCanceledException)
                    {
                        // Checking the timeout source tells a timeout apart from cancellation by
                        // the caller's token, and each case gets its own resource message. An
                        // exception thrown inside this catch is not handled by the sibling catch
                        // below, so these messages are not added to the conversation.
                        if (this.ConnectCancellation.IsCancellationRequested)
                        {
                            throw new System.Exception(ResourceStrings.LookupString("", 58441));
                        }

                        throw new System.Exception(ResourceStrings.LookupString("", 63099));
                    }

                    catch (System.Exception ex)
                    {
                        // Other failures during logging or connecting are recorded in the
                        // conversation and rethrown unchanged, so the caller sees the original
                        // exception message.
                        string message = (string.Format(ResourceStrings.LookupString("", 60920), ex.Message));

                        this.Client.smtpConversation.Append(message);

                        throw ex;
                    }
                    
                    // InvocationList yields the combined delegate of all handlers registered in
                    // the owner's token table, or null when none are registered.
                    this.StatusHandler = global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.Client.connectedHandlers).InvocationList;
                    if (this.StatusHandler != null)
                    {
                        SmtpStatusEventArgs args = new SmtpStatusEventArgs();
                        args.Status = ResourceStrings.LookupString("", 59670);
                        // Handlers run synchronously before the task completes. An exception from
                        // a handler is caught by the outer catch and faults the connect.
                        this.StatusHandler(this.Client, args);
                    }
                }
                catch(global::System.Exception capturedException)
                {
                    // Setting -2 before SetException marks the machine finished, so no later
                    // MoveNext resumes it.
                    this.State = -2;
                    this.Builder.SetException(capturedException);
                    return;
                }
                this.State = -2;
                this.Builder.SetResult();
            }

            [global::System.Diagnostics.DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0)
            {
                // Forwards the boxed copy of the struct to the builder so that later continuations
                // resume that copy and not a stale one.
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields. That is harmless here because the struct
        /// is never marshalled.
        /// </summary>
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct ReadResponse : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            /// <summary>
            /// -1 means running or fresh, 0 means suspended on the read and -2 means completed.
            /// </summary>
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<SmtpResponse> Builder;
            public SmtpSender Owner;
            /// <summary>
            /// The reply being built. Code and Text are set only when a qualifying line is found.
            /// </summary>
            public SmtpResponse Response;
            /// <summary>
            /// Holds every chunk read so far, concatenated, so a reply that arrives over several
            /// reads is parsed as a whole.
            /// </summary>
            public string ResponseText;
            public string[] ResponseLines;
            private global::System.Runtime.CompilerServices.TaskAwaiter<string> pendingAwaiter;
            /// <summary>
            /// Carries previousText across a suspension, because locals do not survive a return
            /// from MoveNext.
            /// </summary>
            private object pendingValue;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int resumeState = this.State;
                SmtpResponse result = default(SmtpResponse);
                try
                {
                    // Only a fresh start creates the reply and empties the text. A resume keeps
                    // what earlier reads accumulated.
                    if (resumeState != 0)
                    {
                        this.Response = new SmtpResponse();
                        this.ResponseText = "";
                    }

                    // Each pass reads once more and reparses the whole accumulated text, and the
                    // loop exits only when some line yields a code.
                    while (true)
                    {
                        string previousText;
                        global::System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;
                        if (resumeState != 0)
                        {
                            previousText = this.ResponseText;
                            // The read ends at the resource delimiter string, and the same string
                            // is used below to split the text into lines.
                            awaiter = this.Owner.ReadUntilAsync(ResourceStrings.LookupString("", 60723)).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                this.pendingValue = previousText;
                                this.State = 0;
                                this.pendingAwaiter = awaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            previousText = (string)this.pendingValue;
                            this.pendingValue = null;
                            awaiter = this.pendingAwaiter;
                            this.pendingAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<string>);
                            this.State = -1;
                            resumeState = -1;
                        }

                        // The new chunk is appended to the text captured before the await, so
                        // earlier partial lines are joined with their continuation.
                        this.ResponseText = previousText + awaiter.GetResult();
                        // Split treats each character of the delimiter as a separator, so adjacent
                        // delimiter characters produce empty entries. Those entries are skipped
                        // after trimming.
                        this.ResponseLines = this.ResponseText.Split((ResourceStrings.LookupString("", 60723).ToCharArray()));

                        int index;
                        // Lines are scanned from the first on every pass, so the first qualifying
                        // line in the whole text wins, even if it arrived in an earlier read.
                        for (index = 0; index < this.ResponseLines.Length; index++)
                        {
                            string line = this.ResponseLines[index].Trim((ResourceStrings.LookupString("", 61504)).ToCharArray());
                            if (line.Length == 0)
                            {
                                continue;
                            }

                            // The position of the first character from the separator set decides
                            // how the line is treated.
                            int separator = line.IndexOfAny((ResourceStrings.LookupString("", 57529)).ToCharArray());
                            // A line with no separator character at all still ends the search. It
                            // gets the default code from resources and the full accumulated text.
                            if (separator == -1)
                            {
                                this.Response.Code = ResourceStrings.LookupString("", 57851);
                                this.Response.Text = this.ResponseText;
                                break;
                            }

                            // When the first separator found is anything but a space, the line is
                            // passed over and the next line is tried.
                            if (line[separator] != ' ')
                            {
                                continue;
                            }

                            // The code is everything before the space. For example, a line whose
                            // first space is at index 3 yields its first three characters as the
                            // code.
                            this.Response.Code = line.Substring(0, separator);
                            // A line that starts with a space would give an empty code, so the
                            // resource default is used in its place.
                            if (this.Response.Code.Length == 0)
                            {
                                this.Response.Code = ResourceStrings.LookupString("", 57851);
                            }

                            // Text is always the whole accumulated reply, including any lines
                            // passed over, and not just the qualifying line.
                            this.Response.Text = this.ResponseText;
                            break;
                        }

                        // The index is below the length only when a break happened. When the for
                        // loop ran to the end, no line qualified and another read is made.
                        if (index < this.ResponseLines.Length)
                        {
                            result = this.Response;
                            break;
                        }
                    }
                }
                catch(global::System.Exception capturedException)
                {
                    this.State = -2;
                    this.Builder.SetException(capturedException);
                    return;
                }

                this.State = -2;
                this.Builder.SetResult(result);
            }

            [global::System.Diagnostics.DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0)
            {
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Sends a byte array in chunks of at most SO_MAX_MSG_SIZE. While the owner is sending
        /// message data it appends a terminator to the final chunk and reports progress after each
        /// chunk.
        /// </summary>
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct SendDataChunks : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SmtpSender Owner;
            public byte[] Data;
            public int Offset;
            /// <summary>
            /// Bytes of Data not yet written. The loop continues while this stays positive, so an
            /// empty array sends nothing and gets no terminator.
            /// </summary>
            public int Remaining;
            public int MaxChunk;
            /// <summary>
            /// The size of the chunk being sent. It is kept in a field because the progress update
            /// after the awaits adds it to bytesSent.
            /// </summary>
            public int ChunkSize;
            public byte[] TerminatorBytes;
            public byte[] ChunkWithTerminator;
            public byte[] ChunkBytes;
            private global::System.Runtime.CompilerServices.TaskAwaiter pendingAwaiter;
            private object pendingValue;

            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int resumeState = this.State;
                try
                {
                    // States 0 and 1 are the two awaits of the final-chunk path and state 2 is the
                    // await of an ordinary chunk. Anything else is a fresh start, which
                    // initializes the counters.
                    if (resumeState != 0 && resumeState != 1 && resumeState != 2)
                    {
                        resumeState = -1;
                        this.Offset = 0;
                        this.Remaining = this.Data.Length;
                        this.MaxChunk = SO_MAX_MSG_SIZE;
                        this.ChunkSize = 0;
                    }

                    // A resumed call must enter the body to finish the suspended chunk, so the
                    // Remaining check applies only to fresh passes.
                    while (resumeState != -1 || this.Remaining > 0)
                    {
                        bool lastChunk;
                        if (resumeState == -1)
                        {
                            // The chunk is capped at MaxChunk. For example, 100 bytes with a cap
                            // of 40 go out as 40, 40 and then 20.
                            if (this.Remaining > this.MaxChunk)
                            {
                                this.ChunkSize = this.MaxChunk;
                            }
                            else
                            {
                                this.ChunkSize = this.Remaining;
                            }

                            // A chunk is final only in data mode and only when it holds everything
                            // left. In the example above, the 20-byte chunk qualifies because 20
                            // is at most 20.
                            lastChunk = this.Owner.isSendingData && this.Remaining <= this.ChunkSize;
                        }
                        else
                        {
                            // On resume the path is recovered from the state, because lastChunk
                            // was a local: 0 and 1 belong to the final chunk and 2 to an ordinary
                            // one.
                            lastChunk = resumeState != 2;
                        }

                        global::System.Runtime.CompilerServices.TaskAwaiter awaiter;
                        if (lastChunk)
                        {
                            if (resumeState != 1)
                            {
                                if (resumeState == -1)
                                {
                                    // The final chunk is copied into a buffer five bytes longer,
                                    // with this terminator sequence placed right after the data
                                    // bytes.
                                    this.TerminatorBytes = new byte[]{13, 10, 46, 13, 10};
                                    this.ChunkWithTerminator = new byte[this.ChunkSize + 5];
                                    global::System.Buffer.BlockCopy(this.Data, this.Offset, this.ChunkWithTerminator, 0, this.ChunkSize);
                                    global::System.Buffer.BlockCopy(this.TerminatorBytes, 0, this.ChunkWithTerminator, this.ChunkSize, this.TerminatorBytes.Length);

                                    // The chunk and its terminator go out in a single write, so
                                    // the terminator is never sent apart from the last data bytes.
                                    awaiter = this.Owner.WriteBytesAsync(this.ChunkWithTerminator).GetAwaiter();
                                    if (!awaiter.IsCompleted)
                                    {
                                        this.State = 0;
                                        this.pendingAwaiter = awaiter;
                                        this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                        return;
                                    }
                                }
                                else
                                {
                                    awaiter = this.pendingAwaiter;
                                    this.pendingAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                    this.State = -1;
                                    resumeState = -1;
                                }

                                awaiter.GetResult();
                                // The counters move by the terminator length as well as the data,
                                // so after the final chunk Remaining is no longer positive and the
                                // loop ends.
                                this.Offset += this.ChunkWithTerminator.Length;
                                this.Remaining -= this.ChunkWithTerminator.Length;
                                // A resource note is recorded in the conversation and in the log
                                // only after the final chunk has been written.
                                this.Owner.smtpConversation.Append((ResourceStrings.LookupString("", 58386)));

                                awaiter = this.Owner.AppendLogAsync((ResourceStrings.LookupString("", 58386))).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    this.State = 1;
                                    this.pendingAwaiter = awaiter;
                                    this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = this.pendingAwaiter;
                                this.pendingAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                this.State = -1;
                                resumeState = -1;
                            }

                            awaiter.GetResult();
                        }
                        else
                        {
                            if (resumeState == -1)
                            {
                                // An ordinary chunk is copied into its own array because
                                // WriteBytesAsync takes a whole array and no offset or count.
                                this.ChunkBytes = new byte[this.ChunkSize];
                                global::System.Buffer.BlockCopy(this.Data, this.Offset, this.ChunkBytes, 0, this.ChunkSize);
                                awaiter = this.Owner.WriteBytesAsync(this.ChunkBytes).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    this.State = 2;
                                    this.pendingAwaiter = awaiter;
                                    this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = this.pendingAwaiter;
                                this.pendingAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter);
                                this.State = -1;
                                resumeState = -1;
                            }

                            awaiter.GetResult();
                            this.Offset += this.ChunkBytes.Length;
                            this.Remaining -= this.ChunkBytes.Length;
                        }

                        // Outside data mode, no progress is tracked and no progress event is
                        // raised.
                        if (!this.Owner.isSendingData)
                        {
                            continue;
                        }

                        // Only the data bytes of the chunk count, and the total is capped at
                        // totalBytes. For example, 95 sent plus a 20-byte chunk against a total of
                        // 100 reports 100 and not 115.
                        this.Owner.bytesSent += this.ChunkSize;
                        if (this.Owner.bytesSent >= this.Owner.totalBytes)
                        {
                            this.Owner.bytesSent = this.Owner.totalBytes;
                        }

                        // The progress handlers are fetched for each chunk, so handlers added
                        // during the send receive later updates.
                        global::System.EventHandler<SmtpDataStreamProgressArgs> handler = global::System.Runtime.InteropServices.WindowsRuntime.EventRegistrationTokenTable<global::System.EventHandler<SmtpDataStreamProgressArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.Owner.sendingDataStreamHandlers).InvocationList;
                        if (handler != null)
                        {
                            SmtpDataStreamProgressArgs args = new SmtpDataStreamProgressArgs();
                            args.Sent = this.Owner.bytesSent;
                            args.Total = this.Owner.totalBytes;
                            // Handlers run synchronously between chunk writes. An exception from a
                            // handler stops the send and faults the task.
                            handler(this.Owner, args);
                        }
                    }
                }
                catch(global::System.Exception capturedException)
                {
                    this.State = -2;
                    this.Builder.SetException(capturedException);
                    return;
                }

                this.State = -2;
                this.Builder.SetResult();
            }

            [global::System.Diagnostics.DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine param0)
            {
                this.Builder.SetStateMachine(param0);
            }
        }

        /// <summary>
        /// Carries the owner and server into a delegate that takes a cancellation token.
        /// </summary>
        private sealed class TokenSendClosure
        {
            public SmtpSender Owner;
            public SmtpServerConfig Server;
            public TokenSendClosure() { }
            public global::System.Threading.Tasks.Task ConnectWithToken(global::System.Threading.CancellationToken token)
            {
                // The token is stored on the owner before the inner connect starts, because
                // ConnectAndGreet reads the owner's cancellationToken to decide whether to link it
                // with its timeout.
                this.Owner.cancellationToken = token;
                return this.Owner.ConnectAsyncInner(this.Server);
            }
        }

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        private partial struct SendMessageStateMachine
        {
            public int State;
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
            public SmtpSender Owner;
            public SmtpServerConfig Message;
            public ServerProtocol Options;
            public ConnectionType Context;
            public global::System.EventHandler<SmtpStatusEventArgs> StatusHandlers;
            /// <summary>
            /// This pair of sources mirrors the timeout source and linked source used by
            /// ConnectAndGreet.
            /// </summary>
            public global::System.Threading.CancellationTokenSource ConnectCancellation;
            public global::System.Threading.CancellationTokenSource LinkedCancellation;
            public string Host;
            public string Domain;
            public SmtpResponse LastResponse;
            public System.EventHandler<SmtpStatusEventArgs> ProgressHandlers;
            public System.Threading.CancellationTokenSource CancelSource;
            public System.Threading.CancellationTokenSource LinkedSource;
            /// <summary>
            /// Two awaiter fields are needed because this machine suspends both on plain tasks and
            /// on tasks that return an SmtpResponse.
            /// </summary>
            private global::System.Runtime.CompilerServices.TaskAwaiter pendingAwaiter;
            private object pendingValue;
            private global::System.Runtime.CompilerServices.TaskAwaiter<SmtpResponse> pendingResponseAwaiter;
        }
    }
}

#pragma warning restore 1634, 1691
#pragma warning restore 1591
