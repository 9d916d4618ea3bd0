using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace CalsaFen
{
    /// <summary>
    /// The public SMTP client. It holds folder 005's SmtpClientCore, which does the work, and
    /// forwards to it; the public SmtpServer, MailAddress and AddressCollection are handed on as
    /// the SmtpServer2, MailAddress2 and AddressCollection2 the client reads.
    /// </summary>
    public sealed class SmtpClient : ISmtpClientClass
    {
        internal readonly SmtpClientCore Core = new SmtpClientCore();

        public SmtpClient()
        {
        }

        /// <summary>Closes the connection at once; call it after QuitAsync or on an error.</summary>
        public void Close() { Core.Close(); }

        public void Shutdown() { Core.Shutdown(); }

        /// <summary>Sends QUIT and closes the connection.</summary>
        public IAsyncAction QuitAsync() { return Core.QuitAsync(); }

        /// <summary>Sends RSET on the open session.</summary>
        public IAsyncAction ResetAsync() { return Core.ResetAsync(); }

        /// <summary>Connects, secures, greets and signs in; the session then stays open.</summary>
        public IAsyncAction ConnectAsync(SmtpServer server) { return Core.ConnectAsync(server.Settings); }

        /// <summary>
        /// Sends message bytes as they are. A null from or recipients is read from the message's
        /// From, or To, Cc and Bcc headers.
        /// </summary>
        public IAsyncAction SendRawMailAsync(SmtpServer server, [ReadOnlyArray()] byte[] data, MailAddress from, AddressCollection recipients)
        {
            AddressCollection2 list = null;
            if (recipients != null)
            {
                list = new AddressCollection2();
                foreach (MailAddress address in recipients)
                {
                    list.Add(new MailAddress2(address.Name, address.Address));
                }
            }
            return Core.SendRawMailAsync(server.Settings, data, from == null ? null : new MailAddress2(from.Name, from.Address), list);
        }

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
        public AddressCollection RecipientsFailed
        {
            get
            {
                AddressCollection failed = new AddressCollection();
                foreach (MailAddress2 address in Core.RecipientsFailed)
                {
                    failed.Add(new MailAddress(address.Name, address.Address));
                }
                return failed;
            }
        }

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
