/*
 * Declares the Windows Runtime surface of a mail library: mail addresses, SMTP servers, mail
 * messages, an SMTP client, a collection of MIME parts and a small JSON helper. Every member is
 * extern, so C# sees only signatures and each call goes to the component that implements these
 * types. Async members return IAsyncAction, which C# can await; failures surface when awaited. The
 * types share no visible state and are linked only through parameter and return types.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
using Windows.UI.Xaml.Interop;
using GuidAttribute = Windows.Foundation.Metadata.GuidAttribute;
namespace CalsaFen
{
    //
    // CalsaFen.IMimePartPtr
    //
    [Guid(578340784u, 38285, 22450, 113, 101, 25, 121, 140, 47, 131, 161), Version(117637123u)]
    public interface IMimePartPtr
    {
        /// <summary>
        /// Carries no result: awaiting it only signals completion, and bOverwrite is passed through
        /// unchanged.
        /// </summary>
        IAsyncAction SaveAsAsync([In] string fileName, [In] bool bOverwrite);
    }
    //
    // CalsaFen.MailAddress
    //
    [Version(117637123u)]
    [ActivatableAttribute(typeof(IMailAddressFactory), 117637123u)]
    [StaticAttribute(typeof(IMailAddressStatic), 117637123u)]
    public sealed class MailAddress : IMailAddressClass
    {
        /// <summary>
        /// Both constructors go through the IMailAddressFactory named in ActivatableAttribute; a
        /// name needs the two-argument overload.
        /// </summary>
        extern public MailAddress([In] string address);
        extern public MailAddress([In] string name, [In] string address);
        /// <summary>
        /// Static members are routed through IMailAddressStatic, per StaticAttribute.
        /// </summary>
        extern public static CalsaFen.MailAddress FromString([In] string v);
        extern public string GetAddressDomain();
        extern public string ToRcptToString();
        /// <summary>
        /// Sealed override, so calling Object.ToString on a MailAddress returns the component's
        /// text.
        /// </summary>
        public extern sealed override string ToString();
    }
    //
    // CalsaFen.MimePartCollection
    //
    [Version(117637123u)]
    [DefaultMember("Item")]
    [ActivatableAttribute(117637123u)]
    public sealed class MimePartCollection : IBindableIterable, IVector<IMimePartPtr>, IIterable<IMimePartPtr>, IMimePartCollectionClass
    {
        extern public MimePartCollection();
        extern public IIterator<IMimePartPtr> First();
        /// <summary>
        /// Explicit implementation, so it is reached only through an IBindableIterable cast, as
        /// XAML binding does; the public First gives the typed iterator.
        /// </summary>
        extern IBindableIterator IBindableIterable.First();
        extern public void RemoveAt([In] uint index);
        extern public void Append([In] IMimePartPtr value);
        /// <summary>
        /// Under the IVector contract, fills the caller's array from startIndex and returns how
        /// many items it wrote.
        /// </summary>
        extern public uint GetMany([In] uint startIndex, [Out, LengthIs(0)] IMimePartPtr[] items);
        extern public void SetAt([In] uint index, [In] IMimePartPtr value);
        extern public IVectorView<IMimePartPtr> GetView();
        extern public void ReplaceAll([In] IMimePartPtr[] items);
        extern public void InsertAt([In] uint index, [In] IMimePartPtr value);
        extern public void RemoveAtEnd();
        extern public IMimePartPtr GetAt([In] uint index);
        /// <summary>
        /// Under the IVector contract, index is meaningful only when this returns true.
        /// </summary>
        extern public bool IndexOf([In] IMimePartPtr value, out uint index);
        /// <summary>
        /// Size and every index are uint, so a negative index can't be passed.
        /// </summary>
        extern public uint Size { get; }
        extern public void Clear();
        extern public int ExistAttachment([In] string fileName);
        extern public int ExistSource([In] string source);
    }
    //
    // CalsaFen.SimpleJsonParser
    //
    [Version(117637123u)]
    [ActivatableAttribute(117637123u)]
    [StaticAttribute(typeof(ISimpleJsonParserStatic), 117637123u)]
    public sealed class SimpleJsonParser : ISimpleJsonParserClass
    {
        extern public SimpleJsonParser();
        /// <summary>
        /// The static forms go through ISimpleJsonParserStatic; the Ex forms need an instance made
        /// with the parameterless constructor.
        /// </summary>
        extern public static string GetJsonValue([In] string s, [In] string key);
        extern public static string[] ParseArray([In] string s);
        extern public string GetJsonValueEx([In] string s, [In] string key);
        extern public string[] ParseArrayEx([In] string s);
    }
    //
    // CalsaFen.SmtpClient
    //
    [Version(117637123u)]
    [ActivatableAttribute(117637123u)]
    public sealed class SmtpClient : ISmtpClientClass
    {
        extern public SmtpClient();
        extern public void Close();
        /// <summary>
        /// QuitAsync and ResetAsync are awaitable, while Close and Shutdown block until they
        /// return.
        /// </summary>
        extern public IAsyncAction QuitAsync();
        extern public IAsyncAction ResetAsync();
        extern public void Shutdown();
    }
    //
    // CalsaFen.SmtpMail
    //
    [Version(117637123u)]
    [ActivatableAttribute(typeof(ISmtpMailFactory), 117637123u)]
    public sealed class SmtpMail : ISmtpMailClass
    {
        extern public SmtpMail([In] string v);
        extern public void ClearAttachments();
        /// <summary>
        /// DefaultOverload picks this overload when a language resolves overloads only by argument
        /// count.
        /// </summary>
        [DefaultOverload]
        extern public IAsyncAction LoadMessageAsync([In] string fileName);
        /// <summary>
        /// ReadOnlyArray means the bytes are read, not written back, so the caller's array stays
        /// unchanged.
        /// </summary>
        extern public void LoadMessage([In, ReadOnlyArray] byte[] data);
        extern public void RemoveAttachment([In] string fileName);
        extern public void Reset();
        extern public void ResetMessageID();
        extern public IAsyncAction SaveAsAsync([In] string fileName, [In] bool overwrite);
    }
    //
    // CalsaFen.SmtpServer
    //
    [Version(117637123u)]
    [StaticAttribute(typeof(ISmtpServerStatic), 117637123u)]
    [ActivatableAttribute(typeof(ISmtpServerFactory), 117637123u)]
    public sealed class SmtpServer : ISmtpServerClass
    {
        extern public SmtpServer([In] string server);
        /// <summary>
        /// The port overload is the only constructor here that sets a port explicitly.
        /// </summary>
        extern public SmtpServer([In] string server, [In] int port);
        extern public static CalsaFen.SmtpServer FromString([In] string v);
        extern public string ToConversationString();
        /// <summary>
        /// Returns void, so it can report an invalid server only by throwing.
        /// </summary>
        extern public void Validate();
    }
}
