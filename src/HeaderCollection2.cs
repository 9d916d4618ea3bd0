/*
 * Keeps message headers as an ordered list of HeaderItem2 entries, allowing duplicate keys and
 * keeping insertion order for output. Lookup by key compares ordinally ignoring case and uses the
 * first match, which SearchKey supplies to RemoveKey and GetValueOfKey. ReplaceHeader edits an
 * existing entry in place and never appends, so a key must be added before it can be replaced.
 * ToString emits only entries that have a value or have ShowAnyway set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CalsaFen
{
   internal sealed class
       HeaderCollection2
        : IList<HeaderItem2>, IHeaderCollectionClass
    {
        List<HeaderItem2> fHeaderList = new List<HeaderItem2>();
        public HeaderCollection2()
        {
        }

        /// <summary>
        /// Parses keyvalue through the HeaderItem2(string) constructor. None of the Add overloads
        /// check for an existing key.
        /// </summary>
        public void Add(string keyvalue)
        {
            fHeaderList.Add(new HeaderItem2(keyvalue));
        }

        public void Add(string headerKey, string headerValue)
        {
            fHeaderList.Add(new HeaderItem2(headerKey, headerValue));
        }
        
        /// <summary>
        /// DefaultOverload marks this overload as the one Windows Runtime callers get when
        /// overloads share a parameter count.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload]
        public void Add(HeaderItem2 item)
        {
            fHeaderList.Add(item);
        }

		public int Count
		{
			get { return fHeaderList.Count; }
		}

        public void Clear()
        {
            fHeaderList.Clear();
        }

        public HeaderItem2 this[int index]
        {
            set
            {
                fHeaderList[index]=value;
            }
            get
            {
                return fHeaderList[index];
            }
        }

        public IEnumerator<HeaderItem2> GetEnumerator()
        {
            return fHeaderList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Insert(int index, HeaderItem2 item)
        {
            fHeaderList.Insert(index,item);
        }

        public void RemoveAt(int index)
        {
            fHeaderList.RemoveAt(index);
        }

        public bool Remove(HeaderItem2 item)
        {
            return fHeaderList.Remove(item);
        }

        public bool Contains(HeaderItem2 item)
        {
            return fHeaderList.Contains(item);
        }

        public void CopyTo(HeaderItem2[] array, int arrayIndex)
        {
            fHeaderList.CopyTo(array, arrayIndex);
        }

        public int IndexOf(HeaderItem2 item)
        {
            return fHeaderList.IndexOf(item);
        }


        public override string ToString()
        {
            StringBuilder sbuilder = new StringBuilder();

            for(int i=0; i<fHeaderList.Count; i++)
            {
                HeaderItem2 e = fHeaderList[i];
                if(e.HeaderValue.Length>0 || e.ShowAnyway)
                {
                    sbuilder.Append(e.ToString());
                    // Each emitted header ends with MimeHelper.NewLine, so an empty list gives an
                    // empty string and a non-empty one always ends with a line break.
                    sbuilder.Append(MimeHelper.NewLine);
                }
            }
            return sbuilder.ToString();
        }

        /// <summary>
        /// endIndex is exclusive: ToString(0, 2) considers entries 0 and 1 only. Indexes outside
        /// the list throw ArgumentOutOfRangeException.
        /// </summary>
        public string ToString(int startIndex, int endIndex)
        {
            StringBuilder sbuilder = new StringBuilder();

            for(int i=startIndex; i<endIndex; i++)
            {
                HeaderItem2 e = fHeaderList[i];
                if(e.HeaderValue.Length>0 || e.ShowAnyway)
                {
                    sbuilder.Append(e.ToString());
                    sbuilder.Append(MimeHelper.NewLine);
                }

            }
            return sbuilder.ToString();
        }

        /// <summary>
        /// Each entry is added as the result of its own Copy() call, so the new collection has a
        /// separate list of its own.
        /// </summary>
        public HeaderCollection2 Copy()
        {
            int nSum = fHeaderList.Count;

            HeaderCollection2 newHeaderColl = new HeaderCollection2();

            for (int i = 0; i < nSum; i++)
            {
                newHeaderColl.Add(fHeaderList[i].Copy());
            }

            return newHeaderColl;
        }

        [Windows.Foundation.Metadata.DefaultOverload]
        public void ReplaceHeader(HeaderItem2 item)
        {

            for (int i = 0; i < fHeaderList.Count; i++)
            {
                HeaderItem2 node1 = fHeaderList[i];
                // The matched HeaderItem2 is changed in place, so anyone holding that item sees
                // the new value. When no key matches, the call does nothing.
                if (String.Compare(item.HeaderKey, node1.HeaderKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    node1.HeaderValue = item.HeaderValue;
                    return;
                }
            }
        }

        public void ReplaceHeader(string headerKey, string headerValue)
        {
            for (int i = 0; i < fHeaderList.Count; i++)
            {
                HeaderItem2 node1 = fHeaderList[i];
                if (String.Compare(node1.HeaderKey, headerKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    node1.HeaderValue = headerValue;
                    return;
                }
            }
        }

        public void ReplaceHeader(string keyvalue)
        {
            // The key and value come from the HeaderItem2(string) constructor; only the first
            // matching entry is updated.
            HeaderItem2 newval = new HeaderItem2(keyvalue);
            for (int i = 0; i < fHeaderList.Count; i++)
            {
                HeaderItem2 node1 = fHeaderList[i];
                if (String.Compare(newval.HeaderKey, node1.HeaderKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    node1.HeaderValue = newval.HeaderValue;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first key match, or -1.
        /// </summary>
        public int SearchKey(string headerKey)
        {
            int index = -1;
            int nsum = fHeaderList.Count;
            for (int i = 0; i < nsum; i++)
            {
                HeaderItem2 node1 = fHeaderList[i];
                if (String.Compare(node1.HeaderKey, headerKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        public void RemoveKey(string headerKey)
        {
            // Only the first entry with that key is removed; later duplicates stay.
            int index = SearchKey(headerKey);
            if (index != -1)
            {
                fHeaderList.RemoveAt(index);
            }
        }

        public string GetValueOfKey(string headerKey)
        {
            // A missing key yields an empty string rather than null, which lets callers such as
            // MimePart call Trim or ToLower on the result directly.
            string result = "";
            int index = SearchKey(headerKey);

            if (index != -1)
            {
                result = fHeaderList[index].HeaderValue;
            }

            return result;
        }
    }
}
