namespace EASendMail
{
    /// <summary>
    /// Enumerate HeaderEncodingType for email header unicode encoding
    /// </summary>
    public enum HeaderEncodingType {
        /// <summary>
        /// Automatically encoding
        /// </summary>
        EncodingAuto	= 0,
        /// <summary>
        /// Quoted printable encoding
        /// </summary>
        EncodingQuotedPrintable = 1,
        /// <summary>
        /// Base64 encoding
        /// </summary>
        EncodingBase64	= 2,
        /// <summary>
        /// encoding none
        /// </summary>
        EncodingNone = 3
    };
}
