/*
 * Holds the ordered child parts of a MIME entity in a List, forwarding each IList member to it
 * unchanged. It adds two lookups, one by Source and one by Name. Both scan from index 0, compare
 * ordinally ignoring case, and return the first matching index or -1.
 */
using System;
using System.Collections.Generic;

namespace CalsaFen
{
    internal sealed class
       MimePartCollection2
        : IList<IMimePartPtr>, IMimePartCollectionClass
    {
        /// <summary>
        /// Backing list; Add and Insert do no duplicate check.
        /// </summary>
        List<IMimePartPtr> fMimePartList = new List<IMimePartPtr>();
        
        public MimePartCollection2()
        {
        }

        public IEnumerator<IMimePartPtr> GetEnumerator()
        {
            return fMimePartList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

		public int Count
		{
			get { return fMimePartList.Count; }
		}

        public void Add(IMimePartPtr item)
        {
            fMimePartList.Add(item);
        }

        public void Insert(int index, IMimePartPtr item)
        {
            fMimePartList.Insert(index,item);
        }

        public bool Remove(IMimePartPtr item)
        {
            return fMimePartList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            fMimePartList.RemoveAt(index);
        }

        public void Clear()
        {
            fMimePartList.Clear();
        }

        public bool Contains(IMimePartPtr item)
        {
            return fMimePartList.Contains(item);
        }

        public void CopyTo(IMimePartPtr[] array, int arrayIndex)
        {
            fMimePartList.CopyTo(array, arrayIndex);
        }

        public int IndexOf(IMimePartPtr item)
        {
            return fMimePartList.IndexOf(item);
        }

        /// <summary>
        /// Out-of-range indexes throw ArgumentOutOfRangeException from the underlying List.
        /// </summary>
        public IMimePartPtr this[int index]
        {
            set
            {
                fMimePartList[index] = value;
            }
            get
            {
                return fMimePartList[index];
            }

        }

        public int ExistSource(string source)
        {
            int iref = -1;

            // An empty source returns -1 without scanning, so parts with an empty Source are never
            // matched; a null source throws on Length.
            if (source.Length == 0)
            {
                return iref;
            }

            int nsum = fMimePartList.Count;
            for (int i = 0; i < nsum; i++)
            {
                IMimePartPtr node1 = fMimePartList[i];
                if (String.Compare(source, node1.Source, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    iref = i;
                    break;
                }

            }

            return iref;
        }


        /// <summary>
        /// Unlike ExistSource there is no empty-string guard, so an empty fileName matches the
        /// first part whose Name is also empty. Example: for names a.txt then A.TXT, fileName a.txt
        /// returns 0.
        /// </summary>
        public int ExistAttachment(string fileName)
        {
            int iref = -1;
            int nsum = fMimePartList.Count;
            for (int i = 0; i < nsum; i++)
            {
                IMimePartPtr node1 = fMimePartList[i];
                if (String.Compare(fileName, node1.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    iref = i;
                    break;
                }

            }

            return iref;
        }
    }
}
