using Windows.Foundation;

namespace CalsaFen
{
    public sealed partial class SimpleJsonParser
    {
        /// <summary>
        /// Static calls keep no state between calls; the work is done by SimpleJsonParser2.
        /// </summary>
        public static string GetJsonValue(string s, string key)
        {
            return SimpleJsonParser2.GetJsonValue(s, key);
        }

        public static string[] ParseArray(string s)
        {
            return SimpleJsonParser2.ParseArray(s);
        }

        public string GetJsonValueEx(string s, string key)
        {
            return new SimpleJsonParser2().GetJsonValueEx(s, key);
        }

        public string[] ParseArrayEx(string s)
        {
            return new SimpleJsonParser2().ParseArrayEx(s);
        }
    }
}
