/*
 * Holds the settings for one mail server connection: address and port, credentials, SOCKS proxy
 * details, protocol, authentication and connection options. A single string such as "host 587" can
 * be split into server and port, or the two can be given separately. Most string setters turn null
 * into an empty string, so later code can read Length without a null check. Copy builds an
 * independent object with the same settings. ToConversationString produces a log-friendly text
 * with passwords masked. Validate checks that the two Exchange protocols have the values they
 * require.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Windows.Networking.Sockets;

namespace CalsaFen
{
    sealed class SmtpServer2 : ISmtpServerClass
    {

        private string server;
		private string user;
		private string drafts;
		private string password;
		private string alias;
        private string heloDomain;
        private string socksProxyServer; // socks5 proxy server
        private int socksProxyPort;  // socks5 proxy server port
        private string socksProxyUser; // socks5 proxy server user
        private string socksProxyPassword; // socks5 proxy server password
        /// <summary>
        /// This is the only field given a value where it is declared; the constructors leave it as
        /// Socks5.
        /// </summary>
        private ProxyType proxyProtocol = ProxyType.Socks5;
		private string mailFrom;
        /// <summary>
        /// The fields from here down get no value in either constructor, so they start at their
        /// type defaults (the zero enum member, false, 0) until a setter assigns them.
        /// </summary>
        private DsnNotifyOptions deliveryNotification;
		private ServerProtocol protocol;
		private int port;
		private AuthMethod authType;
		private ConnectionMode connectType;
		private bool ehlo;
		private bool pipelining;
		private short mxPreference;
		private bool ignoreDeliveryNotificationError;
        /// <summary>
        /// Fills every string field with a non-null default and uses port 25 before it parses the
        /// argument. This way a failed port parse still leaves a usable object.
        /// </summary>
        public SmtpServer2([In] string server)
        {
			this.server = "";
			this.port = 25;
			this.user = "";
			this.drafts = "drafts";
			this.password = "";
			this.alias = "";
			this.heloDomain = MimeHelper.GetLocalDomain();
			this.mailFrom = "";
            this.socksProxyServer = "";
            this.socksProxyPort = 1080;
            this.socksProxyUser = "";
            this.socksProxyPassword = "";

			// The last space separates host from port. For "mail.example.org 587", lastSpace is
			// 16, Server becomes "mail.example.org" and Port becomes 587. Without a space, the
			// whole string is the server and the port stays 25.
			int lastSpace = server.LastIndexOf(" ");
			if (lastSpace == -1)
			{
				this.Server = server;
				return;
			}
			// Trim removes any extra spaces before the last one, so "host   587" still gives
			// "host".
			this.Server = server.Substring(0, lastSpace).Trim();
			try
			{
				// Going through the Port setter means "host 0" ends up as port 25. Input such as
				// "host abc" throws in int.Parse, the empty catch swallows it, and the port stays
				// at the default 25.
				this.Port = (int.Parse(server.Substring(lastSpace + 1).Trim()));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sets the same defaults as the single-string constructor but does not split the server
		/// string on spaces.
		/// </summary>
		public SmtpServer2([In] string server, [In] int port)
		{
			this.server = "";
			this.port = 25;
			this.user = "";
			this.drafts = "drafts";
			this.password = "";
			this.alias = "";
			this.heloDomain = MimeHelper.GetLocalDomain();
			this.mailFrom = "";
            this.socksProxyServer = "";
            this.socksProxyPort = 1080;
            this.socksProxyUser = "";
            this.socksProxyPassword = "";

			this.Server = server;
			// This assigns the field directly and skips the Port setter, so a port of 0 stays 0
			// instead of being turned into 25.
			this.port = port;
		}

        /// <summary>
        /// Gives the same result as the single-string constructor, including the "host port"
        /// splitting.
        /// </summary>
        public static SmtpServer2 FromString([In] string v)
        {
            return new SmtpServer2(v);
        }

        public string SocksProxyServer
        {
            get { return socksProxyServer; }
            set { socksProxyServer = ((value != null) ? value : ""); }
        }

        public string SocksProxyUser
        {
            get { return socksProxyUser; }
            set { socksProxyUser = ((value != null) ? value : ""); }
        }

        public string SocksProxyPassword
        {
            get { return socksProxyPassword; }
            set { socksProxyPassword = ((value != null) ? value : ""); }
        }

        public ProxyType ProxyProtocol
        {
            get { return proxyProtocol; }
            set { proxyProtocol = value; }
        }

        public int SocksProxyPort
        {
            get { return socksProxyPort; }
            set { socksProxyPort = value; }
        }

        /// <summary>
        /// Like the other string setters, this stores "" for null. Validate and
        /// ToConversationString rely on that when they read Length.
        /// </summary>
        public string Server
        {
            get { return server; }
            set { server = ((value != null) ? value : ""); }
        }

        public bool PIPELINING
        {
            get
            {
                return pipelining;
            }
            set
            {
                pipelining = value;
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
				return this.port;
			}
			set
			{
				// Zero means "unset" here and is replaced by 25. Negative or out-of-range values
				// are stored as given.
				this.port = ((value != 0) ? value : 25);
			}
		}

		public ConnectionMode ConnectType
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

        public DsnNotifyOptions DeliveryNotification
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

        public bool IgnoreDeliveryNotificationError
        {
            get
            {
                return ignoreDeliveryNotificationError;
            }
            set
            {
                ignoreDeliveryNotificationError = value;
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
				return this.ehlo;
			}
			set
			{
				this.ehlo = value;
			}
		}

		public string User
		{
			get
			{
				return this.user;
			}
			set
			{
				this.user = ((value != null) ? value : "");
			}
		}

		public string Alias
		{
			get
			{
				return this.alias;
			}
			set
			{
				this.alias = ((value != null) ? value : "");
			}
		}

		public string Drafts
		{
			get
			{
				return this.drafts;
			}
			set
			{
				this.drafts = ((value != null) ? value : "");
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
				password = ((value != null) ? value : "");
			}
		}

		public string HeloDomain
		{
			get
			{
				return heloDomain;
			}
			set
			{
				heloDomain = ((value != null) ? value : "");
			}
		}

		public string MailFrom
		{
			get
			{
				return this.mailFrom;
			}
			set
			{
				this.mailFrom = ((value != null) ? value : "");
			}
		}

		/// <summary>
		/// Starts from the single-string constructor with the current Server value. It then copies
		/// every setting through its public setter, so the null-to-empty and zero-to-25 rules run
		/// again on the copied values. HeloDomain is overwritten after the constructor's
		/// local-domain default, so the copy keeps the source's value.
		/// </summary>
		public SmtpServer2 Copy()
		{
            SmtpServer2 copy = new SmtpServer2(this.Server);
            copy.User = this.User;
            copy.Port = this.Port;
            copy.Password = this.Password;
            copy.MailFrom = this.MailFrom;
            copy.ConnectType = this.ConnectType;
            copy.AuthType = this.AuthType;
            copy.EHLO = this.EHLO;
            copy.MXPreference = this.MXPreference;
            copy.HeloDomain = this.HeloDomain;
            copy.SocksProxyServer = this.SocksProxyServer;
            copy.SocksProxyPort = this.SocksProxyPort;
            copy.SocksProxyUser = this.SocksProxyUser;
            copy.SocksProxyPassword = this.SocksProxyPassword;
            copy.ProxyProtocol = this.ProxyProtocol;
            copy.DeliveryNotification = this.DeliveryNotification;
            copy.Protocol = this.Protocol;
            copy.Alias = this.Alias;
            copy.Drafts = this.Drafts;
            copy.PIPELINING = this.PIPELINING;
            copy.IgnoreDeliveryNotificationError = this.IgnoreDeliveryNotificationError;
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
        /// Builds one "Name: value" line per setting, each ending in CRLF, in a fixed order. The
        /// result is suitable for a conversation log.
        /// </summary>
        public string ToConversationString()
        {
            StringBuilder strBld = new StringBuilder();

            strBld.Append(string.Format("Server: {0}\r\n", this.Server));
            strBld.Append(string.Format("Port: {0}\r\n", this.Port));
            strBld.Append(string.Format("ConnectType: {0}\r\n", this.ConnectType));
            strBld.Append(string.Format("Protocol: {0}\r\n", this.Protocol));
            strBld.Append(string.Format("AuthType: {0}\r\n", this.AuthType));
            strBld.Append(string.Format("User: {0}\r\n", this.User));
            strBld.Append(string.Format("Alias: {0}\r\n", this.Alias));
            strBld.Append(string.Format("Drafts: {0}\r\n", this.Drafts));
            // A non-empty password shows as exactly six asterisks, whatever its length, and an
            // empty one shows as blank. The log therefore tells only whether a password is set.
            // The SOCKS proxy password further down is handled the same way.
            strBld.Append(string.Format("Password: {0}\r\n", (this.Password.Length > 0) ? "******" : ""));
            strBld.Append(string.Format("EHLO: {0}\r\n", this.EHLO));
            strBld.Append(string.Format("PIPELINING: {0}\r\n", this.PIPELINING));
            strBld.Append(string.Format("HeloDomain: {0}\r\n", this.HeloDomain));
            strBld.Append(string.Format("MailFrom: {0}\r\n", this.MailFrom));
            strBld.Append(string.Format("SocksProxyServer: {0}\r\n", this.SocksProxyServer));
            strBld.Append(string.Format("SocksProxyPort: {0}\r\n", this.SocksProxyPort));
            strBld.Append(string.Format("SocksProxyUser: {0}\r\n", this.SocksProxyUser));
            strBld.Append(string.Format("SocksProxyPassword: {0}\r\n", (this.SocksProxyPassword.Length > 0) ? "******" : ""));
            strBld.Append(string.Format("ProxyProtocol: {0}\r\n", this.ProxyProtocol));
            
            return strBld.ToString();
        }
		
		/// <summary>
		/// Only ExchangeWebDav and ExchangeEWS are checked. Every other protocol passes with no
		/// checks at all. On failure it throws a plain Exception whose message names the missing
		/// value.
		/// </summary>
		public void Validate()
		{
            if (Protocol == ServerProtocol.ExchangeWebDav)
            {
                if (this.Server.Length == 0)
                {
                    throw new Exception("Server Address for Exchange WebDav is required!");
                }
                // Both user and password must be non-empty; either one being empty is enough to
                // throw.
                if (this.User.Length == 0 || this.Password.Length == 0)
                {
                    throw new Exception("User and Password for Exchange WebDav is required!");
                }
            }
            else if (Protocol == ServerProtocol.ExchangeEWS)
            {
                if (this.Server.Length == 0)
                {
                    throw new Exception("Server Address for Exchange Web Service is required!");
                }
                if (this.User.Length == 0 || this.Password.Length == 0)
                {
                    throw new Exception("User and Password for Exchange Web Service is required!");
                }
            }
        }
    }
}
