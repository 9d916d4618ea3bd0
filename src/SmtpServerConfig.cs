/*
 * Holds the settings for one outgoing mail server connection: host, port, login, HELO domain,
 * sender address, SOCKS proxy details, and connection, auth and protocol options. Both
 * constructors fill in the same defaults, and the one-argument form can split a port number off
 * the end of the server text. String setters turn null into an empty string, so callers and
 * Validate can rely on Length. Copy duplicates every public property, ToConversationString renders
 * them as resource-formatted text with passwords masked, and Validate checks required fields for
 * the two Exchange protocols only.
 */
using System;
using System.Text;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
    [Version(0x07000003)]
    [Activatable(typeof(ISmtpServerFactory), 0x07000003)]
    [Static(typeof(ISmtpServerStatic), 0x07000003)]
    internal sealed partial class SmtpServerConfig : ISmtpServerClass
    {
        /// <summary>
        /// Fills in the defaults, then splits server at the last occurrence of a resource-defined
        /// separator: the trimmed text before it becomes Server, and the text after it is parsed as
        /// Port. server must not be null, because LastIndexOf is called on it.
        /// </summary>
        public SmtpServerConfig([System.Runtime.InteropServices.In] string server)
        {
            hostName = "";
            // 25 is the default port, and the Port setter also maps 0 to it.
            portNumber = 25;
            userName = "";
            draftsFolder = ResourceStrings.LookupString("", 0x0000e57f);
            password = "";
            alias = "";
            // The HELO domain starts as whatever ContentLoader.GetLocalDomain returns, until
            // HeloDomain overrides it.
            heloDomainName = ContentLoader.GetLocalDomain();
            mailFromAddress = "";
            // Proxy defaults are SOCKS5 on port 1080, with no server or credentials.
            proxyType = ProxyType.Socks5;
            socksProxyServer = "";
            socksProxyPort = 1080;
            socksProxyUser = "";
            socksProxyPassword = "";
            // LastIndexOf leaves any earlier separators inside the host part, so only the final
            // one marks the port.
            int separatorIndex = server.LastIndexOf(ResourceStrings.LookupString("", 0x0000e4eb));
            if (separatorIndex == -1)
            {
                // With no separator, the whole string is the host, untrimmed, and the port stays
                // at 25.
                Server = server;
                return;
            }
            Server = server.Substring(0, separatorIndex).Trim();
            // A missing or non-numeric port part is ignored while the host is still split off. For
            // example, text that ends in the separator with nothing after it keeps port 25.
            try
            {
                // Going through the Port setter means a parsed 0 becomes 25.
                Port = int.Parse(server.Substring(separatorIndex + 1).Trim());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the same defaults as the parsing constructor, but takes server as-is and writes
        /// port straight to the field, so passing 0 stores 0 rather than 25.
        /// </summary>
        public SmtpServerConfig([System.Runtime.InteropServices.In] string server, [System.Runtime.InteropServices.In] int port)
        {
            hostName = "";
            portNumber = 25;
            userName = "";
            draftsFolder = ResourceStrings.LookupString("", 0x0000e57f);
            password = "";
            alias = "";
            heloDomainName = ContentLoader.GetLocalDomain();
            mailFromAddress = "";
            proxyType = ProxyType.Socks5;
            socksProxyServer = "";
            socksProxyPort = 1080;
            socksProxyUser = "";
            socksProxyPassword = "";
            Server = server;
            portNumber = port;
        }

        /// <summary>
        /// Static factory that forwards to the parsing constructor, so a port suffix is split off
        /// here too.
        /// </summary>
        public static SmtpServerConfig Create([System.Runtime.InteropServices.In] string server)
        {
            return new SmtpServerConfig(server);
        }

        public string SocksProxyServer
        {
            get
            {
                return socksProxyServer;
            }
            set
            {
                // Null becomes an empty string here and in every other string setter, so after a
                // set the stored value is never null.
                socksProxyServer = value == null ? "" : value;
            }
        }

        public string SocksProxyUser
        {
            get
            {
                return socksProxyUser;
            }
            set
            {
                socksProxyUser = value == null ? "" : value;
            }
        }

        public string SocksProxyPassword
        {
            get
            {
                return socksProxyPassword;
            }
            set
            {
                socksProxyPassword = value == null ? "" : value;
            }
        }

        public ProxyType ProxyProtocol
        {
            get
            {
                return proxyType;
            }
            set
            {
                proxyType = value;
            }
        }

        public int SocksProxyPort
        {
            get
            {
                return socksProxyPort;
            }
            set
            {
                socksProxyPort = value;
            }
        }

        /// <summary>
        /// An empty host counts as missing in Validate for both Exchange protocols.
        /// </summary>
        public string Server
        {
            get
            {
                return hostName;
            }
            set
            {
                hostName = value == null ? "" : value;
            }
        }

        public short MXPreference
        {
            get
            {
                return mxPreference;
            }
            set
            {
                mxPreference = value;
            }
        }

        public int Port
        {
            get
            {
                return portNumber;
            }
            set
            {
                // Zero means the default: Port = 0 stores 25 and Port = 587 stores 587. Negative
                // values are kept as given.
                portNumber = value == 0 ? 25 : value;
            }
        }

        public ConnectionType ConnectType
        {
            get
            {
                return connectType;
            }
            set
            {
                connectType = value;
            }
        }

        public DsnNotification DeliveryNotification
        {
            get
            {
                return deliveryNotification;
            }
            set
            {
                deliveryNotification = value;
            }
        }

        public AuthMethod AuthType
        {
            get
            {
                return authType;
            }
            set
            {
                authType = value;
            }
        }

        public bool EHLO
        {
            get
            {
                return useEhlo;
            }
            set
            {
                useEhlo = value;
            }
        }

        public string User
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value == null ? "" : value;
            }
        }

        public string Alias
        {
            get
            {
                return alias;
            }
            set
            {
                alias = value == null ? "" : value;
            }
        }

        public string Drafts
        {
            get
            {
                return draftsFolder;
            }
            set
            {
                draftsFolder = value == null ? "" : value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value == null ? "" : value;
            }
        }

        public string HeloDomain
        {
            get
            {
                return heloDomainName;
            }
            set
            {
                heloDomainName = value == null ? "" : value;
            }
        }

        public string MailFrom
        {
            get
            {
                return mailFromAddress;
            }
            set
            {
                mailFromAddress = value == null ? "" : value;
            }
        }

        /// <summary>
        /// Builds a new instance from Server, then assigns every other public property through its
        /// setter, so the setter rules apply again; a stored port of 0 comes back as 25. A property
        /// added later has to be assigned here as well, or copies will keep its default.
        /// </summary>
        public SmtpServerConfig Copy()
        {
            SmtpServerConfig copy = new SmtpServerConfig(Server);
            copy.User = User;
            copy.Port = Port;
            copy.Password = Password;
            copy.MailFrom = MailFrom;
            copy.ConnectType = ConnectType;
            copy.AuthType = AuthType;
            copy.EHLO = EHLO;
            copy.MXPreference = MXPreference;
            copy.HeloDomain = HeloDomain;
            copy.SocksProxyServer = SocksProxyServer;
            copy.SocksProxyPort = SocksProxyPort;
            copy.SocksProxyUser = SocksProxyUser;
            copy.SocksProxyPassword = SocksProxyPassword;
            copy.ProxyProtocol = ProxyProtocol;
            copy.DeliveryNotification = DeliveryNotification;
            copy.Protocol = Protocol;
            copy.Alias = Alias;
            copy.Drafts = Drafts;
            return copy;
        }

        public ServerProtocol Protocol
        {
            get
            {
                return protocol;
            }
            set
            {
                protocol = value;
            }
        }

        /// <summary>
        /// Appends each setting through its own resource format string in a fixed order.
        /// DeliveryNotification and MXPreference are not included in the result.
        /// </summary>
        public string ToConversationString()
        {
            StringBuilder v = new StringBuilder();
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000ec41), Server));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e537), Port));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000f3ed), ConnectType));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000f89d), Protocol));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000ee97), AuthType));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000f5f0), User));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e876), Alias));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e428), Drafts));
            // Passwords appear only as the masked text from MaskSecret, here and for the proxy
            // password below.
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e93d), MaskSecret(Password)));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e5ed), EHLO));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000f8ce), HeloDomain));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000f6d5), MailFrom));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000f8ad), SocksProxyServer));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000eeb8), SocksProxyPort));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e4b9), SocksProxyUser));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000ea7f), MaskSecret(SocksProxyPassword)));
            v.Append(string.Format(ResourceStrings.LookupString("", 0x0000e651), ProxyProtocol));
            return v.ToString();
        }

        /// <summary>
        /// Returns an empty string for null or empty input and six asterisks otherwise, so the
        /// output shows only whether a secret is set, not its length or content.
        /// </summary>
        private static string MaskSecret(string secret)
        {
            return string.IsNullOrEmpty(secret) ? "" : "******";
        }

        /// <summary>
        /// Throws for incomplete Exchange settings and returns without any check for every other
        /// protocol.
        /// </summary>
        public void Validate()
        {
            // WebDAV needs a host plus both User and Password, and reports them with messages
            // distinct from the EWS branch.
            if (protocol == ServerProtocol.ExchangeWebDav)
            {
                if (Server.Length == 0)
                {
                    throw new Exception(ResourceStrings.LookupString("", 0x0000f63f));
                }

                // Either credential being empty fails. For example, a set User with Password left
                // at its default empty string throws here.
                if (User.Length == 0 || Password.Length == 0)
                {
                    throw new Exception(ResourceStrings.LookupString("", 0x0000e87b));
                }

                return;
            }

            // Any protocol other than the two Exchange ones passes without checks.
            if (Protocol != ServerProtocol.ExchangeEWS)
            {
                return;
            }

            // EWS applies the same host and credential rules, each with its own message.
            if (Server.Length == 0)
            {
                throw new Exception(ResourceStrings.LookupString("", 0x0000e81f));
            }

            if (User.Length == 0 || Password.Length == 0)
            {
                throw new Exception(ResourceStrings.LookupString("", 0x0000f079));
            }
        }

        /// <summary>
        /// Backing fields. The string ones hold empty strings, not null, once set through their
        /// properties.
        /// </summary>
        protected string hostName;
        protected int portNumber;
        /// <summary>
        /// useEhlo starts as false, so EHLO stays off until it is set.
        /// </summary>
        protected bool useEhlo;

        protected string userName;

        protected string draftsFolder;

        protected string password;

        protected string alias;

        protected string heloDomainName;

        protected string mailFromAddress;

        protected short mxPreference;

        protected ConnectionType connectType;

        protected AuthMethod authType;

        /// <summary>
        /// proxyType is Socks5 after either constructor, while protocol and the other enum fields
        /// start at their zero value.
        /// </summary>
        private ProxyType proxyType;

        private ServerProtocol protocol;

        private string socksProxyServer;

        private int socksProxyPort;

        private string socksProxyUser;

        private string socksProxyPassword;

        /// <summary>
        /// Copy carries this setting over, but ToConversationString does not print it.
        /// </summary>
        private DsnNotification deliveryNotification;
    }
}
