/*
 * Keeps an ordered list of MailAddress2 entries. Entries are added directly, or by splitting text
 * at commas, semicolons and, by default, newlines; separators inside double quotes do not split.
 * The list is read back as comma-joined header text, or as per-domain groups: SplitbyDomain works
 * on a deep copy and strips each domain from it with RemoveDomain. The delimiter field is instance
 * state that every parse reads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
	public sealed class AddressCollection2:IList<MailAddress2>
	{
		/// <summary>
		/// The double quote is listed so the parser can find quote boundaries; it never ends an
		/// entry by itself.
		/// </summary>
		string delimiters=",;\n\"";
		List<MailAddress2> items=new List<MailAddress2>();

		public AddressCollection2()
		{
		}
		public AddressCollection2([In]string colls)
		{
			ParseAddresses(colls);
		}
		
		/// <summary>
		/// Newline is dropped from the separators only for this one parse, so a name folded across
		/// lines stays one entry, and the default is restored so later Add(string) calls split on
		/// newline again.
		/// </summary>
		internal AddressCollection2(string colls,bool ignoreNewLine)
		{
			if( ignoreNewLine )
				delimiters = ",;\"";
			else
				delimiters = ",;\n\"";
			ParseAddresses(colls);
			delimiters = ",;\n\"";
		}

        public IEnumerator<MailAddress2> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

		/// <summary>
		/// Indicates whether the collection is read-only.
		/// It always returns false.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Add addresses
		/// </summary>
		/// <param name="addresses">Seperate addresses by , or ;</param>
		public void Add(string addresses)
		{
			ParseAddresses(addresses);
		}
				
		/// <summary>
		/// DefaultOverload tells Windows Runtime projections to pick this Add when a caller's
		/// language cannot tell the two overloads apart.
		/// </summary>
		[DefaultOverload]
		public void Add(MailAddress2 addr)
		{
			items.Add(addr);
		}
				
		public bool Remove(MailAddress2 item)
		{
			return items.Remove(item);	
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public void Clear()
		{
			items.Clear();
		}

		public bool Contains(MailAddress2 item)
		{
			return items.Contains(item);
		}

		public void CopyTo(MailAddress2[] array, int arrayIndex)
		{
			items.CopyTo(array,arrayIndex);
		}

		public int IndexOf(MailAddress2 item)
		{
			return items.IndexOf(item);
		}
		
		/// <summary>
		/// RemoveAt shifts later items left, so the scan resumes at the removed index and stops
		/// after a full pass with no match. Domains compare ordinally, ignoring case.
		/// </summary>
		private void RemoveDomain(string domain)
		{
			int start = 0;
			bool removed = true;
			while( removed )
			{
				removed = false;
				for(int j=start;j<items.Count;j++)
				{
					MailAddress2 o = items[j];
					if( string.Compare(domain,o.GetAddressDomain(),System.StringComparison.OrdinalIgnoreCase)==0 )
					{
						start = j;
						items.RemoveAt(j);
						removed = true;
						break;
					}
				}
			}
		}

		public AddressCollection2[] SplitbyDomain()
		{
			List<AddressCollection2> alc = new List<AddressCollection2>();
			AddressCollection2 localclone = Copy();
			while(localclone.Count>0)
			{
				AddressCollection2 alm = new AddressCollection2();
				MailAddress2 item = localclone[0];
				string domain = item.GetAddressDomain();
				for(int i=0;i<localclone.Count;i++)
				{
					MailAddress2 o = localclone[i];
					if( string.Compare(domain, o.GetAddressDomain(),System.StringComparison.OrdinalIgnoreCase)==0 )
					{
						alm.Add(o);
					}
				}

				localclone.RemoveDomain(domain);
				alc.Add(alm);
			}

			AddressCollection2[] colla = new AddressCollection2[alc.Count];
			for(int j=0;j<alc.Count;j++)
			{
				colla[j] = alc[j];
			}

			return colla;
		}

	    /// <summary>
	    /// Returns the entry count from before parsing, not the number added.
	    /// </summary>
	    int ParseAddresses(string colls)
		{
			int offset = 0;
			int pos = 0;
			string address = "";
			char[] charArray = delimiters.ToCharArray();
			char[] trimarray = "\"<> \t\r\n".ToCharArray();
			bool quoted = false;
			int count = items.Count;

			while(true)
			{
				pos = colls.IndexOfAny(charArray, pos);
				if (pos == -1)
				{
					address = colls.Substring(offset);
					address = address.Trim(trimarray);
					if (address.Length > 0)
					{
						items.Add(new MailAddress2(address));
					}
					return count;
				}

				char ch = colls[pos];
				if (ch == '"')
				{
					quoted = !quoted;
				}
				if (quoted || ch == '"')
				{
					pos++;
					continue;
				}

				address = colls.Substring(offset, pos - offset);
				address = address.Trim(trimarray);
				// Empty pieces, as from ",," or a trailing comma, are dropped.
				if (address.Length > 0)
				{
					items.Add(new MailAddress2(address));
				}
				pos++;
				offset = pos;
			}
		}


		/// <summary>
		/// Entries are joined by a comma plus MimeHelper.FoldSeparator, with none after the last.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			for(int i=0;i<items.Count;i++)
			{
				MailAddress2 o = items[i];
				sb.Append(o.ToString());
				if( i < items.Count-1 )
				{
					sb.Append(",");
					sb.Append(MimeHelper.FoldSeparator);
				}
			}

            return sb.ToString();
		}

		/// <summary>
		/// endIndex is exclusive.
		/// </summary>
		public string ToString(int startIndex, int endIndex)
		{
			StringBuilder sb = new StringBuilder();
			for(int i=startIndex;i<endIndex;i++)
			{
				MailAddress2 o = items[i];
				sb.Append(o.ToString());
				if( i < endIndex-1 )
				{
					sb.Append(",");
					sb.Append(MimeHelper.FoldSeparator);
				}
			}

            return sb.ToString();
		}


		public string ToEncodedString(BodyEncodingType encodingType, string charset)
		{
			StringBuilder sb = new StringBuilder();
			for(int i=0;i<items.Count;i++)
			{
				MailAddress2 o = items[i];
				sb.Append(o.ToEncodedString(encodingType, charset));
				if( i < items.Count-1 )
				{
					sb.Append(",");
					sb.Append(MimeHelper.FoldSeparator);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Each address is cloned with MailAddress2.Copy, so changes to the copy leave this
		/// collection's entries untouched.
		/// </summary>
		public AddressCollection2 Copy()
		{
			int count = items.Count;
			AddressCollection2 collection = new AddressCollection2();
			for(int i=0;i<count;i++)
			{
				MailAddress2 o = items[i];
				collection.Add(o.Copy());
			}
			
			return collection;
		}

		public int  Count
		{
			get
			{
				return items.Count;
			}
		}

		/// <summary>
		/// Adds the same MailAddress2 instances, not copies, so both collections then share them.
		/// </summary>
		public void AddRange(AddressCollection2 colls)
		{
			int count = colls.Count;
			for(int i=0;i<count;i++)
			{
				items.Add(colls[i]);
			}
		}


		public void Insert(int index, MailAddress2 item)
		{
			items.Insert(index, item);
		}

		public MailAddress2 this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				items[index]=value;
			}
		}
	}
}
