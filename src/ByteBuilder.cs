using System;
using System.Text;


namespace CalsaFen
{
	// A very easy and fast string buffer

	internal sealed class ByteBuilder
	{
		/// <summary>
		/// Only the first size bytes are content; the rest is spare capacity. Clear and TrimEnd
		/// only lower size and never zero the bytes.
		/// </summary>
		internal byte[] storage = new byte[0];
		private int size = 0;

		/// <summary>
		/// constructor
		/// </summary>
		public ByteBuilder()
		{
			this.size = 0;
			// The field initializer leaves an empty array here, so GetCapacity returns 256.
			this.storage = new byte[this.GetCapacity()];
		}

		/// <summary>
		/// constructor with define default size
		/// </summary>
		/// <param name="v">
		/// size
		/// </param>
		public ByteBuilder(int v)
		{
			this.size = 0;
			this.storage = new byte[v];
		}

		/// <summary>
		/// constructor with content
		/// </summary>
		/// <param name="v">
		/// buffer to assign
		/// </param>
		public ByteBuilder(byte[] v)
		{
			if (v == null)
			{
				this.Reset();
				return;
			}

			this.size = v.Length;
			// Capacity is the larger of 256 and the input length, because storage is still the
			// empty array when GetCapacity runs.
			this.storage = new byte[Math.Max(this.GetCapacity(), this.size)];
			System.Buffer.BlockCopy(v, 0, this.storage, 0, this.size);
		}

		/// <summary>
		/// constructor with content
		/// </summary>
		/// <param name="v">
		/// buffer to assign
		/// </param>
		/// <param name="index">
		/// begin to assign
		/// </param>
		/// <param name="count">
		/// length to assign
		/// </param>
		public ByteBuilder(byte[] v, int index, int count)
		{
			if (v == null)
			{
				this.Reset();
				return;
			}

			this.size = count;
			this.storage = new byte[Math.Max(this.GetCapacity(), this.size)];
			System.Buffer.BlockCopy(v, index, this.storage, 0, this.size);
		}

		/// <summary>
		/// destructor
		/// </summary>
		~ByteBuilder()
		{
			this.Reset();
		}

		/// <summary>
		/// remove the specified charactors from the end of buffer
		/// </summary>
		/// <param name="v">
		/// charactor for remove
		/// </param>
		public void TrimEnd(string v)
		{
			// Each byte of v is a removable byte on its own, not a suffix. Trimming stops at the
			// first byte not in the set. For example, "ab \r\n" trimmed with " \r\n" leaves "ab".
			if (v.Length == 0)
				return;

			byte[] pattern = System.Text.Encoding.UTF8.GetBytes(v);

			int cnt = 0;
			for (int i = this.size - 1; i >= 0; i--)
			{
				bool isRemove = false;

				for (int j = 0; j < pattern.Length; j++)
				{
					if (storage[i] == pattern[j])
					{
						isRemove = true;
						break;
					}
				}

				if (!isRemove)
					break;

				cnt++;
			}

			this.size -= cnt;

		}

		/// <summary>
		/// append a string to buffer
		/// </summary>
		/// <param name="v">
		/// string to append
		/// </param>
		public void Append(string v)
		{
			byte[] tmp = System.Text.Encoding.UTF8.GetBytes(v);
			this.Append(tmp);
		}

		/// <summary>
		/// clear buffer
		/// </summary>
		public void Clear()
		{
			this.size = 0;
		}

		/// <summary>
		/// trim to fix size
		/// </summary>
		public byte[] ToArray()
		{
			byte[] retVal = new byte[this.size];
			System.Buffer.BlockCopy(this.storage, 0, retVal, 0, this.size);

			return retVal;
		}

		/// <summary>
		/// ensure buffer is enough for append
		/// </summary>
		/// <param name="v">
		/// appended length
		/// </param>
		private void EnsureCapacity(int v)
		{
			int free = this.storage.Length - this.size;

			// The buffer grows when free space is less than or equal to v, so at least one spare
			// byte always remains after an append.
			if (free > v)
				return;

			byte[] tmp = this.storage;
			int count = this.size;

			// New capacity is (length + v) doubled below 10 MiB, or plus 10 MiB above. For
			// example, capacity 256 with 200 used and 100 to append gives 56 free, so the new
			// capacity is (256 + 100) * 2 = 712.
			int iCap = this.storage.Length + v;
			if (iCap < (1024 * 1024 * 10))
				iCap *= 2;
			else
				iCap += (1024 * 1024 * 10);

			this.storage = new byte[iCap];
			System.Buffer.BlockCopy(tmp, 0, this.storage, 0, count);
			// Only the used bytes are copied, and size stays the same.
			this.size = count;
		}

		/// <summary>
		/// append an array of bytes to buffer
		/// </summary>
		/// <param name="v">
		/// array of bytes to append
		/// </param>
		public void Append(byte[] v)
		{
			this.Write(v, 0, v.Length);
		}


		/// <summary>
		/// append an array of bytes to buffer
		/// </summary>
		/// <param name="v">
		/// array of bytes to append
		/// </param>
		public void Append(ByteCursor v)
		{
			// Appends from the cursor position to the end of its array. The cursor does not move.
			this.Write(v.Data, v.Position, v.Data.Length - v.Position);
		}


		/// <summary>
		/// append an array of bytes to buffer
		/// </summary>
		/// <param name="v">
		/// array of bytes to append
		/// </param>
		/// <param name="count">
		/// count of array bytes to append
		/// </param>
		public void Append(ByteCursor v, int count)
		{
			this.Write(v.Data, v.Position, count);
		}

		/// <summary>
		/// append an byte to buffer
		/// </summary>
		/// <param name="v">
		/// byte to append
		/// </param>
		public void Append(byte v)
		{
			byte[] pattern = new byte[1];
			pattern[0] = v;
			this.Append(pattern);
		}


		/// <summary>
		/// append an array of bytes to buffer
		/// </summary>
		/// <param name="v">
		/// array of bytes to append
		/// </param>
		/// <param name="index">
		/// begin index of array bytes to append
		/// </param>
		/// <param name="count">
		/// count of array bytes to append
		/// </param>
		public void Write(byte[] v, int index, int count)
		{
			this.EnsureCapacity(count);

			System.Buffer.BlockCopy(v, index, this.storage, this.size, count);
			this.size += count;
		}

		/// <summary>
		/// append an array of bytes to buffer
		/// </summary>
		/// <param name="v">
		/// array of bytes to append
		/// </param>
		public void Append(ByteBuilder v)
		{
			// Only the counted bytes of the other builder are appended, not its spare capacity.
			this.Write(v.storage, 0, v.Count);
		}

		/// <summary>
		/// initial buffer
		/// </summary>
		public void Reset()
		{
			// Afterwards Count is 0 with a 2-byte array, whereas Clear keeps the existing array.
			this.size = 0;
			this.storage = null;
			this.storage = new byte[2];
		}

		/// <summary>
		/// find capacity
		/// </summary>
		/// <returns>
		/// capacity
		/// </returns>
		private int GetCapacity()
		{
			// 256 for an empty array. Above 10 MiB the capacity grows by 10 MiB; otherwise it
			// doubles.
			if (this.storage.Length <= 0)
				return 256;

			// 10M
			if (this.storage.Length > 1024 * 1024 * 10)
				return this.storage.Length + (1024 * 1024 * 10);

			return this.storage.Length * 2;
		}

		/// <summary>
		/// length of buffer
		/// </summary>
		public int Count
		{
			get
			{
				return this.size;
			}
		}


		/// <summary>
		/// find a specified string in buffer in forward direction
		/// </summary>
		/// <param name="v">
		/// string to find
		/// </param>
		/// <returns>
		/// position of string, if founded, else -1
		/// </returns>
		public int IndexOf(string v)
		{
			byte[] pattern = System.Text.Encoding.UTF8.GetBytes(v);
			return this.IndexOf(pattern);
		}

		/// <summary>
		/// find a specified charactor in buffer in forward direction
		/// </summary>
		/// <param name="v">
		/// charactor to find
		/// </param>
		/// <returns>
		/// position of charactor, if founded, else -1
		/// </returns>
		public int IndexOf(byte v)
		{
			for (int i = 0; i < this.size; i++)
			{
				if (this.storage[i] == v)
					return i;
			}

			return -1;
		}


		/// <summary>
		/// find a specified charactor in buffer in forward direction
		/// </summary>
		/// <param name="v">
		/// charactor to find
		/// </param>
		/// <returns>
		/// position of charactor, if founded, else -1
		/// </returns>
		public int IndexOf(char v)
		{
			return this.IndexOf((byte)v);
		}

		// find the position when the charactors matched string
		public int IndexOf(byte[] pattern)
		{
			if (pattern != null)
			{
				if (pattern.Length == 0)
					return -1;

				if (this.size < pattern.Length)
					return -1;

				for (int i = 0; i < this.size; i++)
				{
					// Stops once fewer than pattern.Length bytes remain. Returns the first offset
					// of a full match, so "abcabc" searched for "bc" gives 1.
					if (this.size - i < pattern.Length)
						return -1;

					int cnt = 0;
					for (int j = i, k = 0; j < this.size && k < pattern.Length; j++, k++)
					{
						if (this.storage[j] != pattern[k])
							break;

						cnt++;
					}

					if (cnt == pattern.Length)
						return i;
				}
			}

			return -1;
		}


		/// <summary>
		/// find a specified string in buffer in backword direction
		/// </summary>
		/// <param name="v">
		/// string to find
		/// </param>
		/// <returns>
		/// position of string, if founded, else -1
		/// </returns>
		public int LastIndexOf(string v)
		{
			byte[] pattern = System.Text.Encoding.UTF8.GetBytes(v);
			return this.LastIndexOf(pattern);
		}


		/// find string position in backword direction

		/// <summary>
		/// find the position when the charactors matched string
		/// </summary>
		/// <param name="pattern">
		/// string for finding
		/// </param>
		/// <returns>
		/// position of string, if founded, else -1
		/// </returns>
		public int LastIndexOf(byte[] pattern)
		{
			if (pattern != null)
			{
				if (pattern.Length == 0)
					return -1;

				// Scans backwards from the last byte. Near the end, partial matches fail because j
				// reaches size, so the result is the start of the last full match. "abcabc"
				// searched for "bc" gives 4.
				for (int i = this.size - 1; i >= 0; i--)
				{
					int idx = i;
					int j = idx;
					int k = 0;

					for (; j < this.size && k < pattern.Length; j++, k++)
					{
						if (storage[j] != pattern[k])
							break;
					}

					if (k == pattern.Length)
						return idx;
				}
			}

			return -1;
		}


		/// <summary>
		/// find a specified charactor in buffer in backword direction
		/// </summary>
		/// <param name="v">
		/// charactor to find
		/// </param>
		/// <returns>
		/// position of charactor, if founded, else -1
		/// </returns>
		public int LastIndexOf(char v)
		{
			return this.LastIndexOf((byte)v);
		}


		/// <summary>
		/// find a specified charactor in buffer in backword direction
		/// </summary>
		/// <param name="v">
		/// charactor to find
		/// </param>
		/// <returns>
		/// position of charactor, if founded, else -1
		/// </returns>
		public int LastIndexOf(byte v)
		{
			for (int i = this.size - 1; i >= 0; i--)
			{
				if (this.storage[i] == v)
					return i;
			}

			return -1;
		}

		public override string ToString()
		{
			// Decodes only the counted bytes, not the spare capacity.
			return System.Text.Encoding.UTF8.GetString(this.storage, 0, this.size);
		}
	}
}
