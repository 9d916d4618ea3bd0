namespace EASendMail
{
    /// <summary>
    /// Enumerate SmtpConnectType values for connecting to SMTP server
    /// </summary>
    public enum SmtpConnectType
    {
        /// <summary>
        /// ConnectNormal
        /// </summary>
        ConnectNormal,
        /// <summary>
        /// ConnectSSLAuto
        /// </summary>
        ConnectSSLAuto,
        /// <summary>
        /// ConnectSTARTTLS
        /// </summary>
        ConnectSTARTTLS,
        /// <summary>
        /// ConnectDirectSSL
        /// </summary>
        ConnectDirectSSL
    };
}
