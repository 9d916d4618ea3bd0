/*
 * Pulls values out of JSON text by scanning characters instead of building a tree. ParseArray
 * splits an array into its top-level elements, and GetJsonValue follows a colon-separated key path
 * through nested objects. Both use the same loop: they look for quotes, brackets, braces and
 * commas, jump over whole strings with __ParseJsonString and whole nested groups with
 * __IndexOfBracketCharPair, and split only at the commas left over. Results are raw JSON text, so
 * string values keep their quotes and a nested object comes back as text that can be passed in
 * again. All members are static apart from the two forwarders, and no state survives between
 * calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace CalsaFen
{
   [Windows.Foundation.Metadata.MarshalingBehavior(Windows.Foundation.Metadata.MarshalingType.Agile)]
   [Windows.Foundation.Metadata.Threading(Windows.Foundation.Metadata.ThreadingModel.Both)]
   [Windows.Foundation.Metadata.Static(typeof(CalsaFen.ISimpleJsonParserStatic), 117637121u)]
   [Windows.Foundation.Metadata.Activatable(117637121u)]
   [Windows.Foundation.Metadata.Version(117637121u)]
   internal sealed class SimpleJsonParser2 : CalsaFen.ISimpleJsonParserClass
   {
      /// <summary>
      /// This and ParseArrayEx below forward to the static methods without change, so the instance
      /// and static forms give the same results.
      /// </summary>
      public string GetJsonValueEx(string s, string key) {
         return GetJsonValue(s,key);
      }
      public string[] ParseArrayEx(string s) {
         return ParseArray(s);
      }
      /// <summary>
      /// Returns each top-level element as trimmed raw text; for ["a,b", {"x":1}, 3] it gives "a,b"
      /// with its quotes, {"x":1} and 3, because the commas inside the string and the object are
      /// skipped. Text without brackets is split the same way, and a null s throws at Trim.
      /// </summary>
      public static string[] ParseArray([In] string s)
      {
         s = s.Trim("\x0D\x0A\x09\x20".ToCharArray());
         if(s.Length == 0)
         {
            return new string[]{};
         }

         // Only one bracket is cut from each end, so [[1,2]] leaves [1,2], which is then a single
         // element.
         if(s[0] == '[')
         {
            s = s.Substring(1);
         }

         if(s.Length == 0)
         {
            return new string[]{};
         }

         if(s[s.Length - 1] == ']')
         {
            s = s.Substring(0, s.Length - 1);
         }

         char[] sep_chars = new char[]{'"', '[', '{', ','};
         List<string> list = new List<string>();
         int list_tail = 0;
         int token = 0;

         while((token = s.IndexOfAny(sep_chars, token)) != -1)
         {
            char c = s[token];
            token++;

            // " means a JSON string is met
            if(c == '"')
            {
               //loop until find the seperate char '"' again.
               token = __ParseJsonString(ref s, token);
               // An unterminated string or group stops the scan, and everything from list_tail
               // onward becomes the final element.
               if(token == -1) break;
               continue;
            }

            // { a json object is met
            if(c == '{')
            {
               //loop until find right '}'
               token = __IndexOfBracketCharPair(ref s, '{','}', token);
               if(token == -1) break;
               continue;
            }

            // [ a json array is met
            if(c == '[')
            {
               token = __IndexOfBracketCharPair(ref s, '[',']', token);
               if(token == -1) break;
               continue;
            }

            // when runs here, we met a ',' that probably is a split char.
            string segment = s.Substring(list_tail, token - list_tail);
            // token is already past the comma, so the slice ends with it; " 3," trims to "3," and
            // the comma is cut below.
            segment = segment.Trim("\x0D\x0A\x09\x20".ToCharArray());

            // The length is checked before the comma is cut, so two commas in a row add an empty
            // string: [1,,2] gives 1, "" and 2.
            if(segment.Length > 0) {
               if(segment[segment.Length-1] == ',') {
                  segment = segment.Substring(0,segment.Length-1);
               }

               list.Add(segment);
            }

            list_tail = token;
         }

         // add the last segment
         string last_segment = s.Substring(list_tail);
         // The text after the last comma is the final element; after a trailing comma it is empty,
         // so [1,] gives only 1.
         last_segment = last_segment.Trim("\x0D\x0A\x09\x20".ToCharArray());
         if (last_segment.Length > 0)
         {
            if (last_segment[last_segment.Length - 1] == ',')
            {
               last_segment = last_segment.Substring(0, last_segment.Length - 1);
            }

            list.Add(last_segment);
         }

         string[] items = new string[list.Count];
         for(int i=0; i< list.Count; i++)
         {
            items[i] = list[i];
         }

         return items;
      }
      /// <summary>
      /// Splits key at each colon and looks up each part in the value found for the part before it;
      /// for s = {"a":{"b":5}} and key "a:b" it finds {"b":5} for a, then 5 for b. An empty part, a
      /// name that is not found or a trailing colon gives an empty string.
      /// </summary>
      public static string GetJsonValue([In] string s, [In] string key)
      {
         int pos = 0;
         int index = 0;
         string s1 = s;
         while((pos = key.IndexOf(":", index)) != -1)
         {
            string key1 = key.Substring(index, pos - index);
            key1 = key1.Trim(" \t\r\n:".ToCharArray());
            if(key1.Length == 0)
            {
               return "";
            }

            bool found = false;
            string val = __GetValue(s1, key1, ref found);
            val = val.Trim(" \t\r\n".ToCharArray());
            // On a miss val is already empty, because __GetValue returns an empty string when
            // nothing matches.
            if(!found)
            {
               return val;
            }

            s1 = val;
            pos = pos + 1;
            // A key that ends in a colon has no last part, and index -1 leads to the empty result
            // below.
            if(pos >= key.Length)
            {
               index = -1;
               break;
            }

            index = pos;
         }

         if(index != -1)
         {
            string lastKey = key.Substring(index);
            lastKey = lastKey.Trim(" \t\r\n:".ToCharArray());
            if(lastKey.Length == 0)
            {
               return "";
            }

            bool found = false;
            return __GetValue(s1, lastKey, ref found).Trim(" \t\r\n".ToCharArray());
         }
         else
         {
            return "";
         }
      }
      /// <summary>
      /// Returns the value text of the first top-level member whose name equals key, ignoring case,
      /// and sets found; leading whitespace in the value is kept. The scan matches ParseArray, with
      /// braces in place of brackets. With duplicate names the first one wins; a non-object such as
      /// 5 has no colon, so the result is empty and found stays false.
      /// </summary>
      private static string __GetValue(string s, string key, ref bool found)
      {
         found = false;
         s = s.Trim("\x0D\x0A\x09\x20".ToCharArray());
         if (s.Length == 0)
         {
            return "";
         }

         if(s[0] == '{')
         {
            s = s.Substring(1);
         }

         if(s.Length == 0)
         {
            return "";
         }

         if(s[s.Length-1] == '}')
         {
            s = s.Substring(0, s.Length - 1);
         }

         char[] sep_chars = new char[]{'"', '[', '{', ','};
         int list_tail = 0;
         int token = 0;

         while((token = s.IndexOfAny(sep_chars, token)) != -1)
         {
            char c = s[token];
            token++;

            // " means a JSON string is met
            if(c == '"')
            {
               //loop until find the seperate char '"' again.
               token = __ParseJsonString(ref s, token);
               if(token == -1) break;
               continue;
            }

            // { a json object is met
            if(c == '{')
            {
               //loop until find right '}'
               token = __IndexOfBracketCharPair(ref s, '{','}', token);
               if(token == -1) break;
               continue;
            }

            // [ a json array is met
            if(c == '[')
            {
               token = __IndexOfBracketCharPair(ref s, '[',']', token);
               if(token == -1) break;
               continue;
            }

            // when runs here, it means that we met a ',' that probably be a split char.
            string segment = s.Substring(list_tail, token - list_tail);
            segment = segment.Trim("\x0D\x0A\x09\x20".ToCharArray());

            if(segment.Length > 0) {
               if(segment[segment.Length-1] == ',') {
                  segment = segment.Substring(0,segment.Length-1);
               }
               string name = "";
               string value = "";
               if (__GetNameValue(segment, ref name, ref value))
               {
                  if (string.Compare(name, key, StringComparison.OrdinalIgnoreCase) == 0)
                  {
                     found = true;
                     return value;
                  }
               }
            }

            list_tail = token;
         }

         // add the last segment
         string last_segment = s.Substring(list_tail);
         last_segment = last_segment.Trim("\x0D\x0A\x09\x20".ToCharArray());
         if (last_segment.Length > 0)
         {
            if (last_segment[last_segment.Length - 1] == ',')
            {
               last_segment = last_segment.Substring(0, last_segment.Length - 1);
            }

            string last_name = "";
            string last_value = "";
            if (__GetNameValue(last_segment, ref last_name, ref last_value))
            {
               if (string.Compare(last_name, key, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  found = true;
                  return last_value;
               }
            }
         }

         return "";
      }
      /// <summary>
      /// Splits at the first colon outside a quoted string, so a colon inside a quoted name does
      /// not split. name gets the name without quotes; unparsed_s gets the value text untrimmed.
      /// Returns false when there is no such colon or a string is unterminated.
      /// </summary>
      private static bool __GetNameValue(string s, ref string name, ref string unparsed_s)
      {
         if (s.Length == 0)
         {
            return false;
         }

         int token = 0;
         while ((token = s.IndexOfAny("\":".ToCharArray(), token)) != -1)
         {
            char ch = s[token];
            if (ch == '"')
            {
               // token + 1 skips the opening quote and the scan resumes past the closing one, so
               // in "a:b":1 the colon at index 5 is the one used.
               token = __ParseJsonString(ref s, token + 1);
               if (token == -1)
               {
                  return false;
               }
               continue;
            }

            name = s.Substring(0, token);
            // Only quotes, tabs and spaces come off the ends, so a line break between a name and
            // its colon stays in name.
            name = name.Trim("\"\x09\x20".ToCharArray());
            unparsed_s = s.Substring(token + 1);
            return true;
         }

         return false;
      }
      /// <summary>
      /// Takes offset just past an opening left and returns the index just past its matching right,
      /// or -1 if the text ends first. Each nested left recurses, so for {a{b}c} with offset 1 the
      /// inner call returns 5 and the outer call returns 7. Only the given kind of bracket is
      /// counted, and each level of nesting adds one call to the stack.
      /// </summary>
      private static int __IndexOfBracketCharPair(ref string s, char left, char right, int offset)
      {
         char[] sep_chars = new char[]{left, right,'"'};
         int tokenEx = offset;
         while ((tokenEx = s.IndexOfAny(sep_chars, tokenEx)) != -1)
         {
            char ch = s[tokenEx];
            tokenEx = tokenEx + 1;
            if (ch == right)
            {
               return tokenEx;
            }

            if (ch == '"')
            {
               tokenEx = __ParseJsonString(ref s, tokenEx);
               if (tokenEx == -1)
               {
                  return -1;
               }
               continue;
            }

            tokenEx = __IndexOfBracketCharPair(ref s, left, right, tokenEx);
            if (tokenEx == -1)
            {
               return -1;
            }
         }

         return -1;
      }
      /// <summary>
      /// Takes offset just after an opening quote and returns the index just past the closing
      /// quote, or -1. For "a\"b" with offset 1, the escaped quote at index 3 is stepped over and 6
      /// is returned.
      /// </summary>
      private static int __ParseJsonString(ref string s, int offset)
      {
         int token = offset;
         while ((token = s.IndexOfAny("\\\"".ToCharArray(), token)) != -1)
         {
            char ch = s[token];
            token++;
            if (ch == '"')
            {
               return token;
            }

            // a backslash escapes a following quote or backslash
            if (token < s.Length)
            {
               char next = s[token];
               // Skipping an escaped backslash keeps "a\\" closed by its last quote. Other escapes
               // such as \n need no step, since n is not searched for.
               if (next == '"' || next == '\\')
               {
                  token++;
               }
            }
         }

         return -1;
      }
   }
}
