using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
    /// <summary>
    /// The start methods and the small classes that folder 008's SmtpClient2 calls and no file
    /// holds: each state machine struct of SmtpClient2.StateMachines.cs is created and started
    /// here under the name its callers use, in the style of the kick-offs in
    /// SmtpClient2.Connection.cs; AuthenticateState gets the fields its MoveNext reads.
    /// </summary>
    internal sealed partial class SmtpClient2
    {
        /// <summary>RSET; requires 2xx.</summary>
        private System.Threading.Tasks.Task ResetInternalAsync()
        {
            ResetState stateMachine = default(ResetState);
            stateMachine.Client = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>QUIT, then Close.</summary>
        private System.Threading.Tasks.Task QuitInternalAsync()
        {
            QuitState stateMachine = default(QuitState);
            stateMachine.Client = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH PLAIN; the two last arguments are passed as null and not read.</summary>
        private System.Threading.Tasks.Task AuthenticatePlainAsync(System.String userName, System.String password, object unused1, object unused2)
        {
            ExecuteCommandState stateMachine = default(ExecuteCommandState);
            stateMachine.Client = this;
            stateMachine.UserName = userName;
            stateMachine.Password = password;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH LOGIN.</summary>
        private System.Threading.Tasks.Task AuthenticateLoginAsync(System.String userName, System.String password)
        {
            AuthenticateState stateMachine = default(AuthenticateState);
            stateMachine.Owner = this;
            stateMachine.UserName = userName;
            stateMachine.Password = password;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>Appends the text to the log file named by logFileName, if any.</summary>
        private System.Threading.Tasks.Task AppendLogAsync(System.String content)
        {
            ApplyConfigState stateMachine = default(ApplyConfigState);
            stateMachine.Client = this;
            stateMachine.Content = content;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        private partial struct AuthenticateState
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpClient2 Owner;
            public string UserName;
            public string Password;
            public string ResponseCode;
            public string ResponseText;
            public SmtpClient2.SmtpResponse Response;
            public byte[] UserNameBytes;
            public byte[] PasswordBytes;
            private TaskAwaiter SendAwaiter;
            private TaskAwaiter<SmtpClient2.SmtpResponse> ResponseAwaiter;
        }

        /// <summary>Sends a command line: the text as UTF-8 through WriteBufferAsync.</summary>
        private sealed class SendTextContext
        {
            internal SmtpClient2 Owner;
            internal string Text;

            public Task Run(CancellationToken token)
            {
                return Owner.WriteBufferAsync(Encoding.UTF8.GetBytes(Text));
            }
        }

        /// <summary>
        /// ConnectAsync's closure: like the other closures it clears the previous error and
        /// installs the caller's token, then connects and signs in.
        /// </summary>
        private sealed class CancellableStarter
        {
            internal SmtpClient2 Owner;
            internal SmtpServer2 Config;

            public Task RunWithToken(CancellationToken token)
            {
                Owner.lastErrorMessage = "";
                Owner.cancellationToken = token;
                return Owner.NegotiateAsync(Config);
            }
        }
    }
}
