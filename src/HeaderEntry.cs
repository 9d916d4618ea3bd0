/*
 * Holds one header line as a name, a value and a flag that forces the line to be rendered even
 * when its value is empty. The constructors and Copy all assign through the HeaderKey and
 * HeaderValue setters, so every instance has a trimmed name that is not blank and has no CR or LF.
 * They also guarantee a trimmed value that is not null and whose continuation lines start with
 * whitespace. ToString rebuilds the line as "Key: Value", and HeaderList relies on it for
 * rendering and on ShowAnyway for filtering.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CalsaFen
{
    //
    // Summary:
    //     Represents a header item
    sealed class HeaderEntry
    {
        private string m_HeaderKey;
        private string m_HeaderValue;
        /// <summary>
        /// Defaults to false in the constructors that don't take it, so empty values are dropped
        /// when HeaderList renders.
        /// </summary>
        private bool m_ShowAnyway;

        public HeaderEntry([In] string keyvalue)
        {
            m_HeaderKey = "";
            m_HeaderValue = "";

            // Splitting is at the first colon only. For example, "Subject: a:b" gives key
            // "Subject" and, after the value setter trims it, value "a:b".
            int nSplit = keyvalue.IndexOf(":");

            if (nSplit == -1)
            {
                // Text without a colon is reported as ArgumentNullException even though the
                // argument is not null.
                throw new ArgumentNullException("HeaderItem", "Invalid header string!");
            }

            this.HeaderKey = keyvalue.Substring(0, nSplit);
            this.HeaderValue = keyvalue.Substring(nSplit + 1);
        }

        public HeaderEntry([In] string headerKey, [In] string headerValue)
        {
            m_HeaderKey = "";
            m_HeaderValue = "";

            this.HeaderKey = headerKey;
            this.HeaderValue = headerValue;
        }

        /// <summary>
        /// Copy uses this constructor so that ShowAnyway carries over.
        /// </summary>
        public HeaderEntry([In] string headerKey, [In] string headerValue, [In] bool showAnyway)
        {
            m_HeaderKey = "";
            m_HeaderValue = "";

            this.HeaderKey = headerKey;
            this.HeaderValue = headerValue;
            this.ShowAnyway = showAnyway;
        }

        public static HeaderEntry FromString([In] string v)
        {
            return new HeaderEntry(v);
        }

        public string HeaderKey
        {
            get
            {
                return m_HeaderKey;
            }

            set
            {
                if (value != null)
                {
                    if (value.Trim().Length == 0)
                        throw new ArgumentNullException("HeaderKey");

                    char[] invalidChars = new char[2];

                    invalidChars[0] = '\r';
                    invalidChars[1] = '\n';

                    // The check runs before trimming, so a name with a trailing "\r\n" is rejected
                    // rather than trimmed away.
                    if (value.IndexOfAny(invalidChars) != -1)
                        throw new Exception("HeaderKey can't contain \\r or \\n .");

                    m_HeaderKey = value.Trim();
                }
                else
                {
                    throw new ArgumentNullException("HeaderKey");
                }
            }
        }

        public bool ShowAnyway
        {
            get
            {
                return m_ShowAnyway;
            }

            set
            {
                m_ShowAnyway = value;
            }
        }

        public string HeaderValue
        {
            get
            {
                return m_HeaderValue;
            }

            set
            {
                if (value != null)
                {
                    // CR and LF are trimmed from the ends only, so a line break inside the value
                    // survives and is folded by the loop below.
                    char[] trim_array = { ' ', '\t', '\r', '\n' };
                    string trimed_value = value.Trim(trim_array);
                    StringBuilder sb = new StringBuilder(trimed_value);

                    // add \t after \r\n
                    for (int j = 0; j < sb.Length; j++)
                    {
                        // The header is folded so that each continuation line starts with
                        // whitespace. For example, "a\r\nb" becomes "a\r\n\tb", while "a\r\n b" is
                        // left as it is.
                        if (sb[j] == '\n' && (j+1)<sb.Length
                            && sb[j + 1] != ' ' && sb[j + 1] != '\t') // and next char is not space or tab
                        {
                            sb.Insert(j + 1, '\t');
                            // Steps past the inserted tab so that it is not examined again.
                            j++;
                        }
                    }

                    m_HeaderValue = sb.ToString();
                }
                else
                {
                    throw new ArgumentNullException("HeaderValue");
                }
            }
        }

        public string SubValue(string subKey)
        {
            string value = "";

            // A null subKey asks for the main field value. Any other subKey is passed to the
            // parameter parser. Either way the result starts as "", and whatever the helper leaves
            // in it is returned.
            if (subKey == null)
            {
                MimeHelper.ParseFieldValue(m_HeaderValue, ref value);
            }
            else
            {
                MimeHelper.ParseParameter(m_HeaderValue, subKey, ref value);
            }

            return value;
        }
        
        public override string ToString()
        {
            return String.Format("{0}: {1}", HeaderKey, HeaderValue);
        }
                
        /// <summary>
        /// The stored value is already trimmed and folded, so running it through the setter again
        /// leaves it unchanged.
        /// </summary>
        public HeaderEntry Copy()
        {
            return new HeaderEntry(HeaderKey, HeaderValue, m_ShowAnyway);
        }        
    }
   
}
