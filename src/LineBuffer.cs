using System.Text;

namespace CalsaFen
{
    /// <summary>
    /// A growable text buffer for building encoded lines (folder 006's quoted-printable encoder
    /// in ContentLoader and MailMessage's line-break normaliser). Each member is named by the
    /// work it does.
    /// </summary>
    internal class LineBuffer
    {
        private readonly StringBuilder text = new StringBuilder();

        /// <summary>Reserves room for at least capacity characters.</summary>
        public void EnsureCapacity(int capacity)
        {
            text.EnsureCapacity(capacity);
        }

        /// <summary>Empties the buffer.</summary>
        public void Clear()
        {
            text.Clear();
        }

        /// <summary>The number of characters held.</summary>
        public int GetLength()
        {
            return text.Length;
        }

        /// <summary>The character at index.</summary>
        public char CharAt(int index)
        {
            return text[index];
        }

        /// <summary>Appends a string.</summary>
        public void Append(string value)
        {
            text.Append(value);
        }

        /// <summary>Appends one character.</summary>
        public void Append(char value)
        {
            text.Append(value);
        }

        /// <summary>The text held.</summary>
        public override string ToString()
        {
            return text.ToString();
        }

        /// <summary>Appends one byte as the character of the same code.</summary>
        public void AppendByte(byte value)
        {
            text.Append((char)value);
        }

        /// <summary>Inserts value at index.</summary>
        public void Insert(int index, string value)
        {
            text.Insert(index, value);
        }

        /// <summary>Removes length characters from start.</summary>
        public void Remove(int start, int length)
        {
            text.Remove(start, length);
        }

        /// <summary>A new buffer holding length characters from start.</summary>
        public LineBuffer Slice(int start, int length)
        {
            LineBuffer part = new LineBuffer();
            part.text.Append(text.ToString(start, length));
            return part;
        }

        /// <summary>length characters from start, as a string.</summary>
        public string Substring(int start, int length)
        {
            return text.ToString(start, length);
        }

        /// <summary>The characters from start to the end, as a string.</summary>
        public string Substring(int start)
        {
            return text.ToString(start, text.Length - start);
        }

        /// <summary>The index of the first c, or -1.</summary>
        public int IndexOf(char c)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The index of the last c, or -1.</summary>
        public int LastIndexOf(char c)
        {
            for (int i = text.Length - 1; i >= 0; i--)
            {
                if (text[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
