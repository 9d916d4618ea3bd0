using System.Net.Sockets;

namespace EASendMail
{
    /// <summary>
    /// Enumerate SOCKS proxy protocol
    /// </summary>
	public enum SocksProxyProtocol
	{
        /// <summary>
        /// SOCKS2 or SOCKS4
        /// </summary>
		Socks4 = 0,
        /// <summary>
        /// SOCKS5
        /// </summary>
		Socks5 = 1, 
        /// <summary>
        /// HTTP
        /// </summary>
        Http = 2
	}
    
}
