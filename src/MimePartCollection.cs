/*
 * Provides an IList of MIME parts backed by a private List, with every standard member delegating
 * to that list. Two lookups add a linear, case-insensitive search: by Source or by Name. Each
 * returns the index of the first match, or -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
	[ActivatableAttribute(117440515u)]
	[global::Windows.Foundation.Metadata.Version(117440515u)]
	public sealed partial class MimePartCollection : IList<IMimePartPtr>, ICollection<IMimePartPtr>, IEnumerable<IMimePartPtr>, global::System.Collections.IEnumerable, IMimePartCollectionClass
	{
		private List<IMimePartPtr> parts = new List<IMimePartPtr>();

		public bool IsReadOnly => false;

		public int Count => parts.Count;

		public IMimePartPtr this[int index]
		{
			get
			{
				return parts[index];
			}
			set
			{
				parts[index] = value;
			}
		}

		public MimePartCollection()
			: base()
		{
		}

		public IEnumerator<IMimePartPtr> GetEnumerator()
		{
			return parts.GetEnumerator();
		}

		global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Add(IMimePartPtr item)
		{
			parts.Add(item);
		}

		public void Insert(int index, IMimePartPtr item)
		{
			parts.Insert(index, item);
		}

		public bool Remove(IMimePartPtr item)
		{
			return parts.Remove(item);
		}

		public void RemoveAt(int index)
		{
			parts.RemoveAt(index);
		}

		public void Clear()
		{
			parts.Clear();
		}

		public bool Contains(IMimePartPtr item)
		{
			return parts.Contains(item);
		}

		public void CopyTo(IMimePartPtr[] array, int arrayIndex)
		{
			parts.CopyTo(array, arrayIndex);
		}

		public int IndexOf(IMimePartPtr item)
		{
			return parts.IndexOf(item);
		}

		public int ExistSource(string source)
		{
			int result = -1;
			int count = parts.Count;
			// An empty source returns -1 without scanning, so parts with an empty Source are never
			// matched.
			if (source.Length == 0)
			{
				return result;
			}
			for (int i = 0; i < count; i++)
			{
				IMimePartPtr part = parts[i];
				if (string.Compare(source, part.Source, StringComparison.OrdinalIgnoreCase) == 0)
				{
					result = i;
					break;
				}
			}
			return result;
		}

		public int ExistAttachment(string fileName)
		{
			int result = -1;
			int count = parts.Count;
			// There is no empty-name guard here, unlike ExistSource: an empty fileName matches the
			// first part whose Name is empty, which is the initial Name of a new MimePart.
			for (int i = 0; i < count; i++)
			{
				IMimePartPtr part = parts[i];
				if (string.Compare(fileName, part.Name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					result = i;
					break;
				}
			}
			return result;
		}
	}
}
