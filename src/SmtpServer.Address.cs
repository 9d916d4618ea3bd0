// SmtpServer.cs: The class to represents SMTP server

using System;

namespace CalsaFen
{
#if REPEATED_IN_005
    public interface ISmtpServerClass
    {
    }
#endif

    /// <summary>
    /// The class to represents SMTP server address
    /// </summary>
    public sealed partial class SmtpServer :
        ISmtpServerClass
    {       
        /// <summary>
        /// Validate current SMTP server address
        /// </summary>
        public void Validate()
        {
            // Both checks throw the same message, so callers cannot tell a bad port from a missing
            // name.
            if (this.Port <= 0)
                throw new ArgumentException("Invalid SMTP server address");

            if (String.IsNullOrEmpty(this.Server))
                throw new ArgumentException("Invalid SMTP server address");
        }       

        /// <summary>
        /// Represents current server name as string
        /// </summary>
        /// <returns></returns>
        public string ToConversationString()
        {
            // This string ends in " SSL" only when SSL is on, which FromString reads back as an
            // SSL address.
            if (ConnectType == ConnectionMode.ConnectSSLAuto)
                return String.Format("{0}:{1} SSL", this.Server, this.Port);
            else
                return String.Format("{0}:{1}", this.Server, this.Port);
        }

        /// <summary>
        /// Accepts "host", "host:port" or "host:port SSL"; an empty or all-space value throws
        /// ArgumentException, and a non-numeric port makes Int32.Parse throw.
        /// </summary>
        public static SmtpServer FromString(string v)
        {
            v = v.Trim(' ');
            if (String.IsNullOrEmpty(v))
                throw new ArgumentException("Invalid SMTP server address");

            SmtpServer smtpServer;

            if (v.EndsWith("SSL", StringComparison.OrdinalIgnoreCase) == true)
            {
                // The SSL suffix is matched ignoring case, but only a single space is split on, so
                // the host and port must come before the first space.
                string[] sHostPort = v.Split(' ');
                string[] sHostNameAndPort = sHostPort[0].Split(':');
                // With the SSL suffix and no port, 465 is used, so "mail.example.com SSL" gives
                // port 465 with SSL.
                int nPort = (sHostNameAndPort.Length > 1) ? Int32.Parse(sHostNameAndPort[1]) : 465;
                smtpServer = new SmtpServer(sHostNameAndPort[0], nPort);
                smtpServer.ConnectType = ConnectionMode.ConnectSSLAuto;
                return smtpServer;
            }
            else
            {
                string[] sHostNameAndPort = v.Split(':');

                if (sHostNameAndPort.Length == 1)
                {
                    // Without a colon the port defaults to 25 and SSL is left unset.
                    smtpServer = new SmtpServer(sHostNameAndPort[0], 25);
                    return smtpServer;
                }
                else
                {
                    smtpServer = new SmtpServer(sHostNameAndPort[0], Int32.Parse(sHostNameAndPort[1]));
                    // A plain "host:465" is also switched to SSL because of its port; any other
                    // explicit port keeps the default connection type.
                    if (smtpServer.Port == 465)
                        smtpServer.ConnectType = ConnectionMode.ConnectSSLAuto;
                    return smtpServer;
                }
            }
        }
    }
}
