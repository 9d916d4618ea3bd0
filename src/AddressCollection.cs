/*
 * Keeps an ordered, editable list of MailAddress objects behind IList, and adds a way to parse an
 * address-list string and a ToString that joins a range of addresses back into text. Each list
 * member forwards directly to the inner List, so indexes, duplicates and exceptions behave as
 * List's do. The string constructor and Add(string) both go through AddressCollection2 and copy
 * each parsed name and address into a new MailAddress.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Windows.Foundation.Metadata;

namespace CalsaFen
{
	public sealed class AddressCollection : IList<MailAddress>
	{
        private List<MailAddress> addressList = new List<MailAddress>();

        public AddressCollection()
        {
        }

        public AddressCollection(string addresses)
		{
            this.Add(addresses);
		}

        public MailAddress this[int index]
        {
            get
            {
                return this.addressList[index];
            }
            set
            {
                this.addressList[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return this.addressList.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(MailAddress item)
        {
            this.addressList.Add(item);
        }

        /// <summary>
        /// Parses the list as AddressCollection2 does: commas, semicolons or line breaks separate
        /// the addresses, and quoted display names may hold them.
        /// </summary>
        public void Add(string addresses)
        {
            foreach (MailAddress2 address in new AddressCollection2(addresses))
            {
                this.Add(new MailAddress(address.Name, address.Address));
            }
        }

        public void Clear()
        {
            this.addressList.Clear();
        }

        public bool Contains(MailAddress item)
        {
            return this.addressList.Contains(item);
        }

        public void CopyTo(MailAddress[] array, int arrayIndex)
        {
            this.addressList.CopyTo(array, arrayIndex);
        }

        public int IndexOf(MailAddress item)
        {
            return this.addressList.IndexOf(item);
        }

        public void Insert(int index, MailAddress item)
        {
            this.addressList.Insert(index, item);
        }

        public bool Remove(MailAddress item)
        {
            return this.addressList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.addressList.RemoveAt(index);
        }

        public IEnumerator<MailAddress> GetEnumerator()
        {
            return this.addressList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.addressList.GetEnumerator();
        }

        [Overload("ToString1")]
        public override string ToString()
        {
            // An empty list gives endIndex -1, so the loop never runs and the result is an empty
            // string.
            return this.ToString(0, this.addressList.Count - 1);
        }

        [Overload("ToString2")]
        public string ToString(int startIndex, int endIndex)
        {
            StringBuilder result = new StringBuilder();
            // Clamping both ends lets out-of-range indexes through: with 3 addresses, ToString(-2,
            // 10) covers indexes 0 to 2, and a start above the end returns an empty string.
            int last = Math.Min(endIndex, this.addressList.Count - 1);
            for (int i = Math.Max(startIndex, 0); i <= last; i++)
            {
                // The separator is added only once some text exists, so addresses 'a@x' and 'b@y'
                // join as 'a@x, b@y' with no leading comma.
                if (result.Length > 0)
                {
                    result.Append(", ");
                }

                result.Append(this.addressList[i].ToString());
            }

            return result.ToString();
        }
	}
}
