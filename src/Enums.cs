namespace CalsaFen
{
    //
    // Summary:
    //     Defines when delivery status notifications are requested.
    public enum DsnNotifyOptions
    {
        /// <summary>
        /// OnSuccess, OnFailure and Delay are distinct bit values and can be combined; Never is a
        /// separate bit.
        /// </summary>
        None = 0,
        OnSuccess = 2,
        OnFailure = 4,
        Delay = 8,
        Never = 16
    }

    //
    // Summary:
    //     Defines options for parsing html content.
    enum ParseOptions
    {
        /// <summary>
        /// Bit values that can be combined, for example ImportLocalPictures | ImportCss gives 5.
        /// </summary>
        NoOptions = 0,
        ImportLocalPictures = 1,
        ImportHttpPictures = 2,
        ImportCss = 4,
        ErrorThrowException = 8
    }

    //
    // Summary:
    //     Defines options for html body handling.
    enum HtmlOptions
    {
        NoOptions = 0,
        ConvertHtmlToText = 1
    }

    //
    // Summary:
    //     Defines the quoting style of a reply.
    enum ReplyQuoteStyle
    {
        EASendMailStyle = 0,
        OutlookExpressStyle = 1,
        OutlookStyle = 2
    }

    //
    // Summary:
    //     Defines how header text is encoded.
    enum HeaderEncodingMode
    {
        EncodingText = 0,
        EncodingBinary = 1,
        EncodingHeader = 2
    }

    //
    // Summary:
    //     Defines the protocol of the mail server.
    public enum ServerProtocol
    {
        SMTP = 0,
        ExchangeEWS = 1,
        ExchangeWebDav = 2
    }

    //
    // Summary:
    //     Defines the authentication method.
    public enum AuthMethod
    {
        AuthAuto = 0,
        AuthLogin = 1,
        AuthPlain = 2,
        AuthCRAM5 = 3,
        AuthNTLM = 4,
        AuthMSN = 5,
        XOAUTH2 = 6
    }

    //
    // Summary:
    //     Defines how the connection to the server is secured.
    public enum ConnectionMode
    {
        ConnectNormal = 0,
        ConnectSSLAuto = 1,
        ConnectSTARTTLS = 2,
        ConnectDirectSSL = 3,
        ConnectTryTLS = 4
    }
}
