/*
 * Holds a part's child parts in a List and passes every IList member straight through to it. It
 * adds two case-insensitive lookups that return the index of the first matching child, or -1 if
 * none matches: ExistSource compares against Source and ExistAttachment against Name. The list is
 * never read-only and keeps insertion order, which matters because MimePart's Boundary setter
 * scans the children in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalsaFen
{
    [Windows.Foundation.Metadata.VersionAttribute(117637123u)]
    [Windows.Foundation.Metadata.ActivatableAttribute(117637123u)]
    internal sealed class MimePartCollection2 : IList<IMimePartPtr>, IMimePartCollectionClass
    {
        List<IMimePartPtr> mimeColl = new List<IMimePartPtr>();

        public IEnumerator<IMimePartPtr> GetEnumerator()
        {
            return mimeColl.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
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
                return mimeColl.Count;
            }
        }

        public void Add(IMimePartPtr item)
        {
            mimeColl.Add(item);
        }

        public void Insert(int index, IMimePartPtr item)
        {
            mimeColl.Insert(index, item);
        }

        public bool Remove(IMimePartPtr item)
        {
            return mimeColl.Remove(item);        
        }

        public void RemoveAt(int index)
        {
            mimeColl.RemoveAt(index);
        }

        public void Clear()
        {
            mimeColl.Clear();
        }

        public bool Contains(IMimePartPtr item)
        {
            return mimeColl.Contains(item);
        }

        public void CopyTo(IMimePartPtr[] array,Int32 arrayIndex)
        {
            mimeColl.CopyTo(array, arrayIndex);
        } 

        public int IndexOf(IMimePartPtr item)
        {
            return mimeColl.IndexOf(item);
        }
        
        /// <summary>
        /// Index checks are those of List&lt;T&gt;, which throws ArgumentOutOfRangeException for an
        /// index outside 0..Count-1.
        /// </summary>
        public IMimePartPtr this[int index]
        {
            get
            {
                return mimeColl[index];
            }
            set
            {
                mimeColl[index] = value;
            }
        }

        public int ExistSource(string source)
        {
            int retIndex = -1;
            // An empty source returns -1 at once, so it never matches a child whose Source is also
            // empty.
            if(source.Length == 0)
            {
                return retIndex;
            }
            
            for( int i = 0; i < mimeColl.Count; i++)
            {
                if(string.Compare(source,mimeColl[i].Source,StringComparison.OrdinalIgnoreCase) == 0)
                {
                    retIndex = i;
                    break;
                }
            }
            return retIndex;        
        }

        public int ExistAttachment(string fileName)
        {
            int retIndex = -1;

            // Unlike ExistSource, there is no check for an empty name: an empty fileName matches
            // the first child whose Name is empty, and an empty Name is the default for a new
            // MimePart.
            for (int i = 0; i < mimeColl.Count; i++)
            {
                if (string.Compare(fileName, mimeColl[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    retIndex = i;
                    break;
                }
            }
            return retIndex;        
        }
    }
}
