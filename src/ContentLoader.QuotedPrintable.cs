/*
 * Encodes bytes as quoted-printable style text in two passes. First, each byte is either copied or
 * replaced by an escape built from looked-up format strings. Then, unless header mode is
 * requested, the escaped text is wrapped into lines joined by the break text. Wrapping moves
 * position and remaining together and prefers existing CRs, then the last space, otherwise
 * deferring to FoldQuotedPrintableLine. GetNameByCode maps numeric codes to names from CodeNames.
 */
namespace CalsaFen
{
	internal partial class ContentLoader
	{
		public static string EncodeQuotedPrintable(byte[] data, int lineLength, string lineBreak, ContentEncodingKind kind)
		{
			if (data.Length == 0)
			{
				return "";
			}
			// A null line break falls back to a looked-up default, whose length later drives the
			// position arithmetic.
			string breakText = lineBreak ?? ResourceStrings.LookupString("", 61504);
			// Widths below 10 are raised to 10.
			if (lineLength < 10)
			{
				lineLength = 10;
			}
			int count = data.Length;
			LineBuffer encoded = new LineBuffer();
			encoded.EnsureCapacity(count * 3);
			string escaped;
			byte current;
			for (int index = 0; index < count; index++)
			{
				current = data[index];
				// Escapes '=' (61), bytes above 126, a final '.' (46), and control bytes other
				// than CR, LF and tab.
				if (current == 61 || current > 126 || (index == count - 1 && current == 46 || current < 32 && current != 13 && current != 10 && current != 9 && current != 32))
				{
					escaped = string.Format(ResourceStrings.LookupString("", 62148), new object[]
					{
						current.ToString(ResourceStrings.LookupString("", 59837))
					});
					encoded.Append(escaped);
				}
				else if (current == 63 && kind == ContentEncodingKind.EncodingHeader)
				{
					// Header mode also escapes '?' (63).
					escaped = string.Format(ResourceStrings.LookupString("", 62148), new object[]
					{
						current.ToString(ResourceStrings.LookupString("", 59837))
					});
					encoded.Append(escaped);
				}
				else if ((current == 13 || current == 10) && index > 0 && index < count - 1 && data[index + 1] == 46)
				{
					// An inner CR or LF followed by '.' is copied raw, then index advances so the
					// dot is escaped and skipped by the loop.
					encoded.AppendByte(data[index]);
					index++;
					escaped = string.Format(ResourceStrings.LookupString("", 62148), new object[]
					{
						data[index].ToString(ResourceStrings.LookupString("", 59837))
					});
					encoded.Append(escaped);
				}
				else
				{
					encoded.AppendByte(data[index]);
				}
			}
			// Header mode returns the escaped text unwrapped.
			if (kind == ContentEncodingKind.EncodingHeader)
			{
				return encoded.Substring(0);
			}
			LineBuffer line = new LineBuffer();
			LineBuffer result = new LineBuffer();
			line.EnsureCapacity(lineLength + breakText.Length + 1);
			int remaining = encoded.GetLength();
			int position = 0;
			int available = remaining;
			int breakLength = breakText.Length;
			while (remaining > 0)
			{
				line.Clear();
				available = encoded.GetLength() - position;
				int take = remaining >= lineLength ? lineLength : available;
				// A chunk starting with '.' has it replaced and the same position retried, with
				// remaining raised by two to track the insertion.
				if (encoded.CharAt(position) == 46)
				{
					encoded.Remove(position, 1);
					encoded.Insert(position, ResourceStrings.LookupString("", 62611));
					remaining += 2;
					continue;
				}
				line.Append(encoded.Substring(position, take));
				// A short chunk is the tail: the rest is appended whole, and the cleared line ends
				// the loop with a final break.
				if (line.GetLength() < lineLength)
				{
					result.Append(encoded.Substring(position));
					line.Clear();
				}
				if (line.GetLength() == 0)
				{
					result.Append(breakText);
					break;
				}
				while (true)
				{
					int crIndex = line.IndexOf('\r');
					if (crIndex == breakLength + lineLength - 1 && line.CharAt(crIndex) == 13)
					{
						line.Remove(crIndex, 1);
						crIndex = -1;
					}
					if (crIndex == -1)
					{
						if (line.GetLength() == breakLength + lineLength)
						{
							line = line.Slice(0, line.GetLength() - breakLength);
						}
						// Without a CR the line breaks after its last space; with no space,
						// FoldQuotedPrintableLine adjusts take, and false repeats the inner loop.
						int spaceIndex = line.LastIndexOf(' ');
						if (spaceIndex == -1)
						{
							if (!FoldQuotedPrintableLine(ref line, lineLength, ref take, true))
							{
								continue;
							}
							result.Append(line.Substring(0));
							result.Append(ResourceStrings.LookupString("", 59887));
							result.Append(breakText);
							remaining -= take;
							position += take;
							break;
						}
						else
						{
							line = line.Slice(0, spaceIndex + 1);
							// A space ending a full chunk is trimmed and the search repeats. For
							// example, with lineLength 10, 'abcd efgh ' becomes 'abcd efgh', then
							// 'abcd ', so 5 characters are consumed.
							if (line.GetLength() >= lineLength)
							{
								line = line.Slice(0, line.GetLength() - 1);
								continue;
							}
							result.Append(line.Substring(0));
							result.Append(ResourceStrings.LookupString("", 59887));
							result.Append(breakText);
							remaining -= line.GetLength();
							position += line.GetLength();
							break;
						}
					}
					else
					{
						// A CR at offset 0 counts as an existing break, and both counters skip
						// breakText.Length.
						if (crIndex == 0)
						{
							result.Append(breakText);
							remaining -= breakText.Length;
							position += breakText.Length;
							break;
						}
						line = line.Slice(0, crIndex);
						if (FoldQuotedPrintableLine(ref line, lineLength, ref take, false))
						{
							result.Append(line.Substring(0));
							result.Append(breakText);
							remaining -= take + breakText.Length;
							position += take + breakText.Length;
							break;
						}
					}
				}
			}
			line.Clear();
			encoded.Clear();
			return result.Substring(0);
		}

		/// <summary>
		/// Same looked-up text GetNameByCode returns when no code matches.
		/// </summary>
		public static string EmptyValue()
		{
			return ResourceStrings.LookupString("", 62847);
		}

		/// <summary>
		/// Scans rows in order, parsing column 1 and returning column 0 of the first match; a
		/// non-numeric cell makes int.Parse throw.
		/// </summary>
		public static string GetNameByCode(int code)
		{
			string name = ResourceStrings.LookupString("", 62847);
			int rows = CodeNames.GetLength(0);
			for (int index = 0; index < rows; index++)
			{
				if (code == int.Parse(CodeNames[index, 1]))
				{
					name = CodeNames[index, 0];
					break;
				}
			}
			return name;
		}
	}
}
