/*
 * Holds the settings for one mail server connection: host, port, credentials, HELO/EHLO details,
 * SOCKS proxy, security, authentication, protocol and delivery notification. Every string setter
 * turns null into an empty string, so callers can read Length without null checks. Both
 * constructors set the same defaults first. Copy rebuilds an instance through the public setters,
 * ToConversationString renders the settings as CRLF lines with passwords masked, and Validate
 * checks required fields for the two Exchange protocols only.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;

namespace CalsaFen
{
	public sealed class SmtpServer2
	{
		string server;
		int port;

		bool ehlo;
		string user;
		string drafts;
		string password;
		string alias;
		string heloDomain;
		string mailFrom;
		short mxPreference;
		ConnectionSecurity connectType;
		AuthenticationType authType;
		ProxyType proxyProtocol;
		MailProtocol protocol;
		string socksProxyServer;
		int socksProxyPort;
		string socksProxyUser;
		string socksProxyPassword;
		DsnNotification deliveryNotification;

		/// <summary>
		/// Accepts a host, optionally followed by a space and a port: "host 587" gives Server host
		/// and Port 587. Splitting at the last space means the text after it is always read as the
		/// port; if it is not a number, the parse error is swallowed and the port stays 25.
		/// </summary>
		public SmtpServer2([In]string strReservedServer)
		{
			server = "";
			port = 25;
			user = "";
			drafts = "drafts";
			password = "";
			alias = "";
			heloDomain = MimeHelper.GetLocalDomain();
			mailFrom = "";
			proxyProtocol = ProxyType.Socks5;
			socksProxyServer = "";
			socksProxyPort = 1080;
			socksProxyUser = "";
			socksProxyPassword="";

			int split = strReservedServer.LastIndexOf(" ");
			if (split == -1)
			{
				Server=strReservedServer;
			}
			else
			{
				Server=strReservedServer.Substring(0, split).Trim();
				try{
					Port=int.Parse(strReservedServer.Substring(split + 1).Trim()); 
				}
				catch(Exception){}
			}
		}

		/// <summary>
		/// The port is written to the field directly, so a zero here stays zero instead of becoming
		/// the 25 that the Port setter would substitute.
		/// </summary>
		public SmtpServer2([In]string strServer,[In]int nPort)
		{
			server = "";
			port = 25;
			user = "";
			drafts = "drafts";
			password = "";
			alias = "";
			heloDomain = MimeHelper.GetLocalDomain();
			mailFrom = "";
			proxyProtocol = ProxyType.Socks5;
			socksProxyServer = "";
			socksProxyPort = 1080;
			socksProxyUser = "";
			socksProxyPassword="";

			Server = strServer;
			port = nPort;
		}

		public static SmtpServer2 Create([In]string Server)
		{
			SmtpServer2 smtpServer = new SmtpServer2(Server);
			return smtpServer;
		}
		
		public string SocksProxyServer
		{
			get{return socksProxyServer;}
			set{socksProxyServer = value == null ? "" : value; }
		}
		public string SocksProxyUser
		{
			get{return socksProxyUser;}
			set{socksProxyUser = value == null ? "" : value;}
		}
		public string SocksProxyPassword
		{
			get{return socksProxyPassword;}
			set{socksProxyPassword = value == null ? "" : value;}
		}
		public ProxyType ProxyProtocol
		{
			get{return proxyProtocol;}
			set{proxyProtocol = value;}
		}

		public int SocksProxyPort
		{
			get{return socksProxyPort;}
			set{socksProxyPort = value; }
		}

		public string Server
		{
			get{return server;}
			set{server = value == null? "" : value;  }
		}
		public short MXPreference
		{
			get{return mxPreference;}
			set{mxPreference = value;}
		}
		public int Port
		{
			get{ return port;}
			// Zero means unset and maps to 25, the standard SMTP port.
			set{port = value == 0 ? 25 : value;}
		}

		public ConnectionSecurity ConnectType
		{
			get{ return connectType;	}
			set{ connectType = value;}
		}

		public DsnNotification DeliveryNotification
		{
			get{ return deliveryNotification;	}
			set{ deliveryNotification = value;}
		}

		public AuthenticationType AuthType
		{
			get{ return authType;	}
			set{ authType = value;}
		}
		
		public bool EHLO
		{
			get{ return ehlo;}
			set{ ehlo = value;}
		}

		public string User
		{
			get{ return user;	}
			set{ user = value == null ? "" : value; }
		}
		
		public string Alias
		{
			get{ return alias;	}
			set{ alias = value == null ? "" : value; }
		}
		public string Drafts
		{
			get{ return drafts;	}
			set{ drafts = value == null ? "" : value; }
		}

		public string Password
		{
			get{ return password;	}
			set{ password = value == null ? "" : value; }
		}

		public string HeloDomain
		{
			get{ return heloDomain;	}
			set{ heloDomain = value == null ? "" : value; }
		}

		public string MailFrom
		{
			get{ return mailFrom;	}
			set{ mailFrom = value == null ? "" : value; }
		}

		/// <summary>
		/// Port is assigned after construction, so it overrides any port the string constructor
		/// parsed out of Server.
		/// </summary>
		public SmtpServer2 Copy()
		{
			SmtpServer2 server = new SmtpServer2(this.Server);
			server.User = this.User;
			server.Port = this.Port;
			server.Password = this.Password;
			server.MailFrom=this.MailFrom;
			server.ConnectType =this.ConnectType;
			server.AuthType = this.AuthType;
			server.EHLO = this.EHLO;
			server.MXPreference = this.MXPreference;
			server.HeloDomain = this.HeloDomain;
			server.SocksProxyServer = this.SocksProxyServer;
			server.SocksProxyPort = this.SocksProxyPort;
			server.SocksProxyUser = this.SocksProxyUser;
			server.SocksProxyPassword = this.SocksProxyPassword;
			server.ProxyProtocol = this.ProxyProtocol;
			server.DeliveryNotification = this.DeliveryNotification;
			server.Protocol = this.Protocol;
			server.Alias = this.Alias;
			server.Drafts = this.Drafts;
			return server;
		}

		public MailProtocol Protocol
		{
			get{ return protocol;	}
			set{ protocol = value;}
		}

		/// <summary>
		/// A password shows as eight asterisks when set and as nothing when empty, so its value
		/// never appears in this text.
		/// </summary>
		public string ToConversationString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append( String.Format("Server: {0}\r\n", Server) );
			builder.Append( String.Format("Port: {0}\r\n", Port));
			builder.Append( String.Format("ConnectType: {0}\r\n", ConnectType));
			builder.Append( String.Format("Protocol: {0}\r\n", Protocol));
			builder.Append( String.Format("AuthType: {0}\r\n", AuthType));
			builder.Append( String.Format("User: {0}\r\n", User));
			builder.Append( String.Format("Alias: {0}\r\n", Alias ) );
			builder.Append( String.Format("Drafts: {0}\r\n", Drafts ) );
			builder.Append( String.Format("Password: {0}\r\n", Password.Length == 0 ? "" : "********"));
			builder.Append( String.Format("EHLO: {0}\r\n", EHLO));
			builder.Append( String.Format("HeloDomain: {0}\r\n", HeloDomain));
			builder.Append( String.Format("MailFrom: {0}\r\n", MailFrom));
			builder.Append( String.Format("SocksProxyServer: {0}\r\n", SocksProxyServer));
			builder.Append( String.Format("SocksProxyPort: {0}\r\n", SocksProxyPort));
			builder.Append( String.Format("SocksProxyUser: {0}\r\n", SocksProxyUser));
			builder.Append( String.Format("SocksProxyPassword: {0}\r\n", SocksProxyPassword.Length == 0 ? "" : "********"));
			builder.Append( String.Format("ProxyProtocol: {0}\r\n", ProxyProtocol));
			
			return builder.ToString();
		}

		/// <summary>
		/// For ExchangeWebDav or ExchangeEWS, a missing server is reported before missing
		/// credentials, and user and password are both required. Any other protocol passes without
		/// checks. Failures are thrown as plain Exception.
		/// </summary>
		public void Validate()
		{	    
			if (protocol == MailProtocol.ExchangeWebDav)
			{
				if (Server.Length == 0)
				{
					throw new Exception("Server Address for Exchange WebDav is required!");
				}
				else if (User.Length == 0 || Password.Length == 0)
				{
					throw new Exception("User and Password for Exchange WebDav is required!");
				}
			}
			else if (Protocol == MailProtocol.ExchangeEWS)
			{
				if (Server.Length == 0)
				{
					throw new Exception("Server Address for Exchange Web Service is required!");
				}
				else if (User.Length == 0 || Password.Length == 0)
				{
					throw new Exception("User and Password for Exchange Web Service is required!");
				}
			}
		}
	}
}
