/*
 * Runs the synchronous Quit and Reset on a thread-pool work item and exposes each as an
 * IAsyncAction, while Shutdown calls Reset and then returns the client's connection, server,
 * mailbox-counter and saving settings to their defaults.
 */
using System;
using Windows.Foundation;

namespace CalsaFen
{
    public sealed partial class SmtpClient
    {
        /// <summary>
        /// Quit asynchronously
        /// </summary>
        public IAsyncAction QuitAsync()
        {
            return Windows.System.Threading.ThreadPool.RunAsync((workItem) => Quit()).AsTask().AsAsyncAction();
        }

        /// <summary>
        /// Reset asynchronously
        /// </summary>
        public IAsyncAction ResetAsync()
        {
            return Windows.System.Threading.ThreadPool.RunAsync((workItem) => Reset()).AsTask().AsAsyncAction();
        }        

        /// <summary>
        /// Do cleanup after sending message.
        /// </summary>
        public void Shutdown()
        {
            Reset();

            // Only a None protocol is replaced with TLS 1.2 plus TLS 1.3, so any protocol the
            // caller set explicitly survives Shutdown.
            if (this.SSLProtocol == SslProtocols.None)
                SSLProtocol = SslProtocols.Tls12 | SslProtocols.Tls13;

            // Both SSL switches are cleared together, so the next connection starts with neither
            // direct nor explicit SSL.
            UseDirectSsl = false;
            ExplicitSSL = false;
            LdapServer = null;
            LdapUser = null;
            LdapPassword = null;
            LicenseNetwork = null;
            LocalHostName = null;
            SMTPServer = null;
            UseProtocol = EAProtocolType.Auto;
            LastModSeq = -1;
            UIDNext = -1;
            UIDValidity = -1;
            SaveMessageOnSending = false;
            m_strLocalFile = null;
        }
    }
}
