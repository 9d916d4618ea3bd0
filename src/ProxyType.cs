/*
 * Names three proxy protocols, numbered 0 to 2, starting with Socks4.
 */
namespace CalsaFen
{
    internal enum ProxyType
    {
        Socks4,
        Socks5,
        Http
    }
}
