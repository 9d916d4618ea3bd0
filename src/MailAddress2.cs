using System;

namespace CalsaFen
{
    /// <summary>
    /// An email address split into display name and address, plus an RCPT parameter string,
    /// certificate and tag.
    /// </summary>
    sealed class MailAddress2
    {
        private static char[] artrimname = { '<', '>', '\'', '"', ' ', '\t', '\r', '\n' };
        private static char[] artrimaddr = { '<', '>', ' ', '\t', '\r', '\n' };

        /// <summary>
        /// Create a MailAddress object from address string
        /// </summary>
        /// <param name="address">Specifies an email address. 
        /// For example, us@example.com or Joe Smith &lt;us@example.com&gt;.</param>
        public MailAddress2(string address)
        {

            string addr = "";
            string name = "";

            int n = address.LastIndexOf("<");
            if (n == -1)
            {
                // With no '<', the whole string is the address and the name stays empty.
                addr = address;
            }
            else
            {
                addr = address.Substring(n + 1);
                name = address.Substring(0, n);
            }

            // Assigning through the properties trims the brackets, quotes and whitespace left
            // around each part.
            Name = name;
            Address = addr;
        }

        /// <summary>
        /// Create a MailAddress from its name and address
        /// </summary>
        /// <param name="name">Specify a display name</param>
        /// <param name="address">Specify an email address.</param>
        public MailAddress2(string name, string address)
        {
            Name = name;
            Address = address;
        }

        internal object InnerTag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        /// <summary>
        /// Create a MailAddress from string
        /// </summary>
        public static MailAddress2 FromString(string v)
        {
            return new MailAddress2(v);
        }

        /// <summary>
        /// Extract domain from email address
        /// </summary>
        /// <returns>The domain name</returns>
        public string GetAddressDomain()
        {
            string strAddress = m_strAddress;
            int i = strAddress.LastIndexOf("@");
            if (i == -1)
                return "";

            return strAddress.Substring(i + 1);
        }

        private string m_strName = "";
        private string m_strAddress = "";
        private CertificateActivator m_cert = new CertificateActivator();
        private object m_tag;


        internal string m_strAdditional = "";

        /// <summary>
        /// Gets or sets the additional parameters for the Rcpt data.
        /// </summary>
        public string Additional
        {
            get
            {
                return m_strAdditional;
            }
            set
            {
                // Null is rejected and the value is trimmed, so m_strAdditional is never null and
                // ToRcptToString can read its Length.
                if (value == null)
                    throw new ArgumentNullException("Name");
                m_strAdditional = value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets the display name associated with this e-mail address. 
        /// This property might be an empty string ("").
        /// </summary>
        /// <value>The display name associated with this e-mail address. </value>
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Name");

                // Strips angle brackets, quotes and whitespace from both ends; inner characters
                // are kept.
                m_strName = value.Trim(artrimname);
            }
        }
        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        /// <remarks>The Address property contain the email address that 
        /// was used to create the MailAddress instance.</remarks>
        public string Address
        {
            get
            {
                return m_strAddress;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Address");

                // Trimmed of brackets and whitespace, then normalized by AddressEncoder before it
                // is stored.
                m_strAddress = AddressEncoder.NormalizeIDNEmailString(value.Trim(artrimaddr));
            }
        }

        /// <summary>
        /// Gets the Unicode representation of the Address property that is safe to use on network infrastructure with limited internationalization support.
        /// </summary>
        /// <remarks>The Address property contain the email address that 
        /// was used to create the MailAddress instance.</remarks>
        public string UnicodeAddress
        {
            get
            {
                // punycode UTF8 address is not ASCII encoded, must convert to Unicode.
                return AddressEncoder.DenormalizeIDNEmailString(m_strAddress);
            }
        }


        /// <summary>
        /// Gets or sets the certificate for the mailAddress connection. 
        /// </summary>
        /// <value>The X.509 certificate used to authenticate the sender.</value>
        /// <remarks><para>If the Certificate property contained any certificates when the connection was started, 
        /// they will be ignored. This certificate overrides any other certificates on the client.
        /// </para></remarks>        
        public CertificateActivator Certificate
        {
            get
            {
                return m_cert;
            }
            set
            {
                m_cert = value;
            }
        }

        /// <summary>
        /// Make a copied object
        /// </summary>
        /// <returns>An identical MailAddress object</returns>
        public MailAddress2 Copy()
        {
            // The constructor runs the setters again, so name and address get trimmed and
            // normalized a second time.
            MailAddress2 ret = new MailAddress2(m_strName, m_strAddress);
            // The certificate and tag are shared references with the source, not duplicates.
            ret.Certificate = m_cert;

            ret.Additional = Additional;

            ret.InnerTag = InnerTag;

            return ret;
        }

        /// <summary>
        /// Convert the object to RCPT TO string
        /// </summary>
        public string ToRcptToString()
        {
            if (m_strAdditional.Length == 0)
            {
                return String.Format("RCPT TO:<{0}>\r\n", m_strAddress);
            }
            else
            {
                return String.Format("RCPT TO:<{0}> {1}\r\n", m_strAddress, m_strAdditional);
            }
        }

        /// <summary>
        /// Returns a string that represents the MailAddress instance. 
        /// </summary>
        /// <returns>A string that contains the address and optionally a display name.</returns>
        public override string ToString()
        {
            if (m_strName.Length != 0)
            {
                return String.Format("\"{0}\" <{1}>", m_strName, m_strAddress);
            }
            else
            {
                return String.Format("<{0}>", m_strAddress);
            }
        }

        /// <summary>
        /// Convert Name string to encoded string
        /// </summary>
        /// <returns>encoded string like "=?gb2312?B?XXX?="</returns>
        public string ToEncodedString(TransferEncoding encodingType, string charset)
        {
            if (m_strName.Length != 0)
            {
                // Only the display name is MIME-encoded; the address is written as stored.
                return String.Format("\"{0}\" <{1}>", MimeHelper.EncodeMimeHeader(m_strName, charset, encodingType), m_strAddress);
            }
            else
            {
                return String.Format("<{0}>", m_strAddress);
            }
        }
    }
}
