using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace CalsaFen
{
    /// <summary>
    /// The start and forwarding methods that folder 006's SmtpSender calls and no file holds:
    /// each state machine struct there is created and started here with its builder (two of them,
    /// QuitState and GetResponseStateMachine, get their fields here too), and a few names some
    /// callers use forward to the method that holds the body under another name.
    /// </summary>
    internal sealed partial class SmtpSender
    {
        /// <summary>Reads one reply (all its lines) into code and text.</summary>
        private Task<SmtpResponse> ReadResponseAsync()
        {
            ReadResponse stateMachine = new ReadResponse();
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder<SmtpResponse>.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>QUIT, then the socket is closed.</summary>
        private Task QuitCoreAsync()
        {
            QuitState stateMachine = new QuitState();
            stateMachine.Client = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>Opens the socket to host:port.</summary>
        private Task ConnectSocketAsync(string host, int port)
        {
            ConnectAndGreet stateMachine = new ConnectAndGreet();
            stateMachine.Client = this;
            stateMachine.Host = host;
            stateMachine.Port = port;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>EHLO/HELO, then the sign-in when requiresAuth.</summary>
        private Task HelloAndAuthenticateAsync(SmtpServerConfig server, bool requiresAuth)
        {
            AuthenticateStateMachine stateMachine = new AuthenticateStateMachine();
            stateMachine.Client = this;
            stateMachine.Settings = server;
            stateMachine.RequiresAuth = requiresAuth;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>AUTH PLAIN.</summary>
        private Task AuthPlainAsync(string user, string password, object unused1, object unused2)
        {
            AuthenticateState stateMachine = new AuthenticateState();
            stateMachine.Owner = this;
            stateMachine.UserName = user;
            stateMachine.Password = password;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>Writes the message data in chunks, then the closing dot line.</summary>
        private Task SendDataChunksAsync(byte[] data)
        {
            SendDataChunks stateMachine = new SendDataChunks();
            stateMachine.Owner = this;
            stateMachine.Data = data;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>Signs in again by forms (the WebDAV retry after a 440 answer).</summary>
        private Task RenewSessionAsync(SmtpServerConfig server, string url)
        {
            GetResponseStateMachine stateMachine = new GetResponseStateMachine();
            stateMachine.Client = this;
            stateMachine.Settings = server;
            stateMachine.BaseUrl = url;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            stateMachine.Builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Exchange Web Service send. No folder-006 file holds one; the 005 client's sender does
        /// this work, so it is handed the settings and the message.
        /// </summary>
        private Task SendMessageByEWS(SmtpServerConfig server, byte[] data)
        {
            return new SmtpClientCore().SendRawMailAsync(server, data, null, null).AsTask();
        }

        private Task<SmtpResponse> ReadReplyAsync() { return ReadResponseAsync(); }

        private Task<SmtpResponse> ReadSmtpResponse() { return ReadResponseAsync(); }

        private Task Connect(SmtpServerConfig server) { return ConnectAsyncInner(server); }

        private IAsyncAction SendRawCommandAsync(string line) { return SendTextAsync(line); }

        private IAsyncAction WriteLine(string line) { return SendTextAsync(line); }

        private Task<byte[]> ReadBufferAsync() { return ReadResponseBytesAsync(); }

        private Task<byte[]> ReadBytesAsync(Stream stream, int expectedLength) { return ReadAllBytesAsync(stream, expectedLength); }

        private Task<string> PostMessageAsync(string url, string user, string password, byte[] data, string destination) { return SendOverHttpAsync(url, user, password, data, destination); }

        private partial struct QuitState
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpSender Client;
            public EventHandler<SmtpStatusEventArgs> StatusHandler;
            public SmtpResponse Response;
            private TaskAwaiter awaiter;
            private TaskAwaiter<SmtpResponse> responseAwaiter;
        }

        private partial struct GetResponseStateMachine
        {
            public int State;
            public AsyncTaskMethodBuilder Builder;
            public SmtpSender Client;
            public SmtpServerConfig Settings;
            public string BaseUrl;
            public string LoginUrl;
            public string Alias;
            public int SeparatorIndex;
            public string AccountUrl;
            public string UserName;
            public string AccountPassword;
            public byte[] Payload;
            public HttpWebRequest HttpRequest;
            public Stream RequestStream;
            public WebResponse BaseResponse;
            public HttpWebResponse HttpResponse;
            private TaskAwaiter StreamAwaiter;
            private TaskAwaiter<Stream> StreamAwaiter2;
            private TaskAwaiter<WebResponse> ResponseAwaiter;
        }
    }
}
