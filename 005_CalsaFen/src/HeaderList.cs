/*
 * Keeps a message's header entries in insertion order in a private list and exposes them through
 * IList plus lookups by header name. All key lookups (ReplaceHeader, SearchKey, RemoveKey,
 * GetValueOfKey) compare names with ordinal case-insensitive matching and act only on the first
 * match, so duplicate names such as several "Received" entries are left beyond the first. The
 * ToString overloads render entries one per line through HeaderEntry.ToString. Copy gives a list
 * whose entries can be edited without touching the source.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
    /// <summary>
    /// Duplicate keys are allowed, since none of the Add overloads checks for an existing name.
    /// </summary>
    sealed class HeaderList : IList<HeaderEntry>
    {
        private List<HeaderEntry> list = new List<HeaderEntry>();

        public HeaderList() : base() {}

        public void Add(String keyvalue)
        {
            HeaderEntry item = new HeaderEntry(keyvalue);

            list.Add(item);
        }
                
        public void Add(String headerKey, String headerValue)
        {
            HeaderEntry item = new HeaderEntry(headerKey, headerValue);

            list.Add(item);
        }

        /// <summary>
        /// Add(String) and Add(HeaderEntry) both take one argument, so for Windows Runtime callers
        /// this attribute marks the entry overload as the one projected by default.
        /// </summary>
        [DefaultOverload]
        public void Add(HeaderEntry item)
        {
            list.Add(item);
        }

        public int Count
        {
            get 
            {
                return list.Count;
            }
        }

        public void Clear()
        {
            list.Clear();
        }

        public HeaderEntry this[int index]
        {
            get
            {
                return list[index];
            }

            set
            {
                list[index] = value;
            }
        }

        public IEnumerator<HeaderEntry> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Always false, so callers may add, insert and remove freely.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Insert(int index, HeaderEntry item)
        {
            list.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public bool Remove(HeaderEntry item)
        {
            return list.Remove(item);
        }

        public bool Contains(HeaderEntry item)
        {
            return list.Contains(item);
        }

        public void CopyTo(HeaderEntry[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int IndexOf(HeaderEntry item)
        {            
            return list.IndexOf(item);
        }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < list.Count; ++i)
            {
                HeaderEntry item = list[i];

                // An entry with an empty value is left out unless ShowAnyway is set. Because the
                // HeaderValue setter rejects null, Length is safe to read here.
                if (item.HeaderValue.Length <= 0 && !item.ShowAnyway)
                    continue;

                sb.Append(item.ToString());
                sb.Append(MimeHelper.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders entries from startIndex up to but not including endIndex, with the same skipping
        /// rule as ToString(). An index outside the list makes the list indexer throw, and nothing
        /// is returned.
        /// </summary>
        public String ToString(int startIndex, int endIndex)
        {
            StringBuilder sb = new StringBuilder();

            for (int i=startIndex; i < endIndex; ++i)
            {
                HeaderEntry item = list[i];

                if (item.HeaderValue.Length <= 0 && !item.ShowAnyway)
                    continue;

                sb.Append(item.ToString());
                sb.Append(MimeHelper.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each entry is rebuilt through HeaderEntry.Copy, so changing a value in the copy leaves
        /// this list unchanged.
        /// </summary>
        public HeaderList Copy()
        {                       
            int nCount = list.Count;
            HeaderList header = new HeaderList();

            for (int i = 0; i < nCount; ++i)
            {
                HeaderEntry item = list[i];
                header.Add(item.Copy());
            }

            return header;
        }

        /// <summary>
        /// Overloads with the same arity again need a default for Windows Runtime callers, and this
        /// one is it.
        /// </summary>
        [DefaultOverload]
        public void ReplaceHeader(HeaderEntry item)
        {
            int nCount = list.Count;

            for (int i = 0; i < nCount; ++i)
            {
                HeaderEntry currentItem = list[i];

                // Only the value is copied into the existing entry. Its key casing, ShowAnyway
                // flag and position stay as they were, and if no name matches nothing is added.
                if (String.Compare(item.HeaderKey, currentItem.HeaderKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    currentItem.HeaderValue = item.HeaderValue;
                    return;
                }
            }
        }

        /// <summary>
        /// Works like the entry overload. For example, ("subject", "Hi") updates an existing
        /// "Subject" entry in place and keeps "Subject" as its key.
        /// </summary>
        public void ReplaceHeader(String headerKey, String headerValue)
        {
            int nCount = list.Count;

            for (int i = 0; i < nCount; ++i)
            {
                HeaderEntry currentItem = list[i];

                if (String.Compare(currentItem.HeaderKey, headerKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    currentItem.HeaderValue = headerValue;
                    return;
                }
            }
        }

        public void ReplaceHeader(String keyvalue)
        {
            // The string is parsed before the search, so text without a colon throws even when the
            // list is empty.
            HeaderEntry item = new HeaderEntry(keyvalue);
            int nCount = list.Count;

            for (int i = 0; i < nCount; ++i)
            {
                HeaderEntry currentItem = list[i];

                if (String.Compare(item.HeaderKey, currentItem.HeaderKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    currentItem.HeaderValue = item.HeaderValue;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first case-insensitive match, or -1 if there is none.
        /// </summary>
        public int SearchKey(String headerKey)
        {
            int nCount = list.Count;

            for (int i = 0; i < nCount; ++i)
            {
                HeaderEntry currentItem = list[i];

                if (String.Compare(currentItem.HeaderKey, headerKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes only the first matching entry. A missing key is ignored and does not throw.
        /// </summary>
        public void RemoveKey(String headerKey)
        {
            int i = SearchKey(headerKey);

            if (i == -1)
                return;

            list.RemoveAt(i);
        }

        public string GetValueOfKey(String headerKey)
        {
            // A missing key and a present key with an empty value both return "".
            String szResult = "";
            int i = SearchKey(headerKey);

            if (i != -1)
            {
                HeaderEntry item = list[i];
                szResult = item.HeaderValue;
            }

            return szResult;
        }
    }
}
