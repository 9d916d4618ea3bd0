/*
 * Keeps message headers in insertion order behind IList, with key lookups that ignore case and
 * text forms that split at the first colon. Duplicate keys are allowed: Add always appends,
 * GetValueOfKey and ReplaceHeader act on the first match, and RemoveKey deletes every match.
 * ToString renders a range of headers as lines that each end in CRLF, and the plain list members
 * forward to the inner List.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
    public sealed class HeaderCollection : IList<HeaderItem>
    {
        private List<HeaderItem> headerList = new List<HeaderItem>();

        public HeaderCollection()
        {
        }

        public HeaderItem this[int index]
        {
            get
            {
                return this.headerList[index];
            }
            set
            {
                this.headerList[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return this.headerList.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(HeaderItem item)
        {
            this.headerList.Add(item);
        }

        [Overload("Add1")]
        public void Add(string keyvalue)
        {
            if (String.IsNullOrEmpty(keyvalue))
            {
                return;
            }

            // The split only checks that a colon exists; the real cut is at the first colon, so
            // 'Subject: a:b' adds key 'Subject' and value ' a:b', leading space kept. Text with no
            // colon is dropped silently.
            string[] parts = keyvalue.Split(':');
            if (parts.Length < 2)
            {
                return;
            }

            this.Add(keyvalue.Substring(0, keyvalue.IndexOf(':')), keyvalue.Substring(keyvalue.IndexOf(':') + 1));
        }

        [Overload("Add2")]
        public void Add(string headerKey, string headerValue)
        {
            this.headerList.Add(new HeaderItem(headerKey, headerValue));
        }

        public string GetValueOfKey(string headerKey)
        {
            // The first match wins, ignoring case, and a missing key returns an empty string, so a
            // missing header looks the same as an empty one.
            int index = this.SearchKey(headerKey);
            if (index < 0)
            {
                return "";
            }

            return this.headerList[index].Value;
        }

        public void RemoveKey(string headerKey)
        {
            // The loop walks backwards so that RemoveAt does not shift entries still to be
            // checked, and it removes every header with that key in any case.
            for (int i = this.headerList.Count - 1; i >= 0; i--)
            {
                if (String.Equals(this.headerList[i].Key, headerKey, StringComparison.OrdinalIgnoreCase))
                {
                    this.headerList.RemoveAt(i);
                }
            }
        }

        [Overload("ReplaceHeader2")]
        public void ReplaceHeader(string keyvalue)
        {
            // The input is cut at the first colon as in Add(string), and input without a colon
            // changes nothing.
            if (String.IsNullOrEmpty(keyvalue) || keyvalue.IndexOf(':') < 0)
            {
                return;
            }

            this.ReplaceHeader(keyvalue.Substring(0, keyvalue.IndexOf(':')), keyvalue.Substring(keyvalue.IndexOf(':') + 1));
        }

        [Overload("ReplaceHeader3")]
        public void ReplaceHeader(string headerKey, string headerValue)
        {
            // Only the first match is replaced and later duplicates stay; a missing key is
            // appended at the end. The new item always has ShowAnyway false, even if the old one
            // had it set.
            int index = this.SearchKey(headerKey);
            if (index < 0)
            {
                this.Add(headerKey, headerValue);
                return;
            }

            this.headerList[index] = new HeaderItem(headerKey, headerValue);
        }

        public int SearchKey(string headerKey)
        {
            for (int i = 0; i < this.headerList.Count; i++)
            {
                if (String.Equals(this.headerList[i].Key, headerKey, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        public void Clear()
        {
            this.headerList.Clear();
        }

        public bool Contains(HeaderItem item)
        {
            return this.headerList.Contains(item);
        }

        public void CopyTo(HeaderItem[] array, int arrayIndex)
        {
            this.headerList.CopyTo(array, arrayIndex);
        }

        public int IndexOf(HeaderItem item)
        {
            return this.headerList.IndexOf(item);
        }

        public void Insert(int index, HeaderItem item)
        {
            this.headerList.Insert(index, item);
        }

        public bool Remove(HeaderItem item)
        {
            return this.headerList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.headerList.RemoveAt(index);
        }

        public IEnumerator<HeaderItem> GetEnumerator()
        {
            return this.headerList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.headerList.GetEnumerator();
        }

        [Overload("ToString1")]
        public override string ToString()
        {
            // An empty list gives endIndex -1 and therefore an empty string.
            return this.ToString(0, this.headerList.Count - 1);
        }

        [Overload("ToString2")]
        public string ToString(int startIndex, int endIndex)
        {
            StringBuilder result = new StringBuilder();
            // Each header is written as 'Key: Value' plus CRLF, so two headers give 'A: 1\r\nB:
            // 2\r\n'. Out-of-range indexes are clamped to the list.
            int last = Math.Min(endIndex, this.headerList.Count - 1);
            for (int i = Math.Max(startIndex, 0); i <= last; i++)
            {
                result.Append(this.headerList[i].ToString());
                result.Append("\r\n");
            }

            return result.ToString();
        }
    }
}
