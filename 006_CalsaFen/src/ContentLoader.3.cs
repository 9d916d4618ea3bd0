namespace CalsaFen
{
	internal partial class ContentLoader
	{
		public static string EncodeFolded(byte[] data, int lineLength, string lineBreak, ContentEncodingKind kind)
		{
			if (data.Length == 0)
			{
				return "";
			}
			string breakText = lineBreak ?? ResourceStrings.LookupString("", 61504);
			if (lineLength < 10)
			{
				lineLength = 10;
			}
			int count = data.Length;
			LineBuffer encoded = new LineBuffer();
			encoded.hi(count * 3);
			string escaped;
			byte current;
			for (int index = 0; index < count; index++)
			{
				current = data[index];
				if (current == 61 || current > 126 || (index == count - 1 && current == 46 || current < 32 && current != 13 && current != 10 && current != 9 && current != 32))
				{
					escaped = string.Format(ResourceStrings.LookupString("", 62148), new object[]
					{
						current.ToString(ResourceStrings.LookupString("", 59837))
					});
					encoded.hn(escaped);
				}
				else if (current == 63 && kind == ContentEncodingKind.EncodingHeader)
				{
					escaped = string.Format(ResourceStrings.LookupString("", 62148), new object[]
					{
						current.ToString(ResourceStrings.LookupString("", 59837))
					});
					encoded.hn(escaped);
				}
				else if ((current == 13 || current == 10) && index > 0 && index < count - 1 && data[index + 1] == 46)
				{
					encoded.hq(data[index]);
					index++;
					escaped = string.Format(ResourceStrings.LookupString("", 62148), new object[]
					{
						data[index].ToString(ResourceStrings.LookupString("", 59837))
					});
					encoded.hn(escaped);
				}
				else
				{
					encoded.hq(data[index]);
				}
			}
			if (kind == ContentEncodingKind.EncodingHeader)
			{
				return encoded.hm(0);
			}
			LineBuffer line = new LineBuffer();
			LineBuffer result = new LineBuffer();
			line.hi(lineLength + breakText.Length + 1);
			int remaining = encoded.hc();
			int position = 0;
			int available = remaining;
			int breakLength = breakText.Length;
			while (remaining > 0)
			{
				line.hd();
				available = encoded.hc() - position;
				int take = remaining >= lineLength ? lineLength : available;
				if (encoded.hs(position) == 46)
				{
					encoded.he(position, 1);
					encoded.hf(position, ResourceStrings.LookupString("", 62611));
					remaining += 2;
					continue;
				}
				line.hn(encoded.hl(position, take));
				if (line.hc() < lineLength)
				{
					result.hn(encoded.hm(position));
					line.hd();
				}
				if (line.hc() == 0)
				{
					result.hn(breakText);
					break;
				}
				while (true)
				{
					int crIndex = line.gy('\r');
					if (crIndex == breakLength + lineLength - 1 && line.hs(crIndex) == 13)
					{
						line.he(crIndex, 1);
						crIndex = -1;
					}
					if (crIndex == -1)
					{
						if (line.hc() == breakLength + lineLength)
						{
							line = line.hj(0, line.hc() - breakLength);
						}
						int spaceIndex = line.ha(' ');
						if (spaceIndex == -1)
						{
							if (!FoldQuotedPrintableLine(ref line, lineLength, ref take, true))
							{
								continue;
							}
							result.hn(line.hm(0));
							result.hn(ResourceStrings.LookupString("", 59887));
							result.hn(breakText);
							remaining -= take;
							position += take;
							break;
						}
						else
						{
							line = line.hj(0, spaceIndex + 1);
							if (line.hc() >= lineLength)
							{
								line = line.hj(0, line.hc() - 1);
								continue;
							}
							result.hn(line.hm(0));
							result.hn(ResourceStrings.LookupString("", 59887));
							result.hn(breakText);
							remaining -= line.hc();
							position += line.hc();
							break;
						}
					}
					else
					{
						if (crIndex == 0)
						{
							result.hn(breakText);
							remaining -= breakText.Length;
							position += breakText.Length;
							break;
						}
						line = line.hj(0, crIndex);
						if (FoldQuotedPrintableLine(ref line, lineLength, ref take, false))
						{
							result.hn(line.hm(0));
							result.hn(breakText);
							remaining -= take + breakText.Length;
							position += take + breakText.Length;
							break;
						}
					}
				}
			}
			line.hd();
			encoded.hd();
			return result.hm(0);
		}

		public static string EmptyValue()
		{
			return ResourceStrings.LookupString("", 62847);
		}

		public static string GetNameByCode(int code)
		{
			string name = ResourceStrings.LookupString("", 62847);
			int rows = EncodedPairs.GetLength(0);
			for (int index = 0; index < rows; index++)
			{
				if (code == int.Parse(EncodedPairs[index, 1]))
				{
					name = EncodedPairs[index, 0];
					break;
				}
			}
			return name;
		}
	}
}
