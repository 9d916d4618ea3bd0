namespace EASendMail
{
    /// <summary>
    /// Enumerate QuotedPrintableEncodingType values
    /// </summary>
    public enum QuotedPrintableEncodingType
    {
        /// <summary>
        /// EncodingText
        /// </summary>
        EncodingText = 0,
        /// <summary>
        /// EncodingBinary
        /// </summary>
        EncodingBinary = 1,
        /// <summary>
        /// EncodingHeader
        /// </summary>
        EncodingHeader = 2
    }
}
