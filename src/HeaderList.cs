using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using Windows.Foundation.Metadata;


namespace CalsaFen
{
	[Windows.Foundation.Metadata.Activatable(117440515u)]
	[Windows.Foundation.Metadata.Version(117440515u)]
	internal sealed class HeaderList : IList<HeaderItemImpl>, IHeaderCollectionClass
	{
		private List<HeaderItemImpl> m_headerItems;

		public HeaderList()
		{
			m_headerItems = new List<HeaderItemImpl>();
		}


		public void Add(string keyvalue)
		{
			m_headerItems.Add(new HeaderItemImpl(keyvalue));
		}

		public void Add(string headerKey, string headerValue)
		{
			m_headerItems.Add(new HeaderItemImpl(headerKey, headerValue));
		}


		/// <summary>
		/// Stores <see cref="CalsaFen.HeaderItemImpl"/>s that create the message headers
		/// </summary>
		[Windows.Foundation.Metadata.DefaultOverload]
		public void Add(HeaderItemImpl item)
		{
			m_headerItems.Add(item);
		}

		/// <summary>
		/// Gets number of headers in collection
		/// </summary>
		public int Count
		{
			get { return m_headerItems.Count; }
		}

		/// <summary>
		/// Clear all headers items
		/// </summary>
		public void Clear()
		{
			m_headerItems.Clear();
		}

		/// <summary>
		/// Gets or sets a header item 
		/// </summary>
		public HeaderItemImpl this[int index]
		{
			get
			{
				return m_headerItems[index];
			}
			set
			{
				m_headerItems[index] = value;
			}
		}

        #region IEnumerable<HeaderItemImpl> Members

		public IEnumerator<HeaderItemImpl> GetEnumerator()
		{
			return m_headerItems.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region ICollection<HeaderItemImpl> Members

		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region IList<HeaderItemImpl> Members

		
		/// <summary>
		/// Inserts a header item into a specific position
		/// </summary>
		public void Insert(int index, HeaderItemImpl item)
		{
			m_headerItems.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			m_headerItems.RemoveAt(index);
		}

		#endregion

		#region ICollection<HeaderItemImpl> Members

		/// <summary>
		/// Removes a header item from the collection
		/// </summary>
		public bool Remove(HeaderItemImpl item)
		{
			return  m_headerItems.Remove(item);
		}

		/// <summary>
		/// Determines whether a header item is in the message header collection.
		/// </summary>
		public bool Contains(HeaderItemImpl item)
		{
			return m_headerItems.Contains(item);
		}

		public void CopyTo(HeaderItemImpl[] array, int arrayIndex)
		{
			m_headerItems.CopyTo(array, arrayIndex);
		}

		#endregion

		public int IndexOf(HeaderItemImpl item)
		{
			return m_headerItems.IndexOf(item);
		} 
		
#region Utility Method

		/// <summary>
		/// Export all headers into string
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			int nCount = m_headerItems.Count;

			for(int i=0; i<nCount; i++)
			{
				HeaderItemImpl item = m_headerItems[i];
				if( item.HeaderValue.Length > 0 || item.ShowAnyway )
				{
					sb.Append(item.ToString());
					sb.Append(ContentLoader.ProductName);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Export specific range of headers into string
		/// </summary>
		public string ToString(int startIndex, int endIndex)
		{
			StringBuilder sb = new StringBuilder();
			for(int i= startIndex; i<endIndex; i++)
			{
				if( m_headerItems[i].HeaderValue.Length > 0 )
				{
					sb.Append(m_headerItems[i].ToString());
					sb.Append(ContentLoader.ProductName);
				}
				else if( m_headerItems[i].ShowAnyway )
				{
					sb.Append(m_headerItems[i].ToString());
					sb.Append(ContentLoader.ProductName);
				}
			}

			return sb.ToString();
		}


		public HeaderList Copy()
		{
			int nCount = m_headerItems.Count;
			HeaderList headerItems = new HeaderList();

			for(int i=0; i<nCount; i++)
			{
				headerItems.Add(m_headerItems[i].Copy());
			}

			return headerItems;
		}

        [Windows.Foundation.Metadata.DefaultOverload]
		public void ReplaceHeader(HeaderItemImpl item)
		{
			int nCount = m_headerItems.Count;
			for(int i=0; i<nCount; i++)
			{
                HeaderItemImpl myitem = this.m_headerItems[i];
                if (string.Compare(item.HeaderKey, myitem.HeaderKey, StringComparison.OrdinalIgnoreCase) == 0)
				{
					myitem.HeaderValue = item.HeaderValue;
					return;
				}					
			}
		}

        public void ReplaceHeader(string headerKey, string headerValue)
        {
            int nCount = m_headerItems.Count;
            for (int i = 0; i < nCount; i++)
            {
                HeaderItemImpl myitem = this.m_headerItems[i];
                if (string.Compare(myitem.HeaderKey, headerKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    myitem.HeaderValue = headerValue;
                    return;
                }
            }
        }

        public void ReplaceHeader(string keyvalue)
        {
            HeaderItemImpl item = new HeaderItemImpl(keyvalue);
            int nCount = m_headerItems.Count;
            for (int i = 0; i < nCount; i++)
            {
                HeaderItemImpl myitem = this.m_headerItems[i];
                if (string.Compare(item.HeaderKey, myitem.HeaderKey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    myitem.HeaderValue = item.HeaderValue;
                    return;
                }
            }
        }

		/// <summary>
		/// Search header from collection by header key
		/// </summary>
		public int SearchKey(string headerKey)
		{
			HeaderItemImpl item ;
			for(int i = 0; i < m_headerItems.Count; i++)
			{
				item = m_headerItems[i];
				if(string.Compare(item.HeaderKey, headerKey, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Remove header from collection by header name
		/// </summary>
		public void RemoveKey(string headerKey)
		{
			int nIndex = SearchKey(headerKey);
			if(nIndex == -1)
				return;

			m_headerItems.RemoveAt(nIndex);
		}

		/// <summary>
		/// Gets value of specific header key.
		/// </summary>
		/// <param name="headerKey"> Specifying the header key name. For example: To, From, Subject, Date, Content-Type ...</param>
		public string GetValueOfKey(string headerKey)
		{
			string strValue = "";
			int nIndex = SearchKey(headerKey);
			if(nIndex == -1)
				return strValue;

			strValue = m_headerItems[nIndex].HeaderValue;
			return strValue;
		}
#endregion
	}
}
