/*
 * Declares the Windows Runtime surface of an SMTP mail component: server endpoints, mail
 * addresses, messages with a collection of MIME parts, a client that ends or resets a session, a
 * small JSON helper and a set of transfer encodings. Every class member is extern, so the C# code
 * only fixes names, signatures and metadata, and the bodies come from the component the runtime
 * activates. Each internal interface is tied to one class by ExclusiveToAttribute, and that class
 * lists it among its bases. StaticAttribute and ActivatableAttribute point a class at the
 * interface that carries its static methods or its constructors with arguments. A changed
 * signature, GUID or attribute changes the binary contract, so it has to stay in step with the
 * component's own metadata.
 */
namespace CalsaFen {
    /// <summary>
    /// Carries the static members of MailAddress; the GUID is the interface identity the runtime
    /// queries for, so it must not be edited on its own.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(3856272288u, (ushort)1263, (ushort)20811, (byte)108, (byte)17, (byte)125, (byte)149, (byte)190, (byte)129, (byte)44, (byte)4)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(MailAddress))]
    internal interface IMailAddressStatic {
        /// <summary>
        /// Backs MailAddress.FromString, which builds an address from a single string rather than
        /// through a constructor.
        /// </summary>
        CalsaFen.MailAddress FromString([System.Runtime.InteropServices.In] string v);
    }
    /// <summary>
    /// Instance members that MimePartCollection adds beyond the standard vector methods.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(MimePartCollection))]
    [Windows.Foundation.Metadata.GuidAttribute(4075699332u, (ushort)12691, (ushort)23400, (byte)108, (byte)192, (byte)80, (byte)243, (byte)101, (byte)201, (byte)31, (byte)116)]
    internal interface IMimePartCollectionClass {
        /// <summary>
        /// The int result is passed straight through from the component; this code sets no meaning
        /// for particular values.
        /// </summary>
        int ExistAttachment([System.Runtime.InteropServices.In] string fileName);
        int ExistSource([System.Runtime.InteropServices.In] string source);
    }
    /// <summary>
    /// Public and not tied to one class, so any runtime object with this GUID can be stored in
    /// MimePartCollection as a part.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.GuidAttribute(578340784u, (ushort)38285, (ushort)22450, (byte)113, (byte)101, (byte)25, (byte)121, (byte)140, (byte)47, (byte)131, (byte)161)]
    public interface IMimePartPtr {
        /// <summary>
        /// Writes the part to fileName; bOverwrite is handed to the component unchanged, and the
        /// returned action has to be awaited before the outcome is known.
        /// </summary>
        Windows.Foundation.IAsyncAction SaveAsAsync([System.Runtime.InteropServices.In] string fileName, [System.Runtime.InteropServices.In] bool bOverwrite);
    }
    /// <summary>
    /// Instance versions of the JSON helpers; SimpleJsonParser lists it among its bases and exposes
    /// them under names ending in Ex.
    /// </summary>
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SimpleJsonParser))]
    [Windows.Foundation.Metadata.GuidAttribute(406809347u, (ushort)46459, (ushort)23060, (byte)119, (byte)162, (byte)251, (byte)71, (byte)151, (byte)244, (byte)229, (byte)12)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    internal interface ISimpleJsonParserClass {
        /// <summary>
        /// Takes the whole JSON text in s and the key to look up, and returns the result as a
        /// string.
        /// </summary>
        string GetJsonValueEx([System.Runtime.InteropServices.In] string s, [System.Runtime.InteropServices.In] string key);
        string[] ParseArrayEx([System.Runtime.InteropServices.In] string s);
    }
    /// <summary>
    /// Static counterparts of the Ex methods, named by SimpleJsonParser's StaticAttribute.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SimpleJsonParser))]
    [Windows.Foundation.Metadata.GuidAttribute(1841272900u, (ushort)26195, (ushort)23275, (byte)78, (byte)56, (byte)61, (byte)34, (byte)219, (byte)22, (byte)42, (byte)23)]
    internal interface ISimpleJsonParserStatic {
        /// <summary>
        /// Same parameters as GetJsonValueEx but called on the type, with no parser instance
        /// needed.
        /// </summary>
        string GetJsonValue([System.Runtime.InteropServices.In] string s, [System.Runtime.InteropServices.In] string key);
        string[] ParseArray([System.Runtime.InteropServices.In] string s);
    }
    /// <summary>
    /// Session control for SmtpClient; it has two synchronous and two asynchronous members.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(113651389u, (ushort)875, (ushort)21862, (byte)74, (byte)51, (byte)133, (byte)126, (byte)143, (byte)192, (byte)106, (byte)16)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SmtpClient))]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    internal interface ISmtpClientClass {
        /// <summary>
        /// Close and Shutdown are synchronous, while QuitAsync and ResetAsync return actions that
        /// finish later.
        /// </summary>
        void Close();
        Windows.Foundation.IAsyncAction QuitAsync();
        Windows.Foundation.IAsyncAction ResetAsync();
        void Shutdown();
    }
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SmtpMail))]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.GuidAttribute(1891957302u, (ushort)59998, (ushort)21679, (byte)116, (byte)8, (byte)223, (byte)57, (byte)138, (byte)0, (byte)189, (byte)218)]
    internal interface ISmtpMailClass {
        /// <summary>
        /// Message editing for SmtpMail; loading, attachment removal, reset and saving all go
        /// through this interface.
        /// </summary>
        void ClearAttachments();
        /// <summary>
        /// Of the two ways to load a message, the file-name form is marked DefaultOverload; the
        /// byte-array form is LoadMessage.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverloadAttribute]
        Windows.Foundation.IAsyncAction LoadMessageAsync([System.Runtime.InteropServices.In] string fileName);
        /// <summary>
        /// ReadOnlyArrayAttribute makes data an input-only array, so changes the component makes to
        /// its copy are not written back to the caller's array.
        /// </summary>
        void LoadMessage([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArrayAttribute] byte[] data);
        void RemoveAttachment([System.Runtime.InteropServices.In] string fileName);
        void Reset();
        void ResetMessageID();
        Windows.Foundation.IAsyncAction SaveAsAsync([System.Runtime.InteropServices.In] string fileName, [System.Runtime.InteropServices.In] bool overwrite);
    }
    /// <summary>
    /// Constructor interface for SmtpMail; the ActivatableAttribute on SmtpMail names it, so new
    /// SmtpMail(string) is routed through CreateSmtpMail.
    /// </summary>
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SmtpMail))]
    [Windows.Foundation.Metadata.GuidAttribute(3293737059u, (ushort)3998, (ushort)20806, (byte)71, (byte)92, (byte)244, (byte)140, (byte)26, (byte)184, (byte)147, (byte)53)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    internal interface ISmtpMailFactory {
        /// <summary>
        /// The single string parameter v is passed unchanged to the component.
        /// </summary>
        CalsaFen.SmtpMail CreateSmtpMail([System.Runtime.InteropServices.In] string v);
    }
    /// <summary>
    /// Instance members of SmtpServer: a text form of the server and a check of its settings.
    /// </summary>
    [Windows.Foundation.Metadata.GuidAttribute(2083813962u, (ushort)15930, (ushort)24064, (byte)95, (byte)13, (byte)40, (byte)2, (byte)151, (byte)249, (byte)113, (byte)250)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SmtpServer))]
    internal interface ISmtpServerClass {
        string ToConversationString();
        /// <summary>
        /// Returns nothing, so a failed check can only surface as an exception raised across the
        /// runtime boundary.
        /// </summary>
        void Validate();
    }
    /// <summary>
    /// Constructor interface for SmtpServer, with one overload taking just the server and one
    /// adding a port.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.GuidAttribute(1286742244u, (ushort)6645, (ushort)21842, (byte)80, (byte)225, (byte)182, (byte)91, (byte)68, (byte)192, (byte)66, (byte)87)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SmtpServer))]
    internal interface ISmtpServerFactory {
        /// <summary>
        /// OverloadAttribute gives each CreateSmtpServer a distinct name in metadata, since both
        /// share one name here; the two names must stay unique.
        /// </summary>
        [Windows.Foundation.Metadata.OverloadAttribute("CreateSmtpServer1")]
        CalsaFen.SmtpServer CreateSmtpServer([System.Runtime.InteropServices.In] string server);
        [Windows.Foundation.Metadata.OverloadAttribute("CreateSmtpServer2")]
        CalsaFen.SmtpServer CreateSmtpServer([System.Runtime.InteropServices.In] string server, [System.Runtime.InteropServices.In] int port);
    }
    /// <summary>
    /// Static factory for SmtpServer, reached through the StaticAttribute on the class.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.ExclusiveToAttribute(typeof(SmtpServer))]
    [Windows.Foundation.Metadata.GuidAttribute(951874905u, (ushort)10538, (ushort)24319, (byte)94, (byte)66, (byte)71, (byte)85, (byte)46, (byte)111, (byte)10, (byte)235)]
    internal interface ISmtpServerStatic {
        CalsaFen.SmtpServer FromString([System.Runtime.InteropServices.In] string v);
    }
    /// <summary>
    /// An address value class whose constructors come through its factory interface and whose
    /// static FromString comes through IMailAddressStatic.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.StaticAttribute(typeof(IMailAddressStatic), 117637121u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(typeof(IMailAddressFactory), 117637121u)]
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute((Windows.Foundation.Metadata.MarshalingType)2)]
    [Windows.Foundation.Metadata.ThreadingAttribute((Windows.Foundation.Metadata.ThreadingModel)3)]
    public sealed class MailAddress : IMailAddressClass, Windows.Foundation.IStringable {
        /// <summary>
        /// Form with an address only; the next constructor adds a display name before it.
        /// </summary>
        public extern MailAddress([System.Runtime.InteropServices.In] string address);
        public extern MailAddress([System.Runtime.InteropServices.In] string name, [System.Runtime.InteropServices.In] string address);
        public static extern CalsaFen.MailAddress FromString([System.Runtime.InteropServices.In] string v);
        /// <summary>
        /// GetAddressDomain and ToRcptToString derive text from the stored address; their exact
        /// output is set by the component.
        /// </summary>
        public extern string GetAddressDomain();
        public extern string ToRcptToString();
        /// <summary>
        /// A sealed override of object.ToString sits next to the explicit IStringable member, so
        /// both paths to a text form exist.
        /// </summary>
        public sealed override extern string ToString();
        extern string Windows.Foundation.IStringable.ToString();
    }
    /// <summary>
    /// A vector of parts that also implements the bindable iterable, so the same object can be
    /// enumerated through both interfaces.
    /// </summary>
    [Windows.Foundation.Metadata.ActivatableAttribute(117637121u)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.ThreadingAttribute((Windows.Foundation.Metadata.ThreadingModel)3)]
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute((Windows.Foundation.Metadata.MarshalingType)2)]
    [System.Reflection.DefaultMemberAttribute("Item")]
    public sealed class MimePartCollection : Windows.Foundation.Collections.IVector<IMimePartPtr>, Windows.Foundation.Collections.IIterable<IMimePartPtr>, IMimePartCollectionClass, Windows.UI.Xaml.Interop.IBindableIterable, Windows.Foundation.IStringable {
        public extern MimePartCollection();
        /// <summary>
        /// Two First methods exist: the public one yields typed parts, and the explicit bindable
        /// one yields untyped items.
        /// </summary>
        public extern Windows.Foundation.Collections.IIterator<IMimePartPtr> First();
        extern Windows.UI.Xaml.Interop.IBindableIterator Windows.UI.Xaml.Interop.IBindableIterable.First();
        /// <summary>
        /// Indexes are unsigned and start at zero; SetAt replaces an existing slot, while InsertAt
        /// shifts later items up by one.
        /// </summary>
        public extern void SetAt([System.Runtime.InteropServices.In] uint index, [System.Runtime.InteropServices.In] IMimePartPtr value);
        public extern void Append([System.Runtime.InteropServices.In] IMimePartPtr value);
        public extern uint Size { get; }
        public extern void InsertAt([System.Runtime.InteropServices.In] uint index, [System.Runtime.InteropServices.In] IMimePartPtr value);
        /// <summary>
        /// Replaces the whole contents with items, so the resulting Size equals items.Length.
        /// </summary>
        public extern void ReplaceAll([System.Runtime.InteropServices.In] IMimePartPtr[] items);
        public extern void RemoveAtEnd();
        /// <summary>
        /// Fills items from startIndex onward and returns how many were written; for example, with
        /// Size 5, startIndex 3 and a 10-slot array, it returns 2.
        /// </summary>
        public extern uint GetMany([System.Runtime.InteropServices.In] uint startIndex, [System.Runtime.InteropServices.Out] [Windows.Foundation.Metadata.LengthIsAttribute(0)] IMimePartPtr[] items);
        public extern void RemoveAt([System.Runtime.InteropServices.In] uint index);
        /// <summary>
        /// Returns whether value was found; index is only meaningful when the result is true.
        /// </summary>
        public extern bool IndexOf([System.Runtime.InteropServices.In] IMimePartPtr value, out uint index);
        /// <summary>
        /// Returns a read-only view instead of the mutable vector.
        /// </summary>
        public extern Windows.Foundation.Collections.IVectorView<IMimePartPtr> GetView();
        public extern IMimePartPtr GetAt([System.Runtime.InteropServices.In] uint index);
        public extern void Clear();
        /// <summary>
        /// Looks up parts by file name or by source string; the int result comes from the
        /// component.
        /// </summary>
        public extern int ExistAttachment([System.Runtime.InteropServices.In] string fileName);
        public extern int ExistSource([System.Runtime.InteropServices.In] string source);
        extern string Windows.Foundation.IStringable.ToString();
    }
    /// <summary>
    /// JSON helper offering the same operations both statically and on an instance.
    /// </summary>
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute((Windows.Foundation.Metadata.MarshalingType)2)]
    [Windows.Foundation.Metadata.StaticAttribute(typeof(ISimpleJsonParserStatic), 117637121u)]
    [Windows.Foundation.Metadata.ThreadingAttribute((Windows.Foundation.Metadata.ThreadingModel)3)]
    [Windows.Foundation.Metadata.ActivatableAttribute(117637121u)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    public sealed class SimpleJsonParser : Windows.Foundation.IStringable, ISimpleJsonParserClass {
        public extern SimpleJsonParser();
        /// <summary>
        /// Static GetJsonValue and ParseArray map to ISimpleJsonParserStatic, and the Ex forms map
        /// to ISimpleJsonParserClass.
        /// </summary>
        public static extern string GetJsonValue([System.Runtime.InteropServices.In] string s, [System.Runtime.InteropServices.In] string key);
        public static extern string[] ParseArray([System.Runtime.InteropServices.In] string s);
        public extern string GetJsonValueEx([System.Runtime.InteropServices.In] string s, [System.Runtime.InteropServices.In] string key);
        public extern string[] ParseArrayEx([System.Runtime.InteropServices.In] string s);
        extern string Windows.Foundation.IStringable.ToString();
    }
    /// <summary>
    /// Has only a parameterless constructor; this code sets no server or mail on it.
    /// </summary>
    [Windows.Foundation.Metadata.ActivatableAttribute(117637121u)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute((Windows.Foundation.Metadata.MarshalingType)2)]
    [Windows.Foundation.Metadata.ThreadingAttribute((Windows.Foundation.Metadata.ThreadingModel)3)]
    public sealed class SmtpClient : ISmtpClientClass, Windows.Foundation.IStringable {
        public extern SmtpClient();
        public extern void Close();
        public extern Windows.Foundation.IAsyncAction QuitAsync();
        public extern Windows.Foundation.IAsyncAction ResetAsync();
        public extern void Shutdown();
        extern string Windows.Foundation.IStringable.ToString();
    }
    /// <summary>
    /// A message object; its only constructor takes one string through ISmtpMailFactory.
    /// </summary>
    [Windows.Foundation.Metadata.ActivatableAttribute(typeof(ISmtpMailFactory), 117637121u)]
    [Windows.Foundation.Metadata.ThreadingAttribute((Windows.Foundation.Metadata.ThreadingModel)3)]
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute((Windows.Foundation.Metadata.MarshalingType)2)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    public sealed class SmtpMail : ISmtpMailClass, Windows.Foundation.IStringable {
        public extern SmtpMail([System.Runtime.InteropServices.In] string v);
        public extern void ClearAttachments();
        [Windows.Foundation.Metadata.DefaultOverloadAttribute]
        public extern Windows.Foundation.IAsyncAction LoadMessageAsync([System.Runtime.InteropServices.In] string fileName);
        /// <summary>
        /// Loads from bytes already in memory, whereas LoadMessageAsync reads from a file name and
        /// completes later.
        /// </summary>
        public extern void LoadMessage([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArrayAttribute] byte[] data);
        public extern void RemoveAttachment([System.Runtime.InteropServices.In] string fileName);
        public extern void Reset();
        public extern void ResetMessageID();
        /// <summary>
        /// Both overwrite and the file name are passed unchanged; the action must be awaited before
        /// the file can be relied on.
        /// </summary>
        public extern Windows.Foundation.IAsyncAction SaveAsAsync([System.Runtime.InteropServices.In] string fileName, [System.Runtime.InteropServices.In] bool overwrite);
        extern string Windows.Foundation.IStringable.ToString();
    }
    /// <summary>
    /// A server endpoint, built from a host, a host and port, or a single string.
    /// </summary>
    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute((Windows.Foundation.Metadata.MarshalingType)2)]
    [Windows.Foundation.Metadata.ThreadingAttribute((Windows.Foundation.Metadata.ThreadingModel)3)]
    [Windows.Foundation.Metadata.ActivatableAttribute(typeof(ISmtpServerFactory), 117637121u)]
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    [Windows.Foundation.Metadata.StaticAttribute(typeof(ISmtpServerStatic), 117637121u)]
    public sealed class SmtpServer : ISmtpServerClass, Windows.Foundation.IStringable {
        public extern SmtpServer([System.Runtime.InteropServices.In] string server);
        /// <summary>
        /// The port is a signed int, so the type itself does not block zero or negative values;
        /// only Validate or the component can reject them.
        /// </summary>
        public extern SmtpServer([System.Runtime.InteropServices.In] string server, [System.Runtime.InteropServices.In] int port);
        /// <summary>
        /// Parses the whole endpoint from one string, as an alternative to the two constructors.
        /// </summary>
        public static extern CalsaFen.SmtpServer FromString([System.Runtime.InteropServices.In] string v);
        public extern string ToConversationString();
        public extern void Validate();
        extern string Windows.Foundation.IStringable.ToString();
    }
    /// <summary>
    /// Values are fixed by explicit numbers with an int base, so the numbers, not the order of the
    /// names, are what cross the runtime boundary.
    /// </summary>
    [Windows.Foundation.Metadata.VersionAttribute(117637121u)]
    public enum TransferEncodingType : int {
        /// <summary>
        /// The first four names match the MIME 7bit, 8bit, quoted-printable and base64 transfer
        /// encodings.
        /// </summary>
        Encoding7bit = 0,
        Encoding8bit = 1,
        EncodingQuotedPrintable = 2,
        EncodingBase64 = 3,
        /// <summary>
        /// A fifth choice added after base64 under its own number, so adding it did not renumber
        /// the first four values.
        /// </summary>
        Encoding8bitNoWrap = 4,
    }
}
