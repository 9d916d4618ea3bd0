/*
 * Keeps an ordered, editable list of MailAddress2 values that can be filled by parsing a delimited
 * address string, joined back into a header value, copied, and grouped by domain. Parsing walks
 * the text with IndexOfAny over the current delimiter set, ignores separators inside double
 * quotes, trims quotes, angle brackets and whitespace from each piece, and skips empty pieces.
 * Most list members pass straight through to the private items list. SplitbyDomain works on a
 * copy, repeatedly taking the first remaining address, gathering every address with the same
 * domain, then removing that domain with RemoveByDomain.
 */
namespace CalsaFen
{
    // Attributes
    [Windows.Foundation.Metadata.Version(117637123u), Windows.Foundation.Metadata.Activatable(typeof(IAddressCollectionFactory), 117637123u), Windows.Foundation.Metadata.Activatable(117637123u)]
    internal sealed class AddressCollection2 : System.Collections.Generic.IList<CalsaFen.MailAddress2>, System.Collections.Generic.ICollection<CalsaFen.MailAddress2>, System.Collections.Generic.IEnumerable<CalsaFen.MailAddress2>, CalsaFen.IAddressCollectionClass, System.Collections.IEnumerable
    {
        // Constructors
        public AddressCollection2()
        {
        }

        public AddressCollection2([ System.Runtime.InteropServices.In] string addresses)
        {
            ParseAddresses(addresses);
        }

        internal AddressCollection2(string s, bool v)
        {
            // When v is true, newline is left out of the separator set, so a line break inside the
            // text does not end an address; the default set is restored right after parsing so
            // later Add(string) calls split on newlines again.
            delimiters = v ? ",;\"" : ",;\n\"";
            ParseAddresses(s);
            delimiters = ",;\n\"";
        }

        // Instance Methods
        public System.Collections.Generic.IEnumerator<CalsaFen.MailAddress2> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(string addresses)
        {
            ParseAddresses(addresses);
        }

        [ Windows.Foundation.Metadata.DefaultOverload]
        public void Add(CalsaFen.MailAddress2 addr)
        {
            items.Add(addr);
        }

        public bool Remove(CalsaFen.MailAddress2 item)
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

        public bool Contains(CalsaFen.MailAddress2 item)
        {
            return items.Contains(item);
        }

        public void CopyTo(CalsaFen.MailAddress2[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int IndexOf(CalsaFen.MailAddress2 item)
        {
            return items.IndexOf(item);
        }

        /// <summary>
        /// Puts a comma plus MimeHelper.FoldSeparator between addresses but not after the last; an
        /// empty collection gives an empty string.
        /// </summary>
        public override System.String ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int count = items.Count;
            for (int i = 0; i < count; i++)
            {
                CalsaFen.MailAddress2 address = items[i];
                builder.Append(address.ToString());
                if (i < count - 1)
                {
                    builder.Append(",");
                    builder.Append(CalsaFen.MimeHelper.FoldSeparator);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// startIndex is inclusive and endIndex exclusive, so (1, 3) joins items 1 and 2; an index
        /// outside the list makes the indexer throw, and startIndex &gt;= endIndex gives an empty
        /// string.
        /// </summary>
        public System.String ToString(int startIndex, int endIndex)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = startIndex; i < endIndex; i++)
            {
                CalsaFen.MailAddress2 address = items[i];
                builder.Append(address.ToString());
                if (i < endIndex - 1)
                {
                    builder.Append(",");
                    builder.Append(CalsaFen.MimeHelper.FoldSeparator);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Uses the same separator rule as ToString, but renders each address with the given
        /// transfer encoding and charset.
        /// </summary>
        public System.String ToEncodedString(CalsaFen.TransferEncoding encodingType, string charset)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int count = items.Count;
            for (int i = 0; i < count; i++)
            {
                CalsaFen.MailAddress2 address = items[i];
                builder.Append(address.ToEncodedString(encodingType, charset));
                if (i < count - 1)
                {
                    builder.Append(",");
                    builder.Append(CalsaFen.MimeHelper.FoldSeparator);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Fills the new collection with what each address's Copy returns, so adding or removing
        /// entries in the result leaves this list untouched.
        /// </summary>
        public CalsaFen.AddressCollection2 Copy()
        {
            int count = items.Count;
            CalsaFen.AddressCollection2 copy = new CalsaFen.AddressCollection2();
            for (int i = 0; i < count; i++)
            {
                CalsaFen.MailAddress2 address = items[i];
                copy.Add(address.Copy());
            }
            return copy;
        }

        /// <summary>
        /// Unlike Copy, this appends the same MailAddress2 instances. Count is read once, so
        /// passing this collection itself doubles it instead of looping forever.
        /// </summary>
        public void AddRange(CalsaFen.AddressCollection2 colls)
        {
            int count = colls.Count;
            for (int i = 0; i < count; i++)
            {
                items.Add(colls[i]);
            }
        }

        public void Insert(int index, CalsaFen.MailAddress2 item)
        {
            items.Insert(index, item);
        }

        // Properties
        public bool IsReadOnly
        {
            get { return false; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public CalsaFen.MailAddress2 this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        // Methods
        private void RemoveByDomain(string s)
        {
            int start = 0;
            bool removed;
            do
            {
                removed = false;
                for (int i = start; i < items.Count; i++)
                {
                    CalsaFen.MailAddress2 address = items[i];
                    if (string.Compare(s, address.GetAddressDomain(), System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        start = i;
                        items.RemoveAt(i);
                        removed = true;
                        break;
                    }
                }
            }
            while (removed);
        }

        private int ParseAddresses(string s)
        {
            int start = 0;
            int position = 0;
            string part = "";
            string separators = delimiters;
            string trimChars = "\"<> \t\r\n";
            bool inQuotes = false;
            char[] separatorArray = separators.ToCharArray();
            char[] trimArray = trimChars.ToCharArray();
            int originalCount = items.Count;

            while (true)
            {
                position = s.IndexOfAny(separatorArray, position);
                if (position == -1)
                {
                    part = s.Substring(start);
                    part = part.Trim(trimArray);
                    if (part.Length > 0)
                    {
                        items.Add(new CalsaFen.MailAddress2(part));
                    }
                    break;
                }

                char c = s[position];
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                // Quote characters never split the text themselves; they only toggle whether the
                // separators that follow are honoured.
                if (inQuotes || c == '"')
                {
                    position++;
                    continue;
                }

                part = s.Substring(start, position - start);
                part = part.Trim(trimArray);
                if (part.Length > 0)
                {
                    items.Add(new CalsaFen.MailAddress2(part));
                }
                // Moves past the separator so the next piece starts after it and IndexOfAny does
                // not find the same character again.
                position++;
                start = position;
            }

            return originalCount;
        }

        /// <summary>
        /// Because the work is done on a copy, this collection is unchanged and the groups hold
        /// copies. Groups follow the order in which each domain first appears, and addresses keep
        /// their relative order inside a group.
        /// </summary>
        public CalsaFen.AddressCollection2[] SplitbyDomain()
        {
            System.Collections.Generic.List<CalsaFen.AddressCollection2> groups = new System.Collections.Generic.List<CalsaFen.AddressCollection2>();
            CalsaFen.AddressCollection2 remaining = Copy();
            while (remaining.Count > 0)
            {
                CalsaFen.AddressCollection2 group = new CalsaFen.AddressCollection2();
                CalsaFen.MailAddress2 first = remaining[0];
                group.Add(first);
                remaining.RemoveAt(0);

                string domain = first.GetAddressDomain();
                // The first address is already removed, so this loop adds only the other addresses
                // that share its domain. RemoveByDomain then clears them from remaining, which
                // guarantees the outer loop ends.
                for (int i = 0; i < remaining.Count; i++)
                {
                    CalsaFen.MailAddress2 address = remaining[i];
                    if (string.Compare(domain, address.GetAddressDomain(), System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        group.Add(address);
                    }
                }
                remaining.RemoveByDomain(domain);
                groups.Add(group);
            }

            CalsaFen.AddressCollection2[] result = new CalsaFen.AddressCollection2[groups.Count];
            for (int i = 0; i < groups.Count; i++)
            {
                result[i] = groups[i];
            }
            return result;
        }

        // Fields
        private string delimiters = ",;\n\"";

        /// <summary>
        /// Backing store for every list operation; IsReadOnly is always false, so callers may
        /// change it freely through the indexer, Insert and Remove.
        /// </summary>
        private System.Collections.Generic.List<CalsaFen.MailAddress2> items = new System.Collections.Generic.List<CalsaFen.MailAddress2>();
    }
}
