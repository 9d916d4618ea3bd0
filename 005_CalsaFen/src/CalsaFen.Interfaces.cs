using System.Runtime.InteropServices;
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
        /// The Ex variants are instance methods with the same parameters as the statics in
        /// ISimpleJsonParserStatic, so a parser object can serve where the static class cannot be
        /// reached.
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
        /// <summary>
        /// Backs the static SimpleJsonParser.GetJsonValue; the signature here and on the class have
        /// to stay identical.
        /// </summary>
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
        /// Overload names give each constructor overload a distinct name in metadata, since Windows
        /// Runtime cannot tell methods apart by parameter list alone.
        /// </summary>
        [Overload("CreateMailAddress1")]
        MailAddress CreateMailAddress([In] string address);
        /// <summary>
        /// Renaming either overload string changes the name that callers using that metadata bind
        /// to.
        /// </summary>
        [Overload("CreateMailAddress2")]
        MailAddress CreateMailAddress([In] string name, [In] string address);
    }
    //
    // CalsaFen.IMailAddressStatic
    //
    [Guid(3856272288u, 1263, 20811, 108, 17, 125, 149, 190, 129, 44, 4), ExclusiveTo(typeof(MailAddress)), Version(117637123u)]
    internal interface IMailAddressStatic
    {
        /// <summary>
        /// Static members of a Windows Runtime class are reached through a separate static
        /// interface; this one backs MailAddress.FromString.
        /// </summary>
        MailAddress FromString([In] string v);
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
}
