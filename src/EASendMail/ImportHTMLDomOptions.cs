using System;

namespace EASendMail
{
    /// <summary>
    /// Enumerate ImportHtmlBodyOptions options for MailMessage.ImportHtmlBody method
    /// </summary>
	[FlagsAttribute]
    public enum ImportHtmlBodyOptions{
        /// <summary>
        /// no options
        /// </summary>
        NoOptions =       0x0,
        /// <summary>
        /// Import the included images from local file system
        /// </summary>
		ImportLocalPictures = 0x1,
        /// <summary>
        /// Import the included images from HTTP 
        /// </summary>
		ImportHttpPictures  = 0x2,
        /// <summary>
        /// Import the included Cascading Style Sheets
        /// </summary>
		ImportCss = 0x4,
        /// <summary>
        /// Raise an exception if any error
        /// </summary>
        ErrorThrowException = 0x8
	};
    /// <summary>
    /// Enumerate ImportTextBodyOptions options for MailMessage.ImportTextBody method
    /// </summary>
    [FlagsAttribute]
    public enum ImportTextBodyOptions {
        /// <summary>
        /// no options
        /// </summary>
		NoOptions =  0x0,
        /// <summary>
        /// convert HTML codes within text to real HTML tags
        /// </summary>
		ConvertHtmlToText = 0x1
	}
}
