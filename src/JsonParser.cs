using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaFen
{
    /// <summary>
    /// A lightweight scanner that walks JSON text by delimiters without building an object tree.
    /// </summary>
    sealed class JsonParser
    {
        public string GetJsonValueEx(string s, string key)
        {
            return GetJsonValue(s, key);
        }

        public string[] ParseArrayEx(string s)
        {
            return ParseArray(s);
        }

        /// <summary>
        /// Parse a json string from a array of json string
        /// </summary>
        public static string[] ParseArray(string s)
        {
            // trim the special characters
            s = s.Trim("\r\n\t ".ToCharArray());

            if (s.Length == 0)
            {
                return new string[0];
            }

            // message: [.....]
            if (s[0] == '[')
            {
                s = s.Substring(1);
            }

            if (s.Length == 0)
            {
                return new string[0];
            }

            if (s[s.Length - 1] == ']')
            {
                s = s.Substring(0, s.Length - 1);
            }

            string pattern = "\"[{,";

            char[] patternchars = pattern.ToCharArray();
            List<string> matches = new List<string>();

            int lasti = 0;
            int i = 0;
            // Quoted strings and nested brackets are skipped whole, so only a top-level ',' ends
            // an element.
            while ((i = s.IndexOfAny(patternchars, i)) != -1)
            {
                // fetch the delimiter char 
                char c = s[i];

                i++;    // point to the next char 

                if (c == '"')
                {
                    i = SkipQuoteString(ref s, i);
                    // A string or bracket that is never closed stops the scan, and everything
                    // after lasti becomes one final element.
                    if (i == -1)
                        break;
                    continue;
                }

                if (c == '{')
                {
                    i = SkipBracket(ref s, '{', '}', i);
                    if (i == -1)
                        break;
                    continue;
                }

                if (c == '[')
                {
                    i = SkipBracket(ref s, '[', ']', i);
                    if (i == -1)
                        break;
                    continue;
                }

                // delimiter ',' found
                // extract the json string between lasti and i
                string subs = s.Substring(lasti, i - lasti);

                // trim them
                subs = subs.Trim("\r\n\t ".ToCharArray());

                // remove the ','
                if (subs.Length > 0)
                {
                    if (subs[subs.Length - 1] == ',')
                        subs = subs.Substring(0, subs.Length - 1);
                    matches.Add(subs);
                }

                // Empty slices such as ",," are dropped without adding an element.
                lasti = i;
            }

            // add the last part
            string lastPart = s.Substring(lasti);
            // trim them
            lastPart = lastPart.Trim("\r\n\t ".ToCharArray());

            // remove the ','
            if (lastPart.Length > 0)
            {
                if (lastPart[lastPart.Length - 1] == ',')
                    lastPart = lastPart.Substring(0, lastPart.Length - 1);
                matches.Add(lastPart);
            }

            string[] valueArray = new string[matches.Count];
            for (int j = 0; j < matches.Count; j++)
            {
                valueArray[j] = matches[j];
            }
            return valueArray;
        }

        /// <summary>
        /// Parse the json string for special key value like  "key" : "value"
        /// </summary>
        /// <returns>"value"</returns>
        public static string GetJsonValue(string s, string key)
        {
            int lasti = 0;
            int i = 0;
            while ((i = key.IndexOf(":", lasti)) != -1)
            {
                string subkey = key.Substring(lasti, i - lasti);
                // trim them
                subkey = subkey.Trim(" \t\r\n:".ToCharArray());
                // An empty segment, such as in "a::b", gives "".
                if (subkey.Length == 0)
                    return "";

                bool found = false;
                // found is set only when the key matches; a miss returns "" at once.
                string subvalue = _TraceJsonValue(s, subkey, ref found).Trim(" \t\r\n".ToCharArray());

                if (!found)
                    return subvalue;

                s = subvalue;
                i++;
                // A trailing ':' ends the path after the last lookup, so the found value is
                // returned unchanged.
                if (i < key.Length)
                {
                    lasti = i;
                }
                else
                {
                    lasti = -1;
                    break;
                }
            }

            if (lasti != -1)
            {
                string subkey = key.Substring(lasti);
                // trim them
                subkey = subkey.Trim(" \t\r\n:".ToCharArray());
                if (subkey.Length == 0)
                    return "";

                bool found = false;
                return _TraceJsonValue(s, subkey, ref found).Trim(" \t\r\n".ToCharArray());
            }

            return "";
        }

        /// <summary>
        /// Parse the json string for special key "value" 
        /// </summary>
        private static string _TraceJsonValue(string s, string searchKey, ref bool found)
        {
            found = false;

            // trim the special characters
            s = s.Trim("\r\n\t ".ToCharArray());

            // if bad json string format, return empty string
            if (s.Length == 0)
            {
                return "";
            }

            // skip the '{' character, especially for the first brace
            if (s[0] == '{')
            {
                s = s.Substring(1);
            }

            // if bad json string format, return empty string
            if (s.Length == 0)
            {
                return "";
            }

            // skip the '}' character, the last brace
            if (s[s.Length - 1] == '}')
            {
                s = s.Substring(0, s.Length - 1);
            }

            // special delimiters separator: ',' | '{' | '[' | '"'
            string pattern = "\"[{,";

            char[] patternchars = pattern.ToCharArray();

            // in json string, the key-value pair is separated by ','
            // for example, "{ "m" : "d", "x":"y", "s":"k"}"

            int lasti = 0;
            int i = 0;
            while ((i = s.IndexOfAny(patternchars, i)) != -1)
            {
                // fetch the delimiter char 
                char c = s[i];

                i++;    // point to the next char 

                if (c == '"')
                {
                    i = SkipQuoteString(ref s, i);
                    if (i == -1)
                        break;
                    continue;
                }

                if (c == '{')
                {
                    i = SkipBracket(ref s, '{', '}', i);
                    if (i == -1)
                        break;
                    continue;
                }

                if (c == '[')
                {
                    i = SkipBracket(ref s, '[', ']', i);
                    if (i == -1)
                        break;
                    continue;
                }

                // delimiter ',' found
                // extract the json substring between lasti and i
                string subs = s.Substring(lasti, i - lasti);

                // trim them
                subs = subs.Trim("\r\n\t ".ToCharArray());

                // remove the ','
                if (subs.Length > 0)
                {
                    if (subs[subs.Length - 1] == ',')
                        subs = subs.Substring(0, subs.Length - 1);
                }

                lasti = i;

                // find the key and value of json string
                string key = "";
                string value = "";

                // Each top-level "key: value" slice is tested in turn, and the first key that
                // matches wins.
                if (ExtractJsonNameValue(subs, ref key, ref value))
                {
                    // if key is matched
                    if (String.Compare(key, searchKey, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        found = true;
                        return value;
                    }
                }
            }

            // the last part
            string lastPart = s.Substring(lasti);
            // trim them
            lastPart = lastPart.Trim("\r\n\t ".ToCharArray());

            // remove the ','
            if (lastPart.Length > 0)
            {
                if (lastPart[lastPart.Length - 1] == ',')
                    lastPart = lastPart.Substring(0, lastPart.Length - 1);
            }

            string key2 = "";
            string value2 = "";
            // The last pair has no following ',' and is handled here.
            if (ExtractJsonNameValue(lastPart, ref key2, ref value2))
            {
                if (String.Compare(key2, searchKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    found = true;
                    return value2;
                }
            }

            return "";
        }

        /// <summary>
        /// Extract the json value for key "name" and "value", 
        /// for example:  "\"json_key\": \"json_value\""
        /// the ':' character is separator.
        /// </summary>
        private static bool ExtractJsonNameValue(string s, ref string name, ref string value)
        {
            if (s.Length == 0)
                return false;

            char[] patternchars = "\":".ToCharArray();

            int i = 0;
            while ((i = s.IndexOfAny(patternchars, i)) != -1)
            {
                char c = s[i];
                if (c == '"')
                {
                    i++;    // point to the next char
                    i = SkipQuoteString(ref s, i);
                    if (i == -1)
                        return false;
                    continue;
                }

                name = s.Substring(0, i);

                // trim the quote chars
                name = name.Trim("\"\t ".ToCharArray());

                value = s.Substring(i + 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index just past the matching closing bracket, starting after the opening
        /// one, or -1 when unbalanced; quotes inside are skipped.
        /// </summary>
        private static int SkipBracket(ref string s, char delimiter, char delimiter2, int offset)
        {
            char[] patternchars = new char[3];
            patternchars[0] = delimiter;
            patternchars[1] = delimiter2;
            patternchars[2] = '"';

            while ((offset = s.IndexOfAny(patternchars, offset)) != -1)
            {
                char c = s[offset];
                offset++;
                if (c == delimiter2)
                {
                    return offset;
                }
                else if (c == '"')
                {
                    offset = SkipQuoteString(ref s, offset);
                    if (offset != -1)
                        continue;
                    break;
                }
                else
                {
                    // A nested opening bracket recurses, so "[[1],2]" pairs up correctly.
                    offset = SkipBracket(ref s, delimiter, delimiter2, offset);
                }

                if (offset == -1)
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index just past the closing quote, or -1 if there is none; a backslash
        /// before '"' or '\' skips that character.
        /// </summary>
        private static int SkipQuoteString(ref string s, int offset)
        {
            int i = offset;

            char[] patternchars = "\\\"".ToCharArray();

            while ((i = s.IndexOfAny(patternchars, i)) != -1)
            {
                char c = s[i];
                i++;
                if (c == '"')
                {
                    // point to the char after the terminating '"'
                    return i;
                }

                // skip the escaped '"' or '\'
                if (i < s.Length && (s[i] == '"' || s[i] == '\\'))
                    i++;
            }

            // no terminated delimiting '"', bad string format
            return -1;
        }
    }
}
