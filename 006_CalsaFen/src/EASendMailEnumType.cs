using System;
using System.Text;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
    /// <summary>
    /// Mail Service Provider Type
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum ServerProtocol
    {
        SMTP = 0,
        ExchangeEWS = 1,
        ExchangeWebDav = 2
    };

    /// <summary>
    /// Authentication type 
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum AuthMethod
    {
        /// <summary>
        /// Choose authentication method by system intelligently
        /// </summary>
        AuthAuto,

        /// <summary>
        /// LOGIN auth method
        /// </summary>
        AuthLogin,

        /// <summary>
        /// PLAIN auth method
        /// </summary>
        AuthPlain,

        /// <summary>
        /// CRAM-MD5 auth method
        /// </summary>
        AuthCRAM5,

        /// <summary>
        /// AUTH NTLM method
        /// </summary>
        AuthNTLM,

        /// <summary>
        /// Obsoleted and renamed to AuthNTLM, for compatiblity
        /// </summary>
        AuthMSN
    };

    /// <summary>
    /// Connection type
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum ConnectionType
    {
        ConnectNormal = 0,
        ConnectSSLAuto = 1,
        ConnectSTARTTLS = 2,
        ConnectDirectSSL = 3
    };

    /// <summary>
    /// Client proxy type
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum ProxyType
    {
        /// <summary>
        /// SOCKS 4 protocol
        /// </summary>
        Socks4,

        /// <summary>
        /// SOCKS 5 protocol
        /// </summary>
        Socks5,

        /// <summary>
        /// HTTP 1.1 protocol
        /// </summary>
        Http
    };

    /// <summary>
    /// 7Bit, 8Bit and Quoted-Printable, Base64
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum TransferEncoding
    {
        Encoding7bit = 0,
        Encoding8bit = 1,
        EncodingQuotedPrintable = 2,
        EncodingBase64 = 3,
        Encoding8bitNoWrap = 4
    };

    /// <summary>
    /// Mail priority
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum MailPriority
    {
        Normal = 0,
        High = 1,
        Low = 2
    }

    /// <summary>
    /// Html Import Options
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum HtmlImportOptions
    {
        NoOptions = 0,
        ImportLocalPictures = 0x0001,
        ImportHttpPictures = 0x0002,
        ImportCss = 0x0004,
        ErrorThrowException = 0x0008
    }

    /// <summary>
    /// Delivery Status Notification Options
    /// </summary>
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal enum DsnNotification
    {
        None = 0,
        OnSuccess = 0x02,
        OnFailure = 0x04,
        Delay = 0x08,
        Never = 0x10
    }
}
