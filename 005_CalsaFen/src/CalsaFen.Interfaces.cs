using System.Runtime.InteropServices;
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
}
