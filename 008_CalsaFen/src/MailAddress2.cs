using System;

using System.Runtime.InteropServices;

namespace CalsaFen
{
	public sealed class MailAddress2
	{
        private static char[] artrimname = { '<', '>', '\'', '"', ' ', '\t', '\r', '\n' };
        private static char[] artrimaddr = { '<', '>', ' ', '\t', '\r', '\n' };
        string name;
		string address;
		ClientCertificate certificate;
		object innerTag;
		string additional;

		/// <summary>
		/// Without '&lt;' the whole text becomes the address and the name stays empty; a null
		/// argument throws NullReferenceException at LastIndexOf.
		/// </summary>
		public MailAddress2([In]string strMailBox)
		{
			name = "";
			address = "";
			certificate = new ClientCertificate();
			additional = "";
			string mailAddress = "";
			string mailName = "";
			int pos = strMailBox.LastIndexOf("<");
			if( pos == -1 )
			{
				mailAddress = strMailBox;
        	}
			else
			{
				mailAddress = strMailBox.Substring(pos + 1);
				mailName = strMailBox.Substring(0,pos);
			}
		
			Name = mailName;
			Address = mailAddress;

		}
        public MailAddress2([In]string strName, [In]string strAddress)
		{
			name = "";
			address = "";
			certificate = new ClientCertificate();
			additional = "";
			Name = strName;
			Address = strAddress;
		}
		
		internal object InnerTag
		{
			get
			{
				return innerTag;
			}
			set
			{
				innerTag = value;
			}
		}
		public static MailAddress2 Parse([In]string Address)
		{
			return new MailAddress2(Address);
		}

		public string GetAddressDomain()
		{
			string domain = "";
			int pos = address.LastIndexOf("@");
			if( pos == -1 )
				return domain;

			domain = address.Substring(pos + 1);

			return domain;
		}

		public string Additional
		{
			get{return additional;}
			set{if (value == null)
					throw new System.ArgumentNullException("Name");
				else
					additional= value.Trim();
			}
		}

		public string Name
		{
			get{return name;}
			// Quotes, apostrophes, angle brackets and whitespace are stripped only at the ends, so
			// the quoted name that ToString emits reads back unchanged.
			set{if (value == null)
					throw new System.ArgumentNullException("Name");
				else
						name= value.Trim( artrimname );
			}
		}
		public string Address
		{
			get{return address;}
			set{if (value == null)
					throw new System.ArgumentNullException("Address");
				else
					address= AddressEncoding.fr( value.Trim( artrimaddr ) );
			}
		}
		public string UnicodeAddress
		{
			get{return AddressEncoding.fs( address );}
		}

		public ClientCertificate Certificate
		{
			get{return certificate;}
			set{certificate = value;}
		}

		/// <summary>
		/// The name and address pass through the setters again; the certificate and tag objects are
		/// shared, not cloned.
		/// </summary>
		public MailAddress2 Copy()
		{
			MailAddress2 mailbox = new MailAddress2(name,address);
			mailbox.Certificate = certificate;
			mailbox.Additional = Additional;
			mailbox.InnerTag = InnerTag;
			return mailbox;
		}
		
		/// <summary>
		/// Any extra text follows the closing bracket after one space, and the line ends with CRLF
		/// as SMTP commands do.
		/// </summary>
		public string ToRcptToString()
		{
			if( additional.Length == 0 )
				return string.Format("RCPT TO:<{0}>\r\n",address);

			return string.Format("RCPT TO:<{0}> {1}\r\n", address, additional);
		}

		public override string ToString()
		{
			if( name.Length != 0 )
                return String.Format("\"{0}\" <{1}>", name, address);
			else
                return String.Format("<{0}>", address);
        }

		public string ToEncodedString(BodyEncodingType encodingType, string charset)
		{
			if( name.Length != 0 )
				return String.Format("\"{0}\" <{1}>", MimeHelper.EncodeMimeHeader(name,charset, encodingType), address);
			else
				return String.Format("<{0}>", address);
		}

	}
}
