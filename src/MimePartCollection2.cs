/*
 * Holds a part's child MIME parts in a list and passes each IList member straight through to it.
 * It adds two linear searches that return the index of the first part whose Source or Name equals
 * the given text, ignoring case, or -1 when none does.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CalsaFen
{
    internal sealed class MimePartCollection2 : IList<IMimePartPtr>, IMimePartCollectionClass
    {
        private List<IMimePartPtr> m_mimeparts = new List<IMimePartPtr>();

        public IEnumerator<IMimePartPtr> GetEnumerator()
        {
            return m_mimeparts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public int Count
        {
            get
            {
                return m_mimeparts.Count;
            }
        }

        public void Add(IMimePartPtr item)
        {
            m_mimeparts.Add(item);
        }

        public void Insert(int index, IMimePartPtr item)
        {
            m_mimeparts.Insert(index, item);
        }

        public bool Remove(IMimePartPtr item)
        {
            return m_mimeparts.Remove(item);
        }

        public void RemoveAt(int index)
        {
            m_mimeparts.RemoveAt(index);
        }

        public void Clear()
        {
            m_mimeparts.Clear();
        }

        public bool Contains(IMimePartPtr item)
        {
            return m_mimeparts.Contains(item);
        }

        public void CopyTo(IMimePartPtr[] array, int arrayIndex)
        {
            m_mimeparts.CopyTo(array, arrayIndex);
        }

        public int IndexOf(IMimePartPtr item)
        {
            return m_mimeparts.IndexOf(item);
        }

        public IMimePartPtr this[int index]
        {
            get
            {
                return m_mimeparts[index];
            }
            set
            {
                m_mimeparts[index] = value;
            }
        }

        /// <summary>
        /// An empty source returns -1 at once, so parts with an empty Source are never matched. For
        /// parts with sources a.png and B.PNG, ExistSource("b.png") returns 1.
        /// </summary>
        public int ExistSource(String source)
        {
            int nRet = -1;

            int nCounter = 0;

            int nCount = m_mimeparts.Count;

            if (source.Length == 0)
            {
                return nRet;
            }

            while (nCounter < nCount)
            {
                IMimePartPtr mimePart = m_mimeparts[nCounter];
                if (String.Compare(source, mimePart.Source, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    nRet = nCounter;
                    break;
                }
                nCounter++;
            }

            return nRet;
        }

        /// <summary>
        /// Unlike ExistSource there is no empty check, so an empty fileName matches the first part
        /// whose Name is empty. A null fileName matches only a part whose Name is also null.
        /// </summary>
        public int ExistAttachment(String fileName)
        {
            int nRet = -1;

            int nCounter = 0;

            int nCount = m_mimeparts.Count;

            while (nCounter < nCount)
            {
                IMimePartPtr mimePart = m_mimeparts[nCounter];
                if (String.Compare(fileName, mimePart.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    nRet = nCounter;
                    break;
                }
                nCounter++;
            }

            return nRet;
        }
    }
}
