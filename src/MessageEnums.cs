// The enums only folder 006 has, moved here from the folder's enum file, whose other enums are
// built from folders 004/005 (that file stays out of the build).
namespace CalsaFen
{
    /// <summary>
    /// Content Encoding Type
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum ContentEncodingKind
    {
        EncodingText = 0,
        EncodingBinary = 1,
        EncodingHeader = 2
    }

    /// <summary>
    /// Text Encoding Type
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum TextEncodingMode : int
    {
        EncodingAuto = 0,
        EncodingQuotedPrintable = 1,
        EncodingBase64 = 2,
        EncodingNone = 3
    }

    /// <summary>
    /// Options for importing a text body from a file (whether HTML is converted to text)
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum HtmlConvertOptions
    {
        NoOptions = 0,
        ConvertHtmlToText = 0x0001
    }

    /// <summary>
    /// The format a message is written in (headers, message ID, boundaries)
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum MailStyle
    {
        /// <summary>
        /// Easy to read format
        /// </summary>
        EASendMailStyle = 0x00,

        /// <summary>
        /// Outlook Express format
        /// </summary>
        OutlookExpressStyle = 0x01,

        /// <summary>
        /// Outlook 2007 format
        /// </summary>
        OutlookStyle = 0x02
    }
}
