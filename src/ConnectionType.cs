namespace CalsaFen
{
    // Type of connection to SMTP server
    internal enum ConnectionType
    {
        /// Direct Connection
        ConnectNormal,

        ConnectSSLAuto,

        ConnectSTARTTLS,

        ConnectDirectSSL,

        ConnectTryTLS
    }
}
