using System.Collections;
using System.Collections.Generic;

namespace CalsaFen
{
    /// <summary>
    /// The public part list: list access forwards to a 004 MimePartCollection2, which is the
    /// message's own list when the collection comes from SmtpMail.MimeParts.
    /// </summary>
    public sealed partial class MimePartCollection : IList<IMimePartPtr>
    {
        internal readonly MimePartCollection2 Parts;

        public MimePartCollection()
            : this(new MimePartCollection2())
        {
        }

        internal MimePartCollection(MimePartCollection2 parts)
        {
            Parts = parts;
        }

        public IMimePartPtr this[int index]
        {
            get { return Parts[index]; }
            set { Parts[index] = value; }
        }

        public int Count
        {
            get { return Parts.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(IMimePartPtr item) { Parts.Add(item); }

        public void Clear() { Parts.Clear(); }

        public bool Contains(IMimePartPtr item) { return Parts.Contains(item); }

        public void CopyTo(IMimePartPtr[] array, int arrayIndex) { Parts.CopyTo(array, arrayIndex); }

        public int IndexOf(IMimePartPtr item) { return Parts.IndexOf(item); }

        public void Insert(int index, IMimePartPtr item) { Parts.Insert(index, item); }

        public bool Remove(IMimePartPtr item) { return Parts.Remove(item); }

        public void RemoveAt(int index) { Parts.RemoveAt(index); }

        public IEnumerator<IMimePartPtr> GetEnumerator() { return Parts.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return Parts.GetEnumerator(); }
    }
}
