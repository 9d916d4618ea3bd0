using System;
namespace CalsaFen
{
	/// <summary>
	/// A simple faked pointer for internal string handling
	/// </summary>
	internal class ByteCursor
	{
		/// <summary>
		/// The array is shared, not copied, by Clone, OffsetBy and the search methods, so a write
		/// through SetCurrent is seen by every cursor on the same buffer.
		/// </summary>
		internal byte[] buffer;
		/// <summary>
		/// An offset equal to the buffer length marks the end. Current, CurrentLower and Peek
		/// return 0 there instead of reading past the array.
		/// </summary>
		internal int offset = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		public ByteCursor()
		{

		}

		/// <summary>
		/// Get raw buffer associted with the pointer
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				return this.buffer;
			}
		}

		/// <summary>
		/// Define conversion from a byte array to ByteCursor.
		/// </summary>
		/// <param name="buffer">
		/// buffer to associate with the pointer
		/// </param>
		/// <returns>
		/// ByteCursor object
		/// </returns>
		public static implicit operator ByteCursor(byte[] buffer)
		{
			// The array is wrapped without copying, and the cursor starts at offset 0.
			ByteCursor ptr = new ByteCursor();
			ptr.buffer = buffer;
			return ptr;
		}

		/// <summary>
		/// convert a string to ByteCursor
		/// </summary>
		/// <param name="buffer">string</param>
		/// <returns>ByteCursor object</returns>
		public static implicit operator ByteCursor(string buffer)
		{
			ByteCursor ptr = new ByteCursor();
			// The string is stored as UTF-8 bytes, so a non-ASCII character takes more than one
			// position.
			ptr.buffer = System.Text.Encoding.UTF8.GetBytes(buffer);
			return ptr;
		}

		public bool AtEnd
		{
			get
			{
				return (this.offset >= this.buffer.Length);
			}
		}

		public bool NotAtEnd
		{
			get
			{
				return (this.offset < this.buffer.Length);
			}
		}

		public int Position
		{
			get
			{
				return this.offset;
			}
		}

		/// <summary>
		///	get the character which pointer refer to
		/// </summary>
		public byte Current
		{
			get
			{
				// avoid index out of boundary
				if (this.offset == this.buffer.Length)
					return 0;

				return this.buffer[this.offset];
			}
		}

		/// <summary>
		///	get the lower case character which pointer refer to
		/// </summary>
		public byte CurrentLower
		{
			get
			{
				if (this.offset == this.buffer.Length)
					return 0;

				byte c = this.buffer[this.offset];
				// Only ASCII A to Z (65 to 90) are folded, by adding 32. For example 'H' (72)
				// becomes 'h' (104). Other bytes, including parts of multi-byte UTF-8 sequences,
				// are left unchanged.
				if (c >= 65 && c <= 90)
					c += 32;
				return c;
			}
		}

		public bool IsNull()
		{
			return this.buffer==null;
		}

		public static bool operator >(ByteCursor p1, ByteCursor p2)
		{
			// Ordering compares offsets only, so both cursors must refer to the same array
			// instance. Different arrays throw ArgumentException even when their contents are
			// equal.
			if (p1.buffer != p2.buffer)
				throw new ArgumentException();

			return (p1.offset > p2.offset);
		}


		public static bool operator >=(ByteCursor p1, ByteCursor p2)
		{
			if (p1.buffer != p2.buffer)
				throw new ArgumentException();

			return (p1.offset >= p2.offset);
		}

		public static bool operator <(ByteCursor p1, ByteCursor p2)
		{
			if (p1.buffer != p2.buffer)
				throw new ArgumentException();

			return (p1.offset < p2.offset);
		}

		public static bool operator <=(ByteCursor p1, ByteCursor p2)
		{
			if (p1.buffer != p2.buffer)
				throw new ArgumentException();

			return (p1.offset <= p2.offset);
		}

		/// <summary>
		/// cut buffer
		/// </summary>
		/// <param name="v">
		/// length to cut
		/// </param>
		/// <returns>
		/// raw buffer
		/// </returns>
		public byte[] ReadBytes(int v)
		{
			// The count is clamped to the bytes left. For example, a 10-byte buffer at offset 7
			// asked for 5 returns 3 bytes. The cursor does not move.
			if (v > this.buffer.Length - this.offset)
				v = this.buffer.Length - this.offset;

			byte[] retVal = new byte[v];
			System.Buffer.BlockCopy(this.buffer, this.offset, retVal, 0, v);

			return retVal;
		}


		/// <summary>
		/// cut buffer
		/// </summary>
		public byte[] ReadRest()
		{
			// Copies from the current offset to the end without moving the cursor. At the end it
			// returns an empty array.
			int iLen = this.buffer.Length - this.offset;

			byte[] retVal = new byte[iLen];
			System.Buffer.BlockCopy(this.buffer, this.offset, retVal, 0, iLen);

			return retVal;
		}


		/// <summary>
		/// get current byte
		/// </summary>
		/// <returns>
		/// current byte which pointer refer to
		/// </returns>
		public byte Peek()
		{
			if (this.offset == this.buffer.Length)
				return 0;

			return this.buffer[this.offset];
		}


		public byte PeekAt(int v)
		{
			// Returns 0 only when offset plus v lands exactly on the end.
			if (this.offset + v == this.buffer.Length)
				return 0;

			return this.buffer[this.offset + v];
		}

		/// <summary>
		/// Overload ++ operator
		/// </summary>
		public static ByteCursor operator ++(ByteCursor ptr)
		{
			// ++, + and -- change this cursor in place and return the same object, so every
			// reference to it moves too. Use OffsetBy or Clone for an independent cursor.
			ptr.offset++;
			return ptr;
		}

		public static ByteCursor operator +(ByteCursor ptr, int offset)
		{
			ptr.offset += offset;
			return ptr;
		}

		public static ByteCursor operator --(ByteCursor ptr)
		{
			ptr.offset--;
			return ptr;
		}

        public static int operator -(ByteCursor p1, ByteCursor p2)
        {
            // The result is meaningful only for cursors on the same buffer. Unlike the comparison
            // operators, no check is made here.
            return p1.offset - p2.offset;
        }

		/// <summary>
		/// move ByteCursor
		/// </summary>
		/// <param name="v">offset</param>
		/// <returns>ByteCursor object</returns>
		public ByteCursor OffsetBy(int v)
		{
			// Returns a new cursor on the same array and leaves this one where it is.
			ByteCursor retVal = new ByteCursor();
			retVal.buffer = this.buffer;
			retVal.offset = this.offset + v;
			return retVal;
		}

		/// <returns>copied ByteCursor object</returns>
		public ByteCursor Clone()
		{
			ByteCursor retVal = new ByteCursor();
			retVal.buffer = this.buffer;
			retVal.offset = this.offset;
			return retVal;
		}

		/// <summary>
		/// remaining length of ByteCursor
		/// </summary>
		public int Remaining
		{
			get
			{
				return this.buffer.Length - this.offset;
			}
		}

		/// <summary>
		/// find a specified charactor and return ByteCursor refer to the charactor
		/// find from present position to last position.
		/// </summary>
		/// <param name="v">specified charactor</param>
		/// <returns>found ByteCursor</returns>
		public ByteCursor IndexOf(char v)
		{
			// Convert.ToByte throws OverflowException for a char above 255.
			return this.IndexOf(Convert.ToByte(v));
		}

		/// <summary>
		/// find a specified charactor and return ByteCursor refer to the charactor
		/// find from last position to beginning.
		/// </summary>
		/// <param name="v">specified charactor</param>
		/// <returns>found ByteCursor</returns>
		public ByteCursor LastIndexOf(char v)
		{
			return this.LastIndexOf(Convert.ToByte(v));
		}

		/// <summary>
		/// find a specified charactor and return ByteCursor refer to the charactor
		/// find from last position to beginning.
		/// </summary>
		/// <param name="v">specified charactor</param>
		/// <returns>found ByteCursor</returns>
		public ByteCursor LastIndexOf(byte v)
		{
			// Scans backwards from the last byte down to the current offset, so a match is never
			// before this cursor. Returns null when nothing is found.
			for (int j = this.buffer.Length - 1; j >= this.offset; j--)
			{
				if (this.buffer[j] == v)
				{
					ByteCursor retVal = new ByteCursor();
					retVal.offset = j;
					retVal.buffer = this.buffer;
					return retVal;
				}
			}

			return null;
		}

		/// <summary>
		/// find a specified charactor and return ByteCursor refer to the charactor
		/// find from present position to last position.
		/// </summary>
		/// <param name="v">specified charactor</param>
		/// <returns>found ByteCursor</returns>
		public ByteCursor IndexOf(byte v)
		{
			for (int j = this.offset; j < this.buffer.Length; j++)
			{
				if (this.buffer[j] == v)
				{
					ByteCursor retVal = new ByteCursor();
					retVal.offset = j;
					retVal.buffer = this.buffer;
					return retVal;
				}
			}

			return null;
		}


		/// <summary>
		/// find any byte of a specified byte set and return ByteCursor refer to it,
		/// find from present position to last position.
		/// </summary>
		/// <param name="v">specified byte set</param>
		/// <returns>found ByteCursor</returns>
		public ByteCursor IndexOf(byte[] v)
		{
			// Matches any single byte of the set, not the sequence. The earliest position in the
			// buffer wins.
			for (int j = this.offset; j < this.buffer.Length; j++)
			{
				byte by = this.buffer[j];

				for (int k = 0; k < v.Length; k++)
				{
					if (by == v[k])
					{
						ByteCursor retVal = new ByteCursor();
						retVal.offset = j;
						retVal.buffer = this.buffer;
						return retVal;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// find any charactor of a specified string and return ByteCursor refer to it,
		/// find from present position to last position.
		/// </summary>
		/// <param name="v">specified string</param>
		/// <returns>found ByteCursor</returns>
		public ByteCursor IndexOf(string v)
		{
			// A pattern such as "\r\n" therefore matches a lone CR or a lone LF.
			byte[] tmp = System.Text.Encoding.UTF8.GetBytes(v);
			return this.IndexOf(tmp);
		}

		/// <summary>
		/// find ByteCursor of next line and return it
		/// </summary>
		/// <returns>next line ByteCursor if found, else null</returns>
		public ByteCursor FindNextLine()
		{
			// The search stops at the first CR or LF. A CR LF pair is stepped over as one break,
			// and a lone CR or LF as one byte. For "ab\r\ncd" the result points at 'c'. Returns
			// null when there is no break.
			ByteCursor v = this.IndexOf("\r\n");
			if (v == null)
				return null;

			if (v.Current == 13)
			{
				v++;

				if (v.Current == 10)
					v++;
			}
			else
				v++;

			return v;
		}

		/// <returns>ByteCursor of next line break if found, else null</returns>
		public ByteCursor FindCrLf()
		{
			// The result points at the first CR or LF byte, which need not start a CR LF pair.
			ByteCursor v = this.IndexOf("\r\n");
			return v;
		}

		/// <summary>
		/// find ByteCursor of the next empty line and return it
		/// </summary>
		/// <returns>empty line ByteCursor if found, else null</returns>
		public ByteCursor ReadLine()
		{
			// Moves from break to break until a break is directly followed by another CR or LF,
			// which means an empty line. The result points at that empty line's break. For "A:
			// b\r\n\r\nbody" that is offset 6.
			ByteCursor ptr = this.Clone();
			while (true)
			{
				ptr = ptr.FindCrLf();
				if (ptr == null)
					return null;

				if (ptr.Current == 13)
				{
					ptr++;

					if (ptr.Current == 10)
						ptr++;
				}
				else
					ptr++;

				if (ptr.Current == 13 || ptr.Current == 10)
					return ptr;
			}
		}

		/// <summary>
		/// find ByteCursor after the next empty line and return it
		/// </summary>
		/// <returns>ByteCursor after the empty line if found, else null</returns>
		public ByteCursor ReadLineTrimmed()
		{
			// Works like ReadLine, but also steps over the empty line's own break. For "A:
			// b\r\n\r\nbody" the result points at the 'b' of body, offset 8.
			ByteCursor ptr = this.Clone();
			while (true)
			{
				ptr = ptr.FindCrLf();
				if (ptr == null)
					return null;

				if (ptr.Current == 13)
				{
					ptr++;

					if (ptr.Current == 10)
						ptr++;
				}
				else
					ptr++;

				if (ptr.Current == 13 || ptr.Current == 10)
				{
					if (ptr.Current == 13)
					{
						ptr++;

						if (ptr.Current == 10)
							ptr++;
					}
					else
						ptr++;

					return ptr;
				}
			}
		}


		/// <summary>
		/// find ByteCursor of the line break before the next empty line and return it
		/// </summary>
		/// <returns>line break ByteCursor if found, else null</returns>
		public ByteCursor ReadLineCopy()
		{
			// Returns the break that ends the last non-empty line before the empty one. For "A:
			// b\r\n\r\nbody" that is offset 4.
			ByteCursor ptr = this.Clone();
			while (true)
			{
				ptr = ptr.FindCrLf();
				if (ptr == null)
					return null;

				// The position is saved before the break is stepped over, because that position is
				// what gets returned.
				ByteCursor p2 = ptr.Clone();

				if (ptr.Current == 13)
				{
					ptr++;

					if (ptr.Current == 10)
						ptr++;
				}
				else
					ptr++;

				if (ptr.Current == 13 || ptr.Current == 10)
					return p2;
			}
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int StartsWith(ByteCursor v, string s)
		{
			// This is a full comparison, not a prefix test: any text in v after the pattern makes
			// the result non-zero.
			ByteCursor pattern = System.Text.Encoding.UTF8.GetBytes(s);
			return ByteCursor.Compare(v, pattern);
		}

		/// <summary>
		/// find a specified hearder name, e.g User-Agent:
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int Compare(ByteCursor v, ByteCursor s)
		{
			// Clones are compared so that the caller's cursors do not move.
			ByteCursor p1 = v.Clone();
			ByteCursor p2 = s.Clone();

			// Both cursors read 0 at the end, so the loop stops at the first mismatch or when v
			// runs out. The result is 0 only when both ends are reached together.
			while (p1.Current == p2.Current && p1.NotAtEnd)
			{
				p1++;
				p2++;
			}

			if (p1.Current == p2.Current && p1.AtEnd)
				return 0;

			// If v is longer the result is -1, and if it is shorter the result is 1. Otherwise the
			// order follows the first differing byte.
			if (p1.NotAtEnd && p2.AtEnd)
				return -1;

			if (p2.NotAtEnd && p1.AtEnd)
				return 1;

			if (p1.Current > p2.Current)
				return 1;

			return -1;
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:, case-insentitive
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int CompareIgnoreCase(ByteCursor v, string s)
		{
			ByteCursor pattern = System.Text.Encoding.UTF8.GetBytes(s);
			return CompareIgnoreCase(v, pattern);
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:, case-insentitive
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int CompareIgnoreCase(ByteCursor v, ByteCursor s)
		{
			ByteCursor p1 = v.Clone();
			ByteCursor p2 = s.Clone();

			while (p1.CurrentLower == p2.CurrentLower && p1.NotAtEnd)
			{
				p1++;
				p2++;
			}

			if (p1.CurrentLower == p2.CurrentLower && p1.AtEnd)
				return 0;

			if (p1.NotAtEnd && p2.AtEnd)
				return -1;

			if (p2.NotAtEnd && p1.AtEnd)
				return 1;

			if (p1.CurrentLower > p2.CurrentLower)
				return 1;

			return -1;
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <param name="count">
		/// the maximum characters of s
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int CompareN(ByteCursor v, string s, int count)
		{
			ByteCursor pattern = System.Text.Encoding.UTF8.GetBytes(s);
			return CompareN(v, pattern, count);
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <param name="count">
		/// the maximum characters of s
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int CompareN(ByteCursor v, ByteCursor s, int count)
		{
			ByteCursor p3 = v.Clone();
			ByteCursor p4 = s.Clone();
			// cnt starts at 1, so the loop advances at most count - 1 times and examines at most
			// count bytes. A count of 1 compares only the first byte.
			int cnt = 1;

			while (p3.Current == p4.Current && p3.NotAtEnd && cnt < count)
			{
				p3++;
				p4++;
				cnt++;
			}

			// The result is 0 when the first count bytes all match.
			if (p3.Current == p4.Current && cnt == count)
				return 0;

			// The result is also 0 when both sides run out together after at least one step, so
			// text shorter than count can still match.
			if (p3.AtEnd && p4.AtEnd && cnt > 1)
				return 0;

			if (p3.NotAtEnd && p4.AtEnd)
				return -1;

			if (p4.NotAtEnd && p3.AtEnd)
				return 1;

			if (p3.Current > p4.Current)
				return 1;

			return -1;
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:, case-insentitive
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <param name="count">
		/// the maximum characters of s
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int CompareNIgnoreCase(ByteCursor v, string s, int count)
		{
			ByteCursor pattern = System.Text.Encoding.UTF8.GetBytes(s);
			return CompareNIgnoreCase(v, pattern, count);
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <returns>
		/// a pointer to the position where the hearder name begins, if find succeeded, else return null pointer
		/// </returns>
		public static ByteCursor FindString(ByteCursor v, string s)
		{
			ByteCursor pattern = System.Text.Encoding.UTF8.GetBytes(s);

			ByteCursor p1 = v.Clone();
			while (!p1.AtEnd)
			{
				// Tries the whole pattern at each position, case-sensitively, and returns the
				// first offset where it matches. Searching "X-A: 1" for "A:" returns offset 2.
				// Returns null if there is no match.
				if (CompareN(p1, pattern, pattern.Remaining) == 0)
					return p1;

				p1++;
			}

			return null;
		}


		/// <summary>
		/// find a specified hearder name, e.g User-Agent:, case-insentitive
		/// </summary>
		/// <param name="v">
		/// pointer of text to find
		/// </param>
		/// <param name="s">
		/// pointer of header name to find
		/// </param>
		/// <param name="count">
		/// the maximum characters of s
		/// </param>
		/// <returns>
		/// 0 if find succeeded, else return non-zero
		/// </returns>
		public static int CompareNIgnoreCase(ByteCursor v, ByteCursor s, int count)
		{
			ByteCursor p3 = v.Clone();
			ByteCursor p4 = s.Clone();
			int cnt = 1;

			while (p3.CurrentLower == p4.CurrentLower && p3.NotAtEnd && cnt < count)
			{
				p3++;
				p4++;
				cnt++;
			}

			if (p3.CurrentLower == p4.CurrentLower && cnt == count)
				return 0;

			if (p3.AtEnd && p4.AtEnd && cnt > 1)
				return 0;

			if (p3.NotAtEnd && p4.AtEnd)
				return -1;

			if (p4.NotAtEnd && p3.AtEnd)
				return 1;

			if (p3.CurrentLower > p4.CurrentLower)
				return 1;

			return -1;
		}


		/// <returns>value</returns>
		public override string ToString()
		{
			// Decodes from the current offset to the end as UTF-8. The cursor does not move.
			string retVal = System.Text.Encoding.UTF8.GetString(this.buffer, this.offset, this.Remaining);
			return retVal;
		}

		/// <summary>
		/// Set byte which pointer refered to
		/// </summary>
		/// <param name="v">charactor to set</param>
		protected internal void SetCurrent(byte v)
		{
			this.buffer[this.offset] = v;
		}

		/// <summary>
		/// to string with max equal to the number v
		/// </summary>
		public string ReadString(int v)
		{
			int iLen = this.buffer.Length - this.offset;
			if (iLen >= v)
				iLen = v;

			// Decodes at most v bytes. A cut inside a multi-byte UTF-8 sequence turns the partial
			// character into a replacement character.
			return System.Text.Encoding.UTF8.GetString(this.buffer, this.offset, iLen);
		}
	}
}
