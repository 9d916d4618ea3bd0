using Windows.Foundation;

namespace CalsaFen
{
    public sealed partial class SimpleJsonParser
    {
        /// <summary>
        /// Builds a new parser for each call, so there is no state between calls.
        /// </summary>
        public static string GetJsonValue(string s, string key)
        {
            SimpleJsonParser simpleJsonParser = new SimpleJsonParser(s);
            return simpleJsonParser.Parse(key);
        }

        public static string[] ParseArray(string s)
        {
            SimpleJsonParser simpleJsonParser = new SimpleJsonParser(s);
            return simpleJsonParser.ParseRoot();
        }
    }
}
