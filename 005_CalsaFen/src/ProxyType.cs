namespace CalsaFen
{
    //
    // Summary:
    //     Defines the type of proxy server.
    enum ProxyType
    {
        //
        // Summary:
        //     Socks4 proxy.
        Socks4 = 0,
        //
        // Summary:
        //     Socks5 proxy.
        Socks5 = 1,
        //
        // Summary:
        //     Http proxy.
        Http = 2
    }
}
