namespace EASendMail
{
    /// <summary>
    /// Enumerate MailPriority
    /// </summary>
    public enum MailPriority {
        /// <summary>
        /// Normal priority
        /// </summary>
        Normal,
        /// <summary>
        /// High priority
        /// </summary>
        High,
        /// <summary>
        /// Low priority
        /// </summary>
        Low
    };
}
