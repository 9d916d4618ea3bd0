/*
 * Declares the Windows Runtime interfaces behind SimpleJsonParser, SmtpServer, MailAddress,
 * MimePartCollection, SmtpClient and SmtpMail, plus the public TransferEncodingType enum.
 * ExclusiveTo ties each interface to the one class it names. Factory interfaces list that class's
 * constructors, Static interfaces its static members, and Class interfaces its instance methods.
 * Guid and Version mark each interface in the metadata. Because both InteropServices and
 * Foundation.Metadata are imported, the alias makes [Guid] mean the Windows Runtime attribute,
 * whose arguments are the eleven parts of the interface identifier.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using GuidAttribute = Windows.Foundation.Metadata.GuidAttribute;
namespace CalsaFen
{
    //
    // CalsaFen.ISimpleJsonParserClass
    //
    [Guid(406809347u, 46459, 23060, 119, 162, 251, 71, 151, 244, 229, 12), ExclusiveTo(typeof(SimpleJsonParser)), Version(117637123u)]
    internal interface ISimpleJsonParserClass
    {
        /// <summary>
        /// Takes the same parameters as the static GetJsonValue and ParseArray declared below,
        /// under Ex names.
        /// </summary>
        string GetJsonValueEx([In] string s, [In] string key);
        string[] ParseArrayEx([In] string s);
    }
    //
    // CalsaFen.ISimpleJsonParserStatic
    //
    [Guid(1841272900u, 26195, 23275, 78, 56, 61, 34, 219, 22, 42, 23), ExclusiveTo(typeof(SimpleJsonParser)), Version(117637123u)]
    internal interface ISimpleJsonParserStatic
    {
        string GetJsonValue([In] string s, [In] string key);
        string[] ParseArray([In] string s);
    }
    //
    // CalsaFen.ISmtpServerClass
    //
    [Guid(2083813962u, 15930, 24064, 95, 13, 40, 2, 151, 249, 113, 250), ExclusiveTo(typeof(SmtpServer)), Version(117637123u)]
    internal interface ISmtpServerClass
    {
        string ToConversationString();
        void Validate();
    }
    //
    // CalsaFen.ISmtpServerFactory
    //
    [Guid(1286742244u, 6645, 21842, 80, 225, 182, 91, 68, 192, 66, 87), ExclusiveTo(typeof(SmtpServer)), Version(117637123u)]
    internal interface ISmtpServerFactory
    {
        /// <summary>
        /// Overload gives each overload its own name, for projections into languages that cannot
        /// overload. The two overloads differ in parameter count, so no DefaultOverload is needed.
        /// </summary>
        [Overload("CreateSmtpServer1")]
        SmtpServer CreateSmtpServer([In] string server);
        [Overload("CreateSmtpServer2")]
        SmtpServer CreateSmtpServer([In] string server, [In] int port);
    }
    //
    // CalsaFen.ISmtpServerStatic
    //
    [Guid(951874905u, 10538, 24319, 94, 66, 71, 85, 46, 111, 10, 235), ExclusiveTo(typeof(SmtpServer)), Version(117637123u)]
    internal interface ISmtpServerStatic
    {
        SmtpServer FromString([In] string v);
    }
    //
    // CalsaFen.IMailAddressFactory
    //
    [Guid(3005793128u, 13995, 24127, 78, 101, 186, 209, 10, 190, 85, 0), ExclusiveTo(typeof(MailAddress)), Version(117637123u)]
    internal interface IMailAddressFactory
    {
        /// <summary>
        /// Same pattern as the SmtpServer factory: a one-argument and a two-argument constructor,
        /// each with its own Overload name.
        /// </summary>
        [Overload("CreateMailAddress1")]
        MailAddress CreateMailAddress([In] string address);
        [Overload("CreateMailAddress2")]
        MailAddress CreateMailAddress([In] string name, [In] string address);
    }
    //
    // CalsaFen.IMailAddressStatic
    //
    [Guid(3856272288u, 1263, 20811, 108, 17, 125, 149, 190, 129, 44, 4), ExclusiveTo(typeof(MailAddress)), Version(117637123u)]
    internal interface IMailAddressStatic
    {
        MailAddress FromString([In] string v);
    }
    //
    // CalsaFen.IMimePartCollectionClass
    //
    [Guid(4075699332u, 12691, 23400, 108, 192, 80, 243, 101, 201, 31, 116), ExclusiveTo(typeof(MimePartCollection)), Version(117637123u)]
    internal interface IMimePartCollectionClass
    {
        int ExistAttachment([In] string fileName);
        int ExistSource([In] string source);
    }
    //
    // CalsaFen.ISmtpClientClass
    //
    [Guid(113651389u, 875, 21862, 74, 51, 133, 126, 143, 192, 106, 16), ExclusiveTo(typeof(SmtpClient)), Version(117637123u)]
    internal interface ISmtpClientClass
    {
        void Close();
        IAsyncAction QuitAsync();
        IAsyncAction ResetAsync();
        void Shutdown();
    }
    //
    // CalsaFen.ISmtpMailClass
    //
    [Guid(1891957302u, 59998, 21679, 116, 8, 223, 57, 138, 0, 189, 218), ExclusiveTo(typeof(SmtpMail)), Version(117637123u)]
    internal interface ISmtpMailClass
    {
        void ClearAttachments();
        [DefaultOverload]
        IAsyncAction LoadMessageAsync([In] string fileName);
        /// <summary>
        /// ReadOnlyArray tells the runtime the callee only reads the array, so nothing is copied
        /// back to the caller's array.
        /// </summary>
        void LoadMessage([In, ReadOnlyArray] byte[] data);
        void RemoveAttachment([In] string fileName);
        void Reset();
        void ResetMessageID();
        /// <summary>
        /// overwrite is passed as given. Like LoadMessageAsync and the SmtpClient methods QuitAsync
        /// and ResetAsync, this returns IAsyncAction, which completes with no result value.
        /// </summary>
        IAsyncAction SaveAsAsync([In] string fileName, [In] bool overwrite);
    }
    //
    // CalsaFen.ISmtpMailFactory
    //
    [Guid(3293737059u, 3998, 20806, 71, 92, 244, 140, 26, 184, 147, 53), ExclusiveTo(typeof(SmtpMail)), Version(117637123u)]
    internal interface ISmtpMailFactory
    {
        SmtpMail CreateSmtpMail([In] string v);
    }
    //
    // CalsaFen.TransferEncodingType
    //
    [Version(117637123u)]
    public enum TransferEncodingType
    {
        /// <summary>
        /// The numbers are fixed explicitly. Callers holding these as integers depend on them, so
        /// renumbering or reordering the members changes what stored values mean.
        /// </summary>
        Encoding7bit = 0,
        Encoding8bit = 1,
        EncodingQuotedPrintable = 2,
        EncodingBase64 = 3,
        Encoding8bitNoWrap = 4,
    }
}
