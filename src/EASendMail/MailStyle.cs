namespace EASendMail
{
    /// <summary>
    /// Enumerate email body attached related image style.
    /// </summary>
    public enum MailStyle {
        /// <summary>
        /// EASendMail default style, images will be explored as attachment
        /// </summary>
        EASendMailStyle = 0,
        /// <summary>
        /// Outlook Express style, images will be included into HTML
        /// </summary>
        OutlookExpressStyle,
        /// <summary>
        /// Outlook style, images will be included into HTML
        /// </summary>
        OutlookStyle
    };
}
