/*
 * Holds one header as a key, a value and a show-anyway flag, built either from parts or by parsing
 * 'Key: Value' text. The parsing constructor, also reached through FromString, reads a leading '!'
 * as the flag, cuts at the first colon and drops one space after it; text with no colon gives an
 * empty key and value. SubValue reads a named parameter out of a value separated by semicolons,
 * and ToString writes the pair back with ': ' between them.
 */
using System;

namespace CalsaFen
{
    public sealed class HeaderItem
    {
        /// <summary>
        /// Header key
        /// </summary>
        private string headerKey;

        /// <summary>
        /// Header value
        /// </summary>
        private string headerValue;

        /// <summary>
        /// If this header show to recipient anyway
        /// </summary>
        private bool showAnyway;

        public HeaderItem(string headerKey, string headerValue)
            : this(headerKey, headerValue, false)
        {
        }

        public HeaderItem(string headerKey, string headerValue, bool showAnyway)
        {
            this.headerKey = headerKey;
            this.headerValue = headerValue;
            this.showAnyway = showAnyway;
        }

        public HeaderItem(string keyvalue)
        {
            if (String.IsNullOrEmpty(keyvalue))
            {
                this.headerKey = "";
                this.headerValue = "";
                this.showAnyway = false;
                return;
            }

            // A leading '!' sets the flag and is stripped, so '!X-Tag: 1' gives key 'X-Tag', value
            // '1' and ShowAnyway true.
            if (keyvalue[0] == '!')
            {
                this.showAnyway = true;
                keyvalue = keyvalue.Substring(1);
            }

            string[] parts = keyvalue.Split(':');
            // Without a colon, the flag set above is cleared as well, so '!abc' leaves an empty
            // item with ShowAnyway false.
            if (parts.Length < 2)
            {
                this.headerKey = "";
                this.headerValue = "";
                this.showAnyway = false;
                return;
            }

            this.headerKey = keyvalue.Substring(0, keyvalue.IndexOf(':'));
            this.headerValue = keyvalue.Substring(keyvalue.IndexOf(':') + 1);

            // Only one leading space is removed, so 'A:  b' keeps ' b'; trailing spaces stay.
            if (this.headerValue.Length > 0 && this.headerValue[0] == ' ')
            {
                this.headerValue = this.headerValue.Substring(1);
            }
        }

        /// <summary>
        /// Name of header key. e.g MIME-Version, X-Authentication-Warning, Date. 
        /// </summary>
        internal string Key 
        {
            get 
            {
                return headerKey;
            }
            set
            {
                headerKey = value;
            }
        }

        /// <summary>
        /// The value of the header key.
        /// </summary>
        internal string Value
        {
            get
            {
                return headerValue;
            }
            set
            {
                headerValue = value;
            }
        }

        /// <summary>
        /// If this header show to recipient anyway
        /// </summary>
        internal bool ShowAnyway
        {
            get
            {
                return showAnyway;
            }
            set
            {
                showAnyway = value;
            }
        }

        public static HeaderItem FromString(string v)
        {
            return new HeaderItem(v);
        }

        public string SubValue(string subKey)
        {
            if (String.IsNullOrEmpty(this.headerValue))
            {
                return "";
            }

            string[] parts = this.headerValue.Split(';');
            foreach (string part in parts)
            {
                // Splitting with a count of 2 keeps any further '=' inside the parameter value, so
                // 'boundary=a=b' yields 'a=b'.
                string[] lr = part.Trim().Split(new char[] { '=' }, 2);
                // Parameter names match case-sensitively, unlike header keys in HeaderCollection.
                if (lr.Length >= 2 && lr[0].Equals(subKey))
                {
                    // For the value 'text/plain; charset="utf-8"', the second part trims to
                    // 'charset="utf-8"', and dropping its first and last characters returns utf-8.
                    if (lr[1].Length >= 2 && lr[1][0] == '\"')
                    {
                        return lr[1].Substring(1, lr[1].Length - 2);
                    }
                    else
                    {
                        return lr[1];
                    }
                }
            }

            return "";
        }

        public override string ToString()
        {
            return this.headerKey + ": " + this.headerValue;
        }
    }
}
