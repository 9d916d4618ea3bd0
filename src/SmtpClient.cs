using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace CalsaFen
{
    /// <summary>
    /// The public SMTP client. It holds folder 005's SmtpClientCore, which does the work, and
    /// forwards to it; the public SmtpServer, SmtpMail, MailAddress and AddressCollection are
    /// handed on as the SmtpServer2, MailMessageImpl, MailAddress2 and AddressCollection2 it reads.
    /// </summary>
    public sealed partial class SmtpClient : ISmtpClientClass
    {
        internal readonly SmtpClientCore Core = new SmtpClientCore();

        public SmtpClient()
        {
        }

        /// <summary>Closes the connection at once; Close (004 SmtpClient.cs) calls it.</summary>
        internal void Disconnect() { Core.Close(); }

        public void Shutdown() { Core.Shutdown(); }

        /// <summary>Sends QUIT and closes the connection.</summary>
        public IAsyncAction QuitAsync() { return Core.QuitAsync(); }

        /// <summary>Sends RSET on the open session.</summary>
        public IAsyncAction ResetAsync() { return Core.ResetAsync(); }

        /// <summary>Connects, secures, greets and signs in; the session then stays open.</summary>
        public IAsyncAction ConnectAsync(SmtpServer server) { return Core.ConnectAsync(ToInternal(server)); }

        /// <summary>
        /// Sends message bytes as they are. A null from or recipients is read from the message's
        /// From, or To, Cc and Bcc headers.
        /// </summary>
        public IAsyncAction SendRawMailAsync(SmtpServer server, [ReadOnlyArray()] byte[] data, MailAddress from, AddressCollection recipients)
        {
            return Core.SendRawMailAsync(ToInternal(server), data, from == null ? null : SmtpMail.ToInternal(from), recipients == null ? null : SmtpMail.ToInternal(recipients));
        }

        /// <summary>A whole session: connect, send the mail, quit (or by EWS/WebDAV, as the server says).</summary>
        public IAsyncAction SendMailAsync(SmtpServer server, SmtpMail mail) { return Core.SendMailAsync(ToInternal(server), mail.Message); }

        /// <summary>Sends the mail on the session ConnectAsync opened.</summary>
        public IAsyncAction SendMailAsync(SmtpMail mail) { return Core.SendMailAsync(mail.Message); }

        /// <summary>MAIL FROM and RCPT TO for each recipient, no DATA.</summary>
        public IAsyncAction TestRecipientsAsync(SmtpServer server, SmtpMail mail) { return Core.TestRecipientsAsync(ToInternal(server), mail.Message); }

        /// <summary>Posts the mail with the server settings to an HTTP queue at url.</summary>
        public IAsyncAction PostToRemoteQueueAsync(SmtpServer server, SmtpMail mail, string instance, string url, string user, string password)
        {
            return Core.PostToRemoteQueueAsync(ToInternal(server), mail.Message, instance, url, user, password);
        }

        private static SmtpServer2 ToInternal(SmtpServer server) { return server == null ? null : server.Settings; }

        /// <summary>Seconds allowed for each connect, read and write.</summary>
        public int Timeout { get { return Core.get_Timeout(); } set { Core.put_Timeout(value); } }

        public string LogFileName { get { return Core.LogFileName; } set { Core.LogFileName = value; } }

        public string LastErrorMessage { get { return Core.LastErrorMessage; } }

        public string SmtpConversation { get { return Core.SmtpConversation; } }

        public bool RcptToErrorContinue { get { return Core.RcptToErrorContinue; } set { Core.RcptToErrorContinue = value; } }

        public object Tag { get { return Core.Tag; } set { Core.Tag = value; } }

        public bool IsSSLConnection { get { return Core.IsSSLConnection; } }

        public bool SaveCopy { get { return Core.SaveCopy; } set { Core.SaveCopy = value; } }

        /// <summary>The recipients the server refused in the last send.</summary>
        public AddressCollection RecipientsFailed { get { return SmtpMail.ToPublic(Core.RecipientsFailed); } }

        public SmtpServer CurrentSmtpServer { get { return Core.CurrentSmtpServer == null ? null : new SmtpServer(Core.CurrentSmtpServer); } }

        public event EventHandler<StatusEventArgs> Connected { add { Core.Connected += value; } remove { Core.Connected -= value; } }

        public event EventHandler<StatusEventArgs> Disconnecting { add { Core.Disconnecting += value; } remove { Core.Disconnecting -= value; } }

        public event EventHandler<StatusEventArgs> Securing { add { Core.Securing += value; } remove { Core.Securing -= value; } }

        public event EventHandler<StatusEventArgs> Authorized { add { Core.Authorized += value; } remove { Core.Authorized -= value; } }

        public event EventHandler<SmtpDataStreamEventArgs> SendingDataStream { add { Core.SendingDataStream += value; } remove { Core.SendingDataStream -= value; } }

        /// <summary>A refused recipient; the handler's put_SendNext(true) goes on with the next.</summary>
        public event EventHandler<RcptErrorEventArgs> RcptToError { add { Core.RcptToError += value; } remove { Core.RcptToError -= value; } }
    }

    public sealed partial class SmtpServer
    {
        /// <summary>A public view of settings the client holds (CurrentSmtpServer).</summary>
        internal SmtpServer(SmtpServer2 settings) { Settings = settings; }
    }
}
