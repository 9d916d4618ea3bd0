/*
 * Stores a display name and an address, strips line breaks from the address at construction, and
 * turns the pair into text forms. FromString uses angle brackets only when the text contains '@';
 * ToString and ToRcptToString write the pair back out.
 */
using System;

namespace CalsaFen
{
    public sealed class MailAddress 
    {
        private string nameString;

        private string addressString;

        public MailAddress(string address)
        {
            this.Init(this, "", address);
        }

        public MailAddress(string name, string address)
        {
           this.Init(this, name, address);
        }

        internal string Name
        {
            get
            {
                return nameString;
            }
            set
            {
                nameString = value;
            }
        }

        internal string Address
        {
            get
            {
                return addressString;
            }
            set
            {
                addressString = value;
            }
        }

        /// <summary>
        /// Get address domain
        /// </summary>
        /// <returns>address domain</returns>
        public string GetAddressDomain()
        {
            string[] splitAddr = this.Address.Split('@');
            // An address with no '@', or with more than one such as 'a@b@c', gives an empty
            // domain.
            if (splitAddr.Length == 2)
            {
                return splitAddr[1];
            }

            return "";
        }

        private void Init(MailAddress mail, string name, string address)
        {
            mail.Name = name;
            if (address != null)
            {
                // Removing CR and LF keeps the address on one line when it is written into a
                // header or an RCPT TO command. The name is stored unchanged, and the Address
                // setter itself does not strip anything.
                mail.Address = address.Replace("\r", "").Replace("\n", "");
            }
            else
            {
                mail.Address = address;
            }
        }

        static public MailAddress FromString(string v)
        {
            string[] parts = v.Split('@');
            // Text with no '@' becomes the whole address, with an empty name.
            if (parts.Length < 2)
            {
                return new MailAddress(v);
            }

            int start = v.LastIndexOf('<');
            int end = v.LastIndexOf('>');
            if (start > -1 && end > start)
            {
                return new MailAddress(v.Substring(0, start).Trim(), v.Substring(start + 1, end - start - 1).Trim());
            }
            else
            {
                return new MailAddress(v);
            }
        }

        public string ToRcptToString()
        {
            return "<" + this.Address + ">";
        }

        public override string ToString()
        {
            if (String.IsNullOrEmpty(this.Name))
            {
                return this.Address;
            }

            return this.Name + " <" + this.Address + ">";
        }
    }
}
