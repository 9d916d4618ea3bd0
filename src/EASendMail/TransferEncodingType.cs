namespace EASendMail
{
    /// <summary>
    /// Enumerate TransferEncoding types
    /// </summary>
    public enum TransferEncodingType {
        /// <summary>
        /// 7bit
        /// </summary>
        Encoding7bit = 0,
        /// <summary>
        /// 8bit
        /// </summary>
        Encoding8bit = 1,
        /// <summary>
        /// quoted-printable
        /// </summary>
        EncodingQuotedPrintable = 2,
        /// <summary>
        /// base64
        /// </summary>
        EncodingBase64 = 3,
        /// <summary>
        /// 8bit-nowrap
        /// </summary>
        Encoding8bitNoWrap = 4
    };
}
