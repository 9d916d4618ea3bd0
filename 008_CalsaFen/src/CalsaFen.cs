/*
 * Declares the public surface of a mail library. It holds enumerations for delivery notifications,
 * encodings, priorities, protocols, authentication, connection security and proxies, plus
 * collection and message classes whose members are all extern and have no body in C#. Addresses,
 * headers and MIME parts are each held in a Windows Runtime IVector with uint indices, and
 * Attachment implements IMimePartPtr so it can sit in a MimePartCollection. Loading and saving to
 * files returns IAsyncAction, while the byte-array overloads are synchronous.
 */
#pragma warning disable 0108 // new keyword hiding

namespace CalsaFen
{
    /// <summary>
    /// Values other than None are distinct powers of two, so they can be combined with OR:
    /// OnSuccess|OnFailure gives 6, and masking 6 with Delay (8) gives 0, so each request stays
    /// testable on its own.
    /// </summary>
    internal enum DsnNotification : int
    {
        None = 0,
        OnSuccess = 2,
        OnFailure = 4,
        Delay = 8,
        Never = 16,
    }

    /// <summary>
    /// These are sequential codes, not bits, so a body takes exactly one of them; EncodingAuto is 0
    /// and so is what a fresh field of this type holds.
    /// </summary>
    internal enum BodyEncodingType : int
    {
        EncodingAuto = 0,
        EncodingQuotedPrintable = 1,
        EncodingBase64 = 2,
        EncodingNone = 3,
    }

    /// <summary>
    /// Each option is its own bit (1, 2, 4, 8), so ImportLocalPictures|ImportCss is 5 and NoOptions
    /// (0) clears every one of them.
    /// </summary>
    internal enum HtmlImportOptions : int
    {
        NoOptions = 0,
        ImportLocalPictures = 1,
        ImportHttpPictures = 2,
        ImportCss = 4,
        ErrorThrowException = 8,
    }

    internal enum TextConversionOptions : int
    {
        NoOptions = 0,
        ConvertHtmlToText = 1,
    }

    /// <summary>
    /// Normal is 0, so an unset priority reads as Normal; High is 1 and Low is 2, so numeric order
    /// does not follow urgency and comparing with &lt; or &gt; would mislead.
    /// </summary>
    internal enum MailPriority : int
    {
        Normal = 0,
        High = 1,
        Low = 2,
    }

    internal enum QuotingStyle : int
    {
        EASendMailStyle = 0,
        OutlookExpressStyle = 1,
        OutlookStyle = 2,
    }

    internal enum EncodingKind : int
    {
        EncodingText = 0,
        EncodingBinary = 1,
        EncodingHeader = 2,
    }

    internal enum MailProtocol : int
    {
        SMTP = 0,
        ExchangeEWS = 1,
        ExchangeWebDav = 2,
    }

    /// <summary>
    /// AuthAuto is 0, so a field that is never assigned selects automatic choice rather than a
    /// fixed method.
    /// </summary>
    internal enum AuthenticationType : int
    {
        AuthAuto = 0,
        AuthLogin = 1,
        AuthPlain = 2,
        AuthCRAM5 = 3,
        AuthNTLM = 4,
        AuthMSN = 5,
    }

    /// <summary>
    /// ConnectNormal is 0, so an unassigned security field means a plain connection.
    /// </summary>
    internal enum ConnectionSecurity : int
    {
        ConnectNormal = 0,
        ConnectSSLAuto = 1,
        ConnectSTARTTLS = 2,
        ConnectDirectSSL = 3,
    }

    /// <summary>
    /// Socks4 is 0, so a default ProxyType means Socks4; the enum has no member for no proxy.
    /// </summary>
    internal enum ProxyType : int
    {
        Socks4 = 0,
        Socks5 = 1,
        Http = 2,
    }

    /// <summary>
    /// The names and values match the public TransferEncodingType, so a cast between the two keeps
    /// the member, for example EncodingBase64 is 3 in both.
    /// </summary>
    internal enum MimeTransferEncoding : int
    {
        Encoding7bit = 0,
        Encoding8bit = 1,
        EncodingQuotedPrintable = 2,
        EncodingBase64 = 3,
        Encoding8bitNoWrap = 4,
    }

    /// <summary>
    /// Follows the WinRT vector contract for MailAddress, so indices are uint, and IndexOf reports
    /// a hit through its bool result and the position through index. The explicit
    /// IBindableIterable.First lets XAML binding walk the list untyped.
    /// </summary>
    public sealed class AddressCollection : global::Windows.Foundation.Collections.IVector<global::CalsaFen.MailAddress>, global::Windows.Foundation.Collections.IIterable<global::CalsaFen.MailAddress>, global::Windows.UI.Xaml.Interop.IBindableIterable
    {
        public extern AddressCollection();
        public extern AddressCollection(string addresses);
        public extern global::Windows.Foundation.Collections.IIterator<global::CalsaFen.MailAddress> First();
        extern global::Windows.UI.Xaml.Interop.IBindableIterator global::Windows.UI.Xaml.Interop.IBindableIterable.First();
        public extern void InsertAt(uint index, global::CalsaFen.MailAddress value);
        public extern global::CalsaFen.MailAddress GetAt(uint index);
        public extern void Clear();
        public extern void ReplaceAll(global::CalsaFen.MailAddress[] items);
        public extern void RemoveAt(uint index);
        public extern bool IndexOf(global::CalsaFen.MailAddress value, out uint index);
        /// <summary>
        /// Out marks items as a buffer the caller allocates and the callee fills from startIndex.
        /// The uint result is how many entries were written, which can be fewer than items.Length
        /// near the end.
        /// </summary>
        public extern uint GetMany(uint startIndex, [global::System.Runtime.InteropServices.Out] global::CalsaFen.MailAddress[] items);
        public extern uint Size { get; }
        public extern void RemoveAtEnd();
        public extern void Append(global::CalsaFen.MailAddress value);
        public extern global::Windows.Foundation.Collections.IVectorView<global::CalsaFen.MailAddress> GetView();
        public extern void SetAt(uint index, global::CalsaFen.MailAddress value);
        public extern void Add(string addresses);
        /// <summary>
        /// The sealed override stops any further override of ToString; since the class itself is
        /// sealed it adds no extra restriction.
        /// </summary>
        public sealed override extern string ToString();
        public extern string ToString(int startIndex, int endIndex);
    }

    /// <summary>
    /// Implementing IMimePartPtr lets an attachment be stored in a MimePartCollection and saved
    /// through the shared SaveAsAsync member.
    /// </summary>
    public sealed class Attachment : global::CalsaFen.IMimePartPtr
    {
        public extern Attachment();
        public extern global::Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool bOverwrite);
        public extern global::Windows.Foundation.IAsyncAction LoadAsync(string fileName);
        /// <summary>
        /// ReadOnlyArray marks content as input only, so changes made on the callee side are not
        /// copied back into the caller's array.
        /// </summary>
        public extern void Load(string fileName, [global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] content);
        public sealed override extern string ToString();
    }

    public sealed class Certificate
    {
        public extern Certificate();
    }

    /// <summary>
    /// Besides the vector members it offers lookups by header name. SearchKey returns an int
    /// position, unlike IndexOf, which needs a HeaderItem and returns a bool plus a uint.
    /// </summary>
    public sealed class HeaderCollection : global::Windows.Foundation.Collections.IVector<global::CalsaFen.HeaderItem>, global::Windows.Foundation.Collections.IIterable<global::CalsaFen.HeaderItem>, global::Windows.UI.Xaml.Interop.IBindableIterable
    {
        public extern HeaderCollection();
        public extern void InsertAt(uint index, global::CalsaFen.HeaderItem value);
        public extern global::CalsaFen.HeaderItem GetAt(uint index);
        public extern void Clear();
        public extern void ReplaceAll(global::CalsaFen.HeaderItem[] items);
        public extern void RemoveAt(uint index);
        public extern bool IndexOf(global::CalsaFen.HeaderItem value, out uint index);
        public extern uint GetMany(uint startIndex, [global::System.Runtime.InteropServices.Out] global::CalsaFen.HeaderItem[] items);
        public extern uint Size { get; }
        public extern void RemoveAtEnd();
        public extern void Append(global::CalsaFen.HeaderItem value);
        public extern global::Windows.Foundation.Collections.IVectorView<global::CalsaFen.HeaderItem> GetView();
        public extern void SetAt(uint index, global::CalsaFen.HeaderItem value);
        public extern global::Windows.Foundation.Collections.IIterator<global::CalsaFen.HeaderItem> First();
        extern global::Windows.UI.Xaml.Interop.IBindableIterator global::Windows.UI.Xaml.Interop.IBindableIterable.First();
        public extern void Add(string keyvalue);
        public extern void Add(string headerKey, string headerValue);
        public extern string GetValueOfKey(string headerKey);
        public extern void RemoveKey(string headerKey);
        public extern void ReplaceHeader(string keyvalue);
        public extern void ReplaceHeader(string headerKey, string headerValue);
        public extern int SearchKey(string headerKey);
        public sealed override extern string ToString();
        public extern string ToString(int startIndex, int endIndex);
    }

    public sealed class HeaderItem
    {
        public extern HeaderItem(string keyvalue);
        public extern HeaderItem(string headerKey, string headerValue);
        public extern HeaderItem(string headerKey, string headerValue, bool showAnyway);
        public static extern global::CalsaFen.HeaderItem FromString(string v);
        public extern string SubValue(string subKey);
        public sealed override extern string ToString();
    }

    public interface IMimePartPtr
    {
        global::Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool bOverwrite);
    }

    public sealed class MailAddress
    {
        public extern MailAddress(string address);
        public extern MailAddress(string name, string address);
        public static extern global::CalsaFen.MailAddress FromString(string v);
        public extern string GetAddressDomain();
        public extern string ToRcptToString();
        public sealed override extern string ToString();
    }

    /// <summary>
    /// Holds any IMimePartPtr, with Attachment the one implementer declared here. ExistAttachment
    /// and ExistSource answer with an int rather than a bool.
    /// </summary>
    public sealed class MimePartCollection : global::Windows.Foundation.Collections.IVector<global::CalsaFen.IMimePartPtr>, global::Windows.Foundation.Collections.IIterable<global::CalsaFen.IMimePartPtr>, global::Windows.UI.Xaml.Interop.IBindableIterable
    {
        public extern MimePartCollection();
        public extern global::Windows.Foundation.Collections.IIterator<global::CalsaFen.IMimePartPtr> First();
        extern global::Windows.UI.Xaml.Interop.IBindableIterator global::Windows.UI.Xaml.Interop.IBindableIterable.First();
        public extern void InsertAt(uint index, global::CalsaFen.IMimePartPtr value);
        public extern global::CalsaFen.IMimePartPtr GetAt(uint index);
        public extern void Clear();
        public extern void ReplaceAll(global::CalsaFen.IMimePartPtr[] items);
        public extern void RemoveAt(uint index);
        public extern bool IndexOf(global::CalsaFen.IMimePartPtr value, out uint index);
        public extern uint GetMany(uint startIndex, [global::System.Runtime.InteropServices.Out] global::CalsaFen.IMimePartPtr[] items);
        public extern uint Size { get; }
        public extern void RemoveAtEnd();
        public extern void Append(global::CalsaFen.IMimePartPtr value);
        public extern global::Windows.Foundation.Collections.IVectorView<global::CalsaFen.IMimePartPtr> GetView();
        public extern void SetAt(uint index, global::CalsaFen.IMimePartPtr value);
        public extern int ExistAttachment(string fileName);
        public extern int ExistSource(string source);
    }

    public sealed class SmtpClient
    {
        public extern SmtpClient();
        public extern void Close();
        public extern global::Windows.Foundation.IAsyncAction QuitAsync();
        public extern global::Windows.Foundation.IAsyncAction ResetAsync();
        public extern void Shutdown();
    }

    public sealed class SmtpMail
    {
        public extern SmtpMail(string v);
        public extern void ClearAttachments();
        /// <summary>
        /// DefaultOverload names this member as the one chosen by language projections that tell
        /// overloads apart by argument count alone.
        /// </summary>
        [global::Windows.Foundation.Metadata.DefaultOverload]
        public extern global::Windows.Foundation.IAsyncAction LoadMessageAsync(string fileName);
        /// <summary>
        /// Takes the whole message as bytes already in memory and returns without awaiting; like
        /// Attachment.Load, the array is input only.
        /// </summary>
        public extern void LoadMessage([global::System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArray] byte[] data);
        public extern void RemoveAttachment(string fileName);
        public extern void Reset();
        public extern void ResetMessageID();
        public extern global::Windows.Foundation.IAsyncAction SaveAsAsync(string fileName, bool overwrite);
    }

    public sealed class SmtpServer
    {
        public extern SmtpServer(string server);
        /// <summary>
        /// The second constructor takes the port explicitly, while FromString builds a server from
        /// a single string value.
        /// </summary>
        public extern SmtpServer(string server, int port);
        public static extern global::CalsaFen.SmtpServer FromString(string v);
        public extern string ToConversationString();
        public extern void Validate();
    }

    /// <summary>
    /// Public counterpart of the internal MimeTransferEncoding with the same values 0 to 4, usable
    /// by code outside the assembly.
    /// </summary>
    public enum TransferEncodingType : int
    {
        Encoding7bit = 0,
        Encoding8bit = 1,
        EncodingQuotedPrintable = 2,
        EncodingBase64 = 3,
        Encoding8bitNoWrap = 4,
    }
}
