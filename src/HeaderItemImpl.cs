/*
 * Holds one message header as a trimmed key and a value normalized for folding, plus a flag that
 * keeps the header in output even when its value is empty. Every constructor sets the key and
 * value through the HeaderKey and HeaderValue setters, so all instances pass the same checks.
 * SubValue parses the stored value with ContentLoader helpers, ToString joins key and value with a
 * colon, and Copy builds a new instance from the current key, value and flag.
 */
using System;
using System.Text;
using Windows.Foundation.Metadata;
using Windows.UI.Xaml.Shapes;

namespace CalsaFen
{
    /// <summary>
    /// A single message header (key and value).
    /// </summary>
    [Windows.Foundation.Metadata.Static(typeof(CalsaFen.IHeaderItemStatic), 117440515u)]
    [Windows.Foundation.Metadata.Activatable(typeof(CalsaFen.IHeaderItemFactory), 117440515u)]
    [Windows.Foundation.Metadata.Version(117440515u)]
    internal sealed class HeaderItemImpl : IHeaderItemClass
    {

        public HeaderItemImpl([System.Runtime.InteropServices.In] string keyvalue)
        {
            m_key = "";
            m_value = "";
            m_showAnyway = false;

            // Only the first colon splits the text, so "X-Time: 10:30" gives key "X-Time" and
            // value "10:30" after the value setter trims the leading space.
            int nIndex = keyvalue.IndexOf(":");
            if (nIndex == -1)
            {
                // Text with no colon at all is rejected with an ArgumentNullException, even when
                // the argument itself is not null.
                throw new ArgumentNullException(ResourceStrings.LookupString("", 63600), ResourceStrings.LookupString("", 62095));
            }
            else
            {
                HeaderKey = keyvalue.Substring(0, nIndex);
                HeaderValue = keyvalue.Substring(nIndex + 1);
            }
        }

        public HeaderItemImpl(string headerKey, string headerValue)
        {
            m_key = "";
            m_value = "";
            m_showAnyway = false;
            HeaderKey = headerKey;
            HeaderValue = headerValue;
        }

        public HeaderItemImpl(string headerKey, string headerValue, bool showAnyway)
        {
            m_key = "";
            m_value = "";
            HeaderKey = headerKey;
            HeaderValue = headerValue;
            m_showAnyway = showAnyway;
        }

        public static HeaderItemImpl FromString(string v)
        {
            return new HeaderItemImpl(v);
        }

        string m_key;
        public string HeaderKey
        {
            get
            {
                return m_key;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(ResourceStrings.LookupString("", 63005));
                }

                // A key made only of whitespace is refused in the same way as a null key.
                if (value.Trim().Length == 0)
                    throw new ArgumentNullException(ResourceStrings.LookupString("", 63005));

                // A CR or LF inside a key would split the header line, so such keys are refused
                // rather than stored.
                if (value.IndexOfAny(new char[2] { '\r', '\n' }) != -1)
                {
                    throw new Exception(ResourceStrings.LookupString("", 61270));
                }

                m_key = value.Trim();
            }
        }

        bool m_showAnyway;
        /// <summary>
        /// HeaderList.ToString writes a header with an empty value only when this flag is true.
        /// </summary>
        public bool ShowAnyway
        {
            get { return m_showAnyway; }
            set { m_showAnyway = value; }
        }

        private string m_value;

        public string HeaderValue
        {
            get
            {
                return m_value;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(ResourceStrings.LookupString("", 59483));

                // Spaces, tabs, CR and LF are trimmed from both ends, so a trailing LF can never
                // reach the folding loop below.
                value = value.Trim(new char[] { ' ', '\t', '\r', '\n' });
                StringBuilder strBuilder = new StringBuilder(value);
                for (int i = 0; i < strBuilder.Length; i++)
                {
                    // An LF followed by anything but a space or tab gets a tab inserted after it,
                    // which makes the next line a folded continuation. For example, "a\nb" becomes
                    // "a\n\tb", and i++ skips the inserted tab.
                    if ((strBuilder[i] == '\n') && (i + 1 < strBuilder.Length) && (strBuilder[i + 1] != ' ') && (strBuilder[i + 1] != '\t'))
                    {
                        strBuilder.Insert(i + 1, '\t');
                        i++;
                    }
                }
                m_value = strBuilder.ToString();
            }
        }

        public string SubValue(string subKey)
        {
            string strSubValue = "";
            if (subKey == null)
            {
                // A null subKey selects the main value, and a non-null subKey looks up the
                // parameter with that name. The helper writes its result into strSubValue by ref,
                // and strSubValue starts as an empty string.
                ContentLoader.TryReadValueUntilSemicolon((ByteCursor)m_value, ref strSubValue);
            }
            else
            {
                ContentLoader.TryGetParameter((ByteCursor)m_value, subKey, ref strSubValue);
            }

            return strSubValue;
        }

        public override string ToString()
        {
            // No space is added after the colon, so key "Subject" with value "Hi" becomes
            // "Subject:Hi".
            return $"{HeaderKey}:{HeaderValue}";
        }

        /// <summary>
        /// Over load to load HeaderItemImpl to a new instance.
        /// </summary>
        public HeaderItemImpl Copy()
        {
            return new HeaderItemImpl(HeaderKey, HeaderValue, ShowAnyway);
        }

    }
}
