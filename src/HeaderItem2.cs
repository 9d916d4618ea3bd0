/*
 * Holds one message header as a trimmed key and a value, either split from "Key: value" text or
 * given separately, and renders it back as "Key: value". The value setter folds embedded line
 * breaks so every continuation line starts with whitespace. SubValue reads either the main field
 * value or a named parameter through MimeHelper.
 */
using System;

using System.Text;
using System.Runtime.InteropServices;

namespace CalsaFen
{
	public sealed class HeaderItem2
	{
		string headerKey;
		string headerValue;
		bool showAnyway = false;

		/// <summary>
		/// Splits at the first colon, so "X: a:b" gives key X and value a:b; text with no colon
		/// throws ArgumentNullException.
		/// </summary>
		public HeaderItem2([In]string strHeader)
		{
			headerKey = "";
			headerValue = "";
			int pos = strHeader.IndexOf(":");
			if( pos == -1 )
				throw new System.ArgumentNullException("HeaderItem", "Invalid header string!");
			else{
				HeaderKey = strHeader.Substring(0,pos);
				HeaderValue = strHeader.Substring(pos+1);
			}
        }

		public HeaderItem2([In]string hdrKey,[In]string hdrValue)
		{
			headerKey = "";
			headerValue = "";
			HeaderKey = hdrKey;
			HeaderValue = hdrValue;
		}
		public HeaderItem2([In]string hdrKey,[In]string hdrValue,[In]bool bShow)
		{
			headerKey = "";
			headerValue = "";
			HeaderKey = hdrKey;
			HeaderValue = hdrValue;
			ShowAnyway = bShow;
        }

		public static HeaderItem2 Create([In]string str)
		{
			return new HeaderItem2(str);
		}

		public string HeaderKey
		{
			get{ return headerKey;}
			set{ if (value == null)
					throw new System.ArgumentNullException("HeaderKey");
				else if(value.Trim().Length == 0)
					throw new System.ArgumentNullException("HeaderKey");
				else if( value.IndexOfAny(new char[2]{'\r','\n'}) != -1)
					throw new System.Exception("HeaderKey can't contain \\r or \\n .");
				else
					headerKey= value.Trim();
			}
		}
	
		public bool ShowAnyway
		{
			get{ return showAnyway;}
			set{showAnyway= value;}
		}

		public string HeaderValue
		{
			get{ return headerValue;}
			set{ if (value == null)
					 throw new System.ArgumentNullException("HeaderValue");
				else{
					// Only the ends are trimmed; line breaks inside the value are kept and folded
					// below.
					string outvalue = value.Trim(new char[4]{' ','\t','\r','\n'});
					StringBuilder sbvalue = new StringBuilder(outvalue);
					
					for(int i=0;i<sbvalue.Length;i++)
					{
						// Example: "a\r\nb" becomes "a\r\n\tb". The i++ steps over the inserted
						// tab so it is not scanned again.
						if( sbvalue[i] == '\n' && i + 1 < sbvalue.Length && sbvalue[i + 1] != ' ' && sbvalue[i + 1] != '\t' )
						{
							sbvalue.Insert(i+1, '\t');
							i ++;
						}
					}
					headerValue = sbvalue.ToString();
				}
			}
		}

		/// <summary>
		/// A null subKey returns the main field value; any other key returns that parameter's
		/// value. The result starts as an empty string before MimeHelper fills it.
		/// </summary>
		public string SubValue(string subKey)
		{
			string subValue="";
			if( subKey == null )
			{
                MimeHelper.ParseFieldValue((ByteCursor)headerValue, ref subValue);
            }
			else
			{
                MimeHelper.ParseParameter((ByteCursor)headerValue, subKey, ref subValue);
            }

            return subValue;
		}

		public override string ToString()
		{
			return String.Format("{0}: {1}", HeaderKey, HeaderValue);
		}

		public HeaderItem2 Copy()
		{
			// ShowAnyway is carried over, and key and value pass through their setters again.
			return new HeaderItem2( HeaderKey,HeaderValue,showAnyway);
		}

	}
}
