namespace EASendMail
{
    /// <summary>
    /// Enumerate ServerProtocol
    /// </summary>
    public enum ServerProtocol {
        /// <summary>
        /// Standard SMTP protocol
        /// </summary>
        SMTP, 

        /// <summary>
        /// Exchange server EWS protocol
        /// </summary>
        ExchangeEWS,
        
        /// <summary>
        /// Exchange server WebDAV protocol
        /// </summary>
        ExchangeWebDav
    };
}
