namespace CalsaFen
{
    /// <summary>
    /// Normal is the default value, 0.
    /// </summary>
    public enum MailPriority
    {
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
    }
}
