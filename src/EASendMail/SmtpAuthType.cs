namespace EASendMail
{
    /// <summary>
    /// Enumerate SmtpAuthType values for SMTP server authentication
    /// </summary>
    public enum SmtpAuthType
    {
        /// <summary>
        /// Select an authentication method automatically
        /// </summary>
        AuthAuto,
        /// <summary>
        /// AUTH LOGIN
        /// </summary>
        AuthLogin,
        /// <summary>
        /// AUTH PLAIN
        /// </summary>
        AuthPlain,
        /// <summary>
        /// AUTH CRAM-MD5
        /// </summary>
        AuthCRAM5,
        /// <summary>
        /// AUTH NTLM
        /// </summary>
        AuthNTLM,
        /// <summary>
        /// AUTH MSN
        /// </summary>
        AuthMSN
    }
}
