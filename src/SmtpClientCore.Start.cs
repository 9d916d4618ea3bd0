/*
 * Creates and starts the async state machines that SmtpClientCore's reset, quit, raw send,
 * greeting, sign-in, pipelined-reply and web-service steps await. Each start method copies its
 * arguments into the machine's fields, gives it a fresh builder and State -1, then calls Start.
 * Start runs MoveNext at once on the calling thread, up to the first await that does not finish,
 * so every field the machine reads has to be set before that call. The Task handed back is the
 * builder's, which ends when the machine sets its result or exception. SendTextAsync alone returns
 * a Windows Runtime IAsyncAction instead of a Task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace CalsaFen
{
    /// <summary>
    /// The start and forwarding methods that folder 005's SmtpClientCore calls and no file holds:
    /// each state machine struct there is created and started here with its builder, and the
    /// three names the callers still use for a body written under another name forward to it.
    /// </summary>
    internal sealed partial class SmtpClientCore
    {
        private Task ResetInternalAsync()
        {
            // Every start method keeps the same order: owner and arguments, then builder, then
            // State, then Start; moving an assignment below Start would leave it unseen by the
            // part of MoveNext that already ran.
            ResetSession stateMachine = new ResetSession();
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            // The Task is read after Start, so if the machine finished without awaiting, the
            // caller gets an already completed Task.
            return stateMachine.Builder.Task;
        }

        private Task QuitInternalAsync()
        {
            DisconnectSession stateMachine = new DisconnectSession();
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// The four arguments are stored unchanged, nulls included, so whatever SmtpClient passed
        /// for a missing sender or recipient list reaches the machine as null.
        /// </summary>
        private Task SendRawMailInternalAsync(SmtpServer2 server, byte[] mail, MailAddress2 from, AddressCollection2 recipients)
        {
            SendMailStateMachine2 stateMachine = new SendMailStateMachine2();
            stateMachine.Client = this;
            stateMachine.Settings = server;
            stateMachine.MessageBytes = mail;
            stateMachine.Sender = from;
            stateMachine.Recipients = recipients;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>Reads the greeting (or any reply) and requires 2xx.</summary>
        private Task ReadGreetingAsync()
        {
            // This machine's fields are lower-case (owner, builder, state), unlike ResetSession's,
            // so each start method must use the field names of its own machine type.
            CloseStateMachine stateMachine = new CloseStateMachine();
            stateMachine.owner = this;
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>EHLO/HELO, the capabilities, then the sign-in when authEnabled.</summary>
        private Task<string> AuthenticateAsync(SmtpServer2 server, bool authEnabled)
        {
            // AuthenticateAsync and SignInAsync give back a string, so their machines use the
            // generic AsyncTaskMethodBuilder<string> and the awaited value is whatever string the
            // machine sets as its result.
            AuthenticateStateMachine stateMachine = new AuthenticateStateMachine();
            stateMachine.owner = this;
            stateMachine.settings = server;
            stateMachine.authEnabled = authEnabled;
            stateMachine.builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>Picks the AUTH mechanism from the EHLO reply and signs in.</summary>
        private Task<string> SignInAsync(SmtpServer2 server, bool authEnabled, string greeting)
        {
            // The greeting string is passed in whole, and the mechanism choice is made from it
            // inside the machine, not here.
            AuthenticateStateMachine2 stateMachine = new AuthenticateStateMachine2();
            stateMachine.Client = this;
            stateMachine.Settings = server;
            stateMachine.AuthEnabled = authEnabled;
            stateMachine.Greeting = greeting;
            stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH LOGIN.</summary>
        private Task AuthLoginAsync(string user, string password)
        {
            LoginStateMachine stateMachine = new LoginStateMachine();
            stateMachine.Client = this;
            stateMachine.UserName = user;
            stateMachine.Password = password;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH PLAIN.</summary>
        private Task AuthPlainAsync(string user, string password, object unused1, object unused2)
        {
            // The two object arguments are not copied into the machine, so any value passed for
            // them has no effect on the AUTH PLAIN exchange.
            AuthenticateState stateMachine = new AuthenticateState();
            stateMachine.Owner = this;
            stateMachine.UserName = user;
            stateMachine.Password = password;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH CRAM-MD5; the password is the HMAC key.</summary>
        private Task AuthCramMd5Async(string user, string password, object unused)
        {
            CramMd5Auth stateMachine = new CramMd5Auth();
            stateMachine.Client = this;
            // The user name goes into the field named UserAddress; the third argument is not
            // stored.
            stateMachine.UserAddress = user;
            stateMachine.Password = password;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH XOAUTH2; the password is the access token.</summary>
        private Task AuthXOAuth2Async(string user, string accessToken, object unused1, object unused2, object unused3)
        {
            OAuthLoginStateMachine stateMachine = new OAuthLoginStateMachine();
            stateMachine.Client = this;
            stateMachine.UserName = user;
            // The access token is stored in AccessToken, the field the summary calls the password;
            // the three object arguments are dropped.
            stateMachine.AccessToken = accessToken;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>Reads the pipelined replies to MAIL FROM, the RCPT TOs and DATA.</summary>
        private Task ReadPipelinedRepliesAsync(MailAddress2 from, AddressCollection2 recipients)
        {
            BatchStateMachine stateMachine = new BatchStateMachine();
            stateMachine.owner = this;
            stateMachine.sender = from;
            stateMachine.recipients = recipients;
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>Exchange Web Service send.</summary>
        private Task SendPayloadAsync(SmtpServer2 server, byte[] data)
        {
            SendMailOperation stateMachine = new SendMailOperation();
            stateMachine.owner = this;
            stateMachine.settings = server;
            stateMachine.messageBytes = data;
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>Writes one command line, as UTF-8.</summary>
        private Windows.Foundation.IAsyncAction SendTextAsync(string text)
        {
            // AsAsyncAction wraps the Task from WriteBytesAsync for Windows Runtime callers; a
            // null text makes GetBytes throw ArgumentNullException here, before anything is
            // written.
            return WriteBytesAsync(Encoding.UTF8.GetBytes(text)).AsAsyncAction();
        }

        private Task OpenSessionAsync(SmtpServer2 server) { return ConnectCoreAsync(server); }

        private Task WriteRawAsync(byte[] data) { return WriteBytesAsync(data); }

        /// <summary>
        /// SendRawAsync goes through SendDataChunksAsync while WriteRawAsync goes through
        /// WriteBytesAsync, so the two byte-sending names are not interchangeable.
        /// </summary>
        private Task SendRawAsync(byte[] data) { return SendDataChunksAsync(data); }
    }
}
