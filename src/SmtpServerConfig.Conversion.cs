namespace CalsaFen
{
    /// <summary>
    /// Folder 006's server settings are the twin of 005 SmtpServer2, the settings the built
    /// SmtpException carries in Server: 006's sender hands its settings over as a SmtpServer2
    /// holding the same values.
    /// </summary>
    internal sealed partial class SmtpServerConfig
    {
        public static implicit operator SmtpServer2(SmtpServerConfig config)
        {
            if (config == null)
            {
                return null;
            }
            SmtpServer2 server = new SmtpServer2(config.Server);
            server.User = config.User;
            server.Port = config.Port;
            server.Password = config.Password;
            server.MailFrom = config.MailFrom;
            server.ConnectType = (ConnectionMode)config.ConnectType;
            server.AuthType = config.AuthType;
            server.EHLO = config.EHLO;
            server.MXPreference = config.MXPreference;
            server.HeloDomain = config.HeloDomain;
            server.SocksProxyServer = config.SocksProxyServer;
            server.SocksProxyPort = config.SocksProxyPort;
            server.SocksProxyUser = config.SocksProxyUser;
            server.SocksProxyPassword = config.SocksProxyPassword;
            server.ProxyProtocol = config.ProxyProtocol;
            server.DeliveryNotification = (DsnNotifyOptions)config.DeliveryNotification;
            server.Protocol = config.Protocol;
            server.Alias = config.Alias;
            server.Drafts = config.Drafts;
            return server;
        }
    }
}
