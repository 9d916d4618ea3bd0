/*
 * Builds, parses and saves an email message as a Windows Runtime class. Properties hold addresses,
 * subject, bodies, a header list and a flat list of attachment parts. EncodedContent serialises
 * them in three steps: BuildMimeTree assembles a tree of parts, GetMimePartSize sizes it and
 * WriteMimePart writes it, with BuildHeaders filling the message headers from the properties.
 * LoadMessage goes the other way: it parses raw bytes into a part tree with ParseMimeTree or
 * ParseUuencodedParts, pulls out the text and HTML bodies, flattens the rest into MimeParts and
 * copies headers and addresses back. The constructor must run all five enable steps before
 * InitializeHeaders will build the default header list.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage;
using Windows.Storage.Streams;

namespace CalsaFen
{
	/// <summary>
	/// Created through ISmtpMailFactory with a license code. All state is per instance except the
	/// static m_seed_start counter, which every instance shares for message IDs.
	/// </summary>
	[Version(117440515u)]
	[Activatable(typeof(ISmtpMailFactory), 117440515u)]
	internal sealed class MailMessage : ISmtpMailClass
	{
		/// <summary>
		/// Enables the five steps in order, with InitializeHeaders and CheckLicense calls between
		/// them. InitializeHeaders returns at once until all five step flags are true, so only the
		/// call after EnableStepFive builds the default header list. For the same reason only the
		/// final CheckLicense can reach ContentLoader.CheckTrialStatus. ResetMessageID runs first
		/// so the ID seed follows the field-initialised date.
		/// </summary>
		public MailMessage(string licenseCode)
		{
			this.ResetMessageID();
			this.licenseCode = licenseCode;
			this.EnableStepOne(true, null);
			this.InitializeHeaders(this.style, null);
			this.CheckLicense();
			this.InitializeHeaders(this.style, null);
			this.EnableStepTwo(true, false, null);
			this.InitializeHeaders(this.style, null);
			this.CheckLicense();
			this.InitializeHeaders(this.style, null);
			this.EnableStepThree(true, false, true, null);
			this.InitializeHeaders(this.style, null);
			this.CheckLicense();
			this.InitializeHeaders(this.style, null);
			this.EnableStepFour(true, false, true, false, null);
			this.InitializeHeaders(this.style, null);
			this.CheckLicense();
			this.InitializeHeaders(this.style, null);
			this.EnableStepFive(true, false, true, false, true, null);
			this.InitializeHeaders(this.style, null);
			this.CheckLicense();
		}

		/// <summary>
		/// Returns headersReady unless every step flag is set, the headers are ready and
		/// licenseValid is false. Only in that case does it defer to
		/// ContentLoader.CheckTrialStatus, passing the license code and the runtime type.
		/// SaveAsCoreAsync calls it before writing and does not look at the returned value.
		/// </summary>
		private bool CheckLicense()
		{
			if (this.headersReady && this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive && !this.licenseValid)
			{
				return ContentLoader.CheckTrialStatus(this.licenseCode, base.GetType());
			}
			return this.headersReady;
		}

		/// <summary>
		/// Rebuilds Headers from scratch as an ordered list of mostly empty placeholders, so later
		/// ReplaceHeader calls and BuildHeaders drop values into fixed positions. The style decides
		/// where one entry sits and which extra entries are appended at the end.
		/// ApplyPriorityHeaders then overwrites the priority lines. Because the list is cleared
		/// first, any entry a caller added earlier is lost.
		/// </summary>
		private void InitializeHeaders(MailStyle style, Exception error)
		{
			// Nothing is built until all five steps are enabled; the constructor relies on this to
			// skip its early calls.
			this.headersReady = this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive;
			if (!this.headersReady)
			{
				return;
			}
			this.Headers.Clear();
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 63596), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62537), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 58908), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62487), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 60112), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 60160), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 63007), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 63640), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 57574), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 63070), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59704), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62272), ""));
			// For every style but one, this entry goes here, before the address entries; that one
			// style gets the same entry later, after them.
			if (style != MailStyle.OutlookStyle)
			{
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 61247), ""));
			}
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 58707), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59119), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 58651), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 58356), "", true));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62726), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62494), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 61746), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 58022), "", true));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 57794), "", true));
			if (style == MailStyle.OutlookStyle)
			{
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 61247), ""));
			}
			// Only this style gets the mailer entry, taking the mailer field's value at the moment
			// the list is built.
			if (style == MailStyle.EASendMailStyle)
			{
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59881), ResourceStrings.LookupString("", 63045)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 63535), this.mailer));
			}
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 60727), ""));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59078), ResourceStrings.LookupString("", 58809)));
			this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 61328), ""));
			if (style == MailStyle.OutlookExpressStyle)
			{
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59395)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 60741)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62184)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59179)));
			}
			else if (style == MailStyle.OutlookStyle)
			{
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 61494)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 60741)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 57448)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 62632)));
				this.Headers.Add(new HeaderItemImpl(ResourceStrings.LookupString("", 59179)));
			}
			// Called last so that the priority lines it replaces already exist in the list.
			this.ApplyPriorityHeaders(null);
		}

		/// <summary>
		/// Holds the message of the last exception caught by the async core methods.
		/// AddAttachmentAsync, ImportHtmlAsync, ImportTextBodyAsync and ImportHtmlBodyAsync clear
		/// it before starting; LoadMessageAsync and SaveAsAsync do not.
		/// </summary>
		public string LastErrorMessage
		{
			get
			{
				return this.lastErrorMessage;
			}
		}

		/// <summary>
		/// Null is stored as an empty string. A non-empty value stops BuildMimeTree from adding a
		/// calendar part and is copied onto the root part.
		/// </summary>
		public string ReportType
		{
			get
			{
				return this.reportType;
			}
			set
			{
				this.reportType = (value ?? "");
			}
		}

		/// <summary>
		/// When true, BuildMimeTree looks for a calendar-type attachment and builds a calendar part
		/// from its content.
		/// </summary>
		public bool AutoCalendar
		{
			get
			{
				return this.autoCalendar;
			}
			set
			{
				this.autoCalendar = value;
			}
		}

		/// <summary>
		/// When true, BuildMimeTree places the body next to the attachments that have a ContentID
		/// under one container, while parts without a ContentID stay at the top level.
		/// </summary>
		public bool RelatedMode
		{
			get
			{
				return this.relatedMode;
			}
			set
			{
				this.relatedMode = value;
			}
		}

		/// <summary>
		/// Clears LastErrorMessage and runs the load through the WinRT async wrapper; the
		/// cancellation token is not passed on.
		/// </summary>
		public IAsyncOperation<Attachment2> AddAttachmentAsync(string fileName)
		{
			return AsyncInfo.Run(delegate(CancellationToken c)
			{
				this.lastErrorMessage = "";
				return this.AddAttachmentCoreAsync(fileName);
			});
		}

		/// <summary>
		/// The new attachment takes the message's attachment header encoding and charset before it
		/// loads. It is added to MimeParts only after LoadAsync succeeds. On failure the exception
		/// message is recorded and the exception rethrown.
		/// </summary>
		private async Task<Attachment2> AddAttachmentCoreAsync(string fileName)
		{
			try
			{
				Attachment2 attachment = new Attachment2();
				attachment.HeaderEncoding = this.attachmentHeaderEncoding;
				attachment.Charset = this.charset;
				await attachment.LoadAsync(fileName);
				this.mimeParts.Add(attachment);
				return attachment;
			}
			catch (Exception ex)
			{
				this.lastErrorMessage = ex.Message;
				throw ex;
			}
		}

		/// <summary>
		/// Synchronous counterpart of AddAttachmentCoreAsync that loads from bytes already in
		/// memory; errors propagate without setting LastErrorMessage.
		/// </summary>
		private Attachment2 AddAttachmentCore(string fileName, byte[] content)
		{
			Attachment2 attachment = new Attachment2();
			attachment.HeaderEncoding = this.attachmentHeaderEncoding;
			attachment.Charset = this.charset;
			attachment.Load(fileName, content);
			this.mimeParts.Add(attachment);
			return attachment;
		}

		public Attachment2 AddAttachment(string fileName, [ReadOnlyArray] byte[] content)
		{
			return this.AddAttachmentCore(fileName, content);
		}

		/// <summary>
		/// Sets its step flag and recomputes licenseValid from the license code, the tag and
		/// whether all five flags are now set. The other four Enable methods follow the same
		/// pattern for their own flags.
		/// </summary>
		private void EnableStepOne(bool enabled, Exception error)
		{
			if (!this.stepOne)
			{
				this.stepOne = true;
			}
			this.licenseValid = ContentLoader.IsValidLicenseLength(this.licenseCode, this.licenseTag, this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive);
		}

		private void EnableStepTwo(bool enabled, bool flag, Exception error)
		{
			if (!this.stepTwo)
			{
				this.stepTwo = true;
			}
			this.licenseValid = ContentLoader.IsValidLicenseLength(this.licenseCode, this.licenseTag, this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive);
		}

		private void EnableStepThree(bool enabled, bool flag, bool flag2, Exception error)
		{
			if (!this.stepThree)
			{
				this.stepThree = true;
			}
			this.licenseValid = ContentLoader.IsValidLicenseLength(this.licenseCode, this.licenseTag, this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive);
		}

		private void EnableStepFour(bool enabled, bool flag, bool flag2, bool flag3, Exception error)
		{
			if (!this.stepFour)
			{
				this.stepFour = true;
			}
			this.licenseValid = ContentLoader.IsValidLicenseLength(this.licenseCode, this.licenseTag, this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive);
		}

		private void EnableStepFive(bool enabled, bool flag, bool flag2, bool flag3, bool flag4, Exception error)
		{
			if (!this.stepFive)
			{
				this.stepFive = true;
			}
			this.licenseValid = ContentLoader.IsValidLicenseLength(this.licenseCode, this.licenseTag, this.stepOne && this.stepTwo && this.stepThree && this.stepFour && this.stepFive);
		}

		/// <summary>
		/// Parses a non-MIME message whose attachments are uuencoded blocks. It needs a header end,
		/// a body start and a begin marker at or after the body start; otherwise it returns an
		/// empty part with found false. Each block, from a begin marker to its end marker, becomes
		/// an attachment named by the text on its begin line. The body text before the first marker
		/// becomes a text part inserted at index 0.
		/// </summary>
		private MimePart2 ParseUuencodedParts(ByteCursor data, Exception error, ref bool found)
		{
			MimePart2 result = new MimePart2();
			ByteCursor marker = data.FindHeaderEnd();
			found = false;
			if (marker == null)
			{
				return result;
			}
			ByteCursor bodyStart = data.FindBodyStart();
			if (bodyStart == null)
			{
				return result;
			}
			// A begin marker found before the body start is header text, not uuencoded data.
			ByteCursor begin = ByteCursor.SeekString(data, ResourceStrings.LookupString("", 57758));
			if (begin == null)
			{
				return result;
			}
			if (begin.Offset < bodyStart.Offset)
			{
				return result;
			}
			// textEnd keeps the position of the first begin marker, which is where the plain-text
			// part built after the loop ends.
			ByteCursor textEnd = begin.Clone();
			ByteCursor pos = begin.Clone();
			ByteCursor end = null;
			while ((end = ByteCursor.SeekString(pos, ResourceStrings.LookupString("", 58896))) != null)
			{
				// end moves past the end marker by the length of the line-break string, and pos
				// moves past the begin marker so the name search starts after it.
				end += ResourceStrings.LookupString("", 61504).Length;
				pos += ResourceStrings.LookupString("", 57758).Length;
				Attachment2 attachment = new Attachment2();
				// Skips spaces (byte 32) after the marker.
				while (pos.Current == 32)
				{
					pos++;
				}
				// If a character from the lookup set is found and it is not byte 110, parsing
				// continues from that character; otherwise pos stays where it is.
				ByteCursor next = pos.FindAnyOf(ResourceStrings.LookupString("", 63441));
				if (next != null && next.Current != 110)
				{
					pos = next.Clone();
				}
				// The file name runs to the next LF (byte 10). With no LF, the parts gathered so
				// far are returned and found stays false.
				next = pos.FindByte(10);
				if (next == null)
				{
					return result;
				}
				string fileName = pos.ReadString(next - pos).Trim(ResourceStrings.LookupString("", 62649).ToCharArray());
				next++;
				pos = next.Clone();
				byte[] content = null;
				// Two-pass decode: the first call with a null buffer reports the decoded size, and
				// the second fills a buffer of exactly that size.
				int size = ContentLoader.DecodeUuLine(pos.Bytes, pos.Offset, end - pos, ref content);
				content = new byte[size];
				size = ContentLoader.DecodeUuLine(pos.Bytes, pos.Offset, end - pos, ref content);
				attachment.Load(fileName, content);
				result.MimeParts.Add(attachment);
				// Stops once decoding has moved the cursor past the end marker.
				if (pos.Offset > end.Offset)
				{
					break;
				}
				// The next block is searched for after this block's end; if none is found, the
				// loop ends.
				pos = ByteCursor.SeekString(end, ResourceStrings.LookupString("", 61941));
				if (pos == null)
				{
					break;
				}
			}
			if (result.MimeParts.Count == 0)
			{
				return result;
			}
			found = true;
			// Example: a body starting at offset 100 with the first marker at 160 gives a 60-byte
			// text part. Zero or less means no text comes before the first block, so no text part
			// is added.
			int textLength = textEnd - bodyStart;
			if (textLength <= 0)
			{
				return result;
			}
			byte[] text = new byte[textLength];
			System.Buffer.BlockCopy(data.Bytes, bodyStart.Offset, text, 0, textLength);
			MimePart2 textPart = new MimePart2();
			textPart.UnencodeContent = text;
			textPart.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61328), ResourceStrings.LookupString("", 59957));
			result.MimeParts.Insert(0, textPart);
			return result;
		}

		/// <summary>
		/// Splits the header block that starts at offset into HeaderItemImpl entries. The region is
		/// copied only up to the body start and capped at 1 MiB (1048576 bytes) in every case, so a
		/// huge or headerless input cannot stretch the scan. A line break followed by a space or
		/// tab (bytes 32 and 9) is a folded continuation and stays in the current header; any other
		/// break ends it. Only lines containing the separator string are kept.
		/// </summary>
		private HeaderList ParseHeaders(byte[] data, int offset)
		{
			HeaderList result = new HeaderList();
			ByteCursor start = (ByteCursor)data;
			start = start + offset;
			ByteCursor bodyStart = start.FindBodyStart();
			byte[] copy = null;
			int maxLength = 1048576;
			if (bodyStart != null)
			{
				// Example: a body start 5000 bytes after start copies those 5000 bytes; a distance
				// of 2 MiB would be cut to 1048576.
				int length = bodyStart - start;
				if (length >= maxLength)
				{
					length = maxLength;
				}
				copy = new byte[length];
				System.Buffer.BlockCopy(data, start.Offset, copy, 0, length);
				start = (ByteCursor)copy;
			}
			if (start.Remaining > maxLength)
			{
				copy = new byte[maxLength];
				System.Buffer.BlockCopy(start.Bytes, start.Offset, copy, 0, maxLength);
				start = (ByteCursor)copy;
			}
			ByteCursor lineStart = start.Clone();
			ByteCursor pos = lineStart.Clone();
			while ((pos = pos.FindLineBreak()) != null)
			{
				if (pos.Current != 32 && pos.Current != 9)
				{
					// The header text runs from lineStart to this break, so folded continuation
					// lines are part of it; it is trimmed of the characters in the lookup set.
					string text = lineStart.ReadString(pos - lineStart).Trim(ResourceStrings.LookupString("", 63635).ToCharArray());
					if (text.Length > 0 && text.IndexOf(ResourceStrings.LookupString("", 62584)) != -1)
					{
						result.Add(new HeaderItemImpl(text));
					}
					lineStart = pos;
				}
			}
			if (lineStart == null)
			{
				return result;
			}
			// Text after the last line break is never reached inside the loop, so it is handled
			// here by the same rule.
			string last = lineStart.ToString().Trim(ResourceStrings.LookupString("", 63635).ToCharArray());
			if (last.Length > 0 && last.IndexOf(ResourceStrings.LookupString("", 62584)) != -1)
			{
				result.Add(new HeaderItemImpl(last));
			}
			return result;
		}

		/// <summary>
		/// Parses a date header value into a DateTimeOffset and adds the zone offset, in minutes,
		/// to offset. Parsing starts after the last ';' if there is one, then after the first ','
		/// if there is one, then past any spaces. A regex supplies day, month name, year, hour,
		/// minute and second in groups 1 to 6. Any exception is swallowed: the result is whatever
		/// dateTime held at that point (DateTime.Now at first) and valid stays false, so callers
		/// must check valid.
		/// </summary>
		private DateTimeOffset ParseDate(string text, ref int offset, ref bool valid)
		{
			DateTime dateTime = DateTime.Now;
			valid = false;
			ByteCursor buffer = (ByteCursor)text;
			try
			{
				int day = dateTime.Day;
				int month = dateTime.Month;
				int year = dateTime.Year;
				int hour = dateTime.Hour;
				int minute = dateTime.Minute;
				int second = dateTime.Second;
				// Anything up to the last ';' is treated as a prefix, and the date is taken after
				// it.
				ByteCursor pos = buffer.FindCharBackward(';');
				if (pos == null)
				{
					pos = buffer.Clone();
				}
				else
				{
					pos++;
				}
				ByteCursor start = pos.Clone();
				if ((pos = start.FindChar(',')) == null)
				{
					pos = start.Clone();
				}
				else
				{
					pos++;
				}
				while (pos.Current == 32)
				{
					pos++;
				}
				string pattern = ResourceStrings.LookupString("", 60669);
				Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				Match match = regex.Match(pos.ToString());
				GroupCollection groups = match.Groups;
				int num = 1;
				string value = "";
				value = groups[num].Value;
				num++;
				day = int.Parse(value);
				value = groups[num].Value;
				num++;
				string[] months = new string[]
				{
					ResourceStrings.LookupString("", 59981),
					ResourceStrings.LookupString("", 58948),
					ResourceStrings.LookupString("", 58645),
					ResourceStrings.LookupString("", 58150),
					ResourceStrings.LookupString("", 63300),
					ResourceStrings.LookupString("", 62126),
					ResourceStrings.LookupString("", 57549),
					ResourceStrings.LookupString("", 58597),
					ResourceStrings.LookupString("", 57786),
					ResourceStrings.LookupString("", 60304),
					ResourceStrings.LookupString("", 63082),
					ResourceStrings.LookupString("", 60388)
				};
				// Month names are compared case-insensitively against a 12-entry table. An unknown
				// name keeps the current month instead of failing.
				for (int i = 1; i <= 12; i++)
				{
					if (string.Compare(months[i - 1], value, StringComparison.OrdinalIgnoreCase) == 0)
					{
						month = i;
						break;
					}
				}
				value = groups[num].Value;
				num++;
				year = int.Parse(value);
				// Two-digit years pivot at 90: "05" becomes 2005, "90" becomes 2090 and "91"
				// becomes 1991.
				if (value.Length <= 2)
				{
					year = ((year <= 90) ? (year + 2000) : (year + 1900));
				}
				value = groups[num].Value;
				num++;
				hour = int.Parse(value);
				value = groups[num].Value;
				num++;
				minute = int.Parse(value);
				value = groups[num].Value;
				// index is where the seconds group ends inside the matched text; the cursor jumps
				// there to read the zone.
				int index = groups[num].Index + groups[num].Length;
				num++;
				second = int.Parse(value);
				// Built as UTC and then shifted by the zone, so that the value is UTC before any
				// ToLocalTime conversion.
				dateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
				pos += index;
				while (pos.Current == 32)
				{
					pos++;
				}
				bool hasZone = true;
				// "+hhmm" (byte 43): the offset is subtracted to reach UTC. Example "+0530": 5
				// hours are taken off and offset becomes +300, then 30 minutes are taken off and
				// offset becomes +330. The minutes are read only when two more characters remain.
				if (pos.Current == 43)
				{
					pos++;
					if (pos.Remaining >= 2)
					{
						value = pos.ReadString(2);
						num = int.Parse(value);
						dateTime = dateTime.AddHours((double)(-num));
						offset = offset + num * 60;
						pos += 2;
						if (pos.Remaining >= 2)
						{
							value = pos.ReadString(2);
							num = int.Parse(value);
							dateTime = dateTime.AddMinutes((double)(-num));
							offset = offset + num;
						}
					}
				}
				else if (pos.Current == 45)
				{
					// "-hhmm" (byte 45) works the other way: hours and minutes are added and
					// offset decreases, so "-0800" gives an offset of -480.
					pos++;
					if (pos.Remaining >= 2)
					{
						value = pos.ReadString(2);
						num = int.Parse(value);
						dateTime = dateTime.AddHours((double)num);
						offset = offset - num * 60;
						pos += 2;
						if (pos.Remaining >= 2)
						{
							value = pos.ReadString(2);
							num = int.Parse(value);
							dateTime = dateTime.AddMinutes((double)num);
							offset = offset - num;
						}
					}
				}
				else if (ByteCursor.ComparePrefixStringIgnoreCase(pos, ResourceStrings.LookupString("", 61673), ResourceStrings.LookupString("", 61673).Length) == 0)
				{
					// These two named zones apply a fixed shift of -5 or -6 hours and overwrite
					// offset with -300 or -360 instead of adding to it.
					dateTime = dateTime.AddHours(-5.0);
					offset = -300;
				}
				else if (ByteCursor.ComparePrefixStringIgnoreCase(pos, ResourceStrings.LookupString("", 63146), ResourceStrings.LookupString("", 63146).Length) == 0)
				{
					dateTime = dateTime.AddHours(-6.0);
					offset = -360;
				}
				else
				{
					// With no recognised zone the time stays marked UTC and is not converted to
					// local time.
					hasZone = false;
				}
				if (hasZone)
				{
					dateTime = dateTime.ToLocalTime();
				}
				valid = true;
			}
			catch (Exception)
			{
			}
			// DateTime converts implicitly to DateTimeOffset here.
			return dateTime;
		}

		public DsnNotification DeliveryNotification
		{
			get
			{
				return this.deliveryNotification;
			}
			set
			{
				this.deliveryNotification = value;
			}
		}

		/// <summary>
		/// BuildHeaders writes the receipt entry from From only when this is true and From has an
		/// address. LoadMessage sets it from whether that entry had a value.
		/// </summary>
		public bool ReadReceipt
		{
			get
			{
				return this.readReceipt;
			}
			set
			{
				this.readReceipt = value;
			}
		}

		/// <summary>
		/// Replaces the message content with one parsed from raw bytes. Reset and InitializeHeaders
		/// run first. The part tree is parsed as MIME when a specific named header is present;
		/// otherwise uuencoded blocks are tried, with MIME as the fallback. ExtractBody then moves
		/// the bodies into TextBody and HtmlBody, the remaining tree is flattened into MimeParts,
		/// the header block is copied into Headers, and the address and date properties are read
		/// back.
		/// </summary>
		public void LoadMessage([ReadOnlyArray] byte[] data)
		{
			this.Reset();
			this.InitializeHeaders(this.style, null);
			// level numbers the generated boundaries; ParseMimeTree increments it through the ref
			// for each multipart it meets.
			int level = 1;
			ByteCursor buffer = (ByteCursor)data;
			IMimePartPtr root = null;
			string value = "";
			int start = 0;
			int length = 0;
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 59078), ref value, ref start, ref length))
			{
				root = this.ParseMimeTree(buffer, ref level);
			}
			else
			{
				bool found = false;
				root = this.ParseUuencodedParts(buffer, null, ref found);
				if (!found)
				{
					root = this.ParseMimeTree(buffer, ref level);
				}
			}
			this.mimeParts = root.MimeParts;
			this.ExtractBody();
			MimePartCollection2 flatParts = new MimePartCollection2();
			this.FlattenParts(flatParts, this.mimeParts);
			this.mimeParts = flatParts;
			int offset = 0;
			// A UTF-8 byte order mark (EF BB BF) is skipped before the headers are parsed.
			if (data.Length > 3 && data[0] == 239 && data[1] == 187 && data[2] == 191)
			{
				offset += 3;
			}
			HeaderList parsedHeaders = this.ParseHeaders(data, offset);
			// The subject is decoded with this.charset, which ExtractBody may just have switched
			// to a body part's charset.
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 60000), ref value, ref start, ref length))
			{
				this.subject = ContentLoader.DecodeMimeText((ByteCursor)value, this.charset);
			}
			bool hasDate = false;
			// Walks backwards so that entries inserted at index 0 end up at the front in their
			// original order. Keys in the exclusion list are skipped; several of them are read
			// into properties further down instead.
			for (int i = parsedHeaders.Count - 1; i >= 0; i--)
			{
				HeaderItemImpl item = parsedHeaders[i];
				if (string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 59606), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 58651), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 58356), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 59119), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 62726), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 62494), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 61746), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 58022), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 59078), StringComparison.OrdinalIgnoreCase) != 0
					&& string.Compare(item.HeaderKey, 0, ResourceStrings.LookupString("", 62695), 0, ResourceStrings.LookupString("", 62695).Length, StringComparison.OrdinalIgnoreCase) != 0)
				{
					// Finding this key sets hasDate, which decides below whether the entry
					// ParseDate reads is blanked.
					if (string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 63127), StringComparison.OrdinalIgnoreCase) == 0)
					{
						this.headers.Insert(0, item);
						hasDate = true;
					}
					else if (string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 58426), StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(item.HeaderKey, ResourceStrings.LookupString("", 61542), StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(item.HeaderKey, 0, ResourceStrings.LookupString("", 59655), 0, ResourceStrings.LookupString("", 59655).Length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						// These keys also go to the front. BuildHeaders removes two of them before
						// writing, so they are kept in memory but not written.
						this.headers.Insert(0, item);
					}
					else if (this.headers.SearchKey(item.HeaderKey) != -1)
					{
						this.headers.ReplaceHeader(item);
					}
					else
					{
						this.headers.Add(item);
					}
				}
			}
			// The parsed date is applied only when ParseDate reports success. Setting Date also
			// reseeds the message ID.
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 57794), ref value, ref start, ref length))
			{
				int zone = 0;
				bool valid = true;
				DateTimeOffset parsedDate = this.ParseDate(value, ref zone, ref valid);
				if (valid)
				{
					this.Date = parsedDate;
				}
			}
			// A receipt header with any non-empty value turns ReadReceipt on; otherwise it stays
			// off.
			this.readReceipt = false;
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 60727), ref value, ref start, ref length))
			{
				if (value.Length > 0)
				{
					this.readReceipt = true;
				}
				else
				{
					this.readReceipt = false;
				}
			}
			// Without the key tracked by hasDate, the date entry is blanked so that BuildHeaders
			// formats Date itself.
			if (!hasDate)
			{
				this.headers.ReplaceHeader(ResourceStrings.LookupString("", 57794), "");
			}
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 59119), ref value, ref start, ref length))
			{
				this.sender = new MailAddress2(value);
				this.sender.Name = ContentLoader.DecodeMimeText((ByteCursor)this.sender.Name, this.charset);
			}
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 58356), ref value, ref start, ref length))
			{
				this.from = new MailAddress2(value);
				this.from.Name = ContentLoader.DecodeMimeText((ByteCursor)this.from.Name, this.charset);
			}
			if (ContentLoader.TryReadNamedHeader(buffer, ResourceStrings.LookupString("", 58651), ref value, ref start, ref length))
			{
				this.replyTo = new MailAddress2(value);
				this.replyTo.Name = ContentLoader.DecodeMimeText((ByteCursor)this.replyTo.Name, this.charset);
			}
			StringBuilder stringBuilder = new StringBuilder();
			ByteCursor pos = buffer.Clone();
			// TryReadNamedHeader is called again from a cursor moved past each match, so every
			// occurrence of the header is joined with the separator string into one address list.
			// start and length are reset because they are passed by ref.
			while (ContentLoader.TryReadNamedHeader(pos, ResourceStrings.LookupString("", 62726), ref value, ref start, ref length))
			{
				pos += length;
				start = 0;
				length = 0;
				stringBuilder.Append(value);
				stringBuilder.Append(ResourceStrings.LookupString("", 61921));
			}
			this.to = new AddressCollection2(stringBuilder.ToString(), true);
			stringBuilder.Remove(0, stringBuilder.Length);
			pos = buffer.Clone();
			while (ContentLoader.TryReadNamedHeader(pos, ResourceStrings.LookupString("", 62494), ref value, ref start, ref length))
			{
				pos += length;
				start = 0;
				length = 0;
				stringBuilder.Append(value);
				stringBuilder.Append(ResourceStrings.LookupString("", 61921));
			}
			this.cc = new AddressCollection2(stringBuilder.ToString(), true);
			stringBuilder.Remove(0, stringBuilder.Length);
			pos = buffer.Clone();
			while (ContentLoader.TryReadNamedHeader(pos, ResourceStrings.LookupString("", 61746), ref value, ref start, ref length))
			{
				pos += length;
				start = 0;
				length = 0;
				stringBuilder.Append(value);
				stringBuilder.Append(ResourceStrings.LookupString("", 61921));
			}
			this.bcc = new AddressCollection2(stringBuilder.ToString(), true);
			// Display names in every recipient list are MIME-decoded with the current charset.
			int count = this.to.Count;
			for (int j = 0; j < count; j++)
			{
				MailAddress2 address = this.to[j];
				address.Name = ContentLoader.DecodeMimeText((ByteCursor)address.Name, this.charset);
			}
			count = this.cc.Count;
			for (int k = 0; k < count; k++)
			{
				MailAddress2 address2 = this.cc[k];
				address2.Name = ContentLoader.DecodeMimeText((ByteCursor)address2.Name, this.charset);
			}
			count = this.bcc.Count;
			for (int l = 0; l < count; l++)
			{
				MailAddress2 address3 = this.bcc[l];
				address3.Name = ContentLoader.DecodeMimeText((ByteCursor)address3.Name, this.charset);
			}
		}

		/// <summary>
		/// Default overload for WinRT callers. LoadMessageFromFileAsync records errors in
		/// LastErrorMessage and rethrows them.
		/// </summary>
		[DefaultOverload]
		public IAsyncAction LoadMessageAsync(string fileName)
		{
			return AsyncInfo.Run(delegate(CancellationToken c)
			{
				return this.LoadMessageFromFileAsync(fileName);
			});
		}

		/// <summary>
		/// Accepts either an application URI, detected by a case-insensitive prefix, or a
		/// file-system path. It reads the whole file into a byte array and hands it to LoadMessage.
		/// </summary>
		private async Task LoadMessageFromFileAsync(string fileName)
		{
			try
			{
				StorageFile file = null;
				bool isUri = string.Compare(fileName, 0, ResourceStrings.LookupString("", 59288), 0, ResourceStrings.LookupString("", 59288).Length, StringComparison.OrdinalIgnoreCase) == 0;
				if (isUri)
				{
					file = await StorageFile.GetFileFromApplicationUriAsync(new System.Uri(fileName));
				}
				else
				{
					file = await StorageFile.GetFileFromPathAsync(fileName);
				}
				IBuffer buffer = await FileIO.ReadBufferAsync(file);
				DataReader reader = DataReader.FromBuffer(buffer);
				byte[] data = new byte[buffer.Length];
				reader.ReadBytes(data);
				reader.Dispose();
				this.LoadMessage(data);
			}
			catch (Exception ex)
			{
				this.lastErrorMessage = ex.Message;
				throw ex;
			}
		}

		/// <summary>
		/// Depth-first walk that appends only leaf parts to target, so containers disappear and the
		/// leaves keep their document order. Example: [A, M[B, C], D] becomes [A, B, C, D].
		/// </summary>
		private void FlattenParts(MimePartCollection2 target, MimePartCollection2 source)
		{
			int count = source.Count;
			for (int i = 0; i < count; i++)
			{
				IMimePartPtr part = source[i];
				if (part.MimeParts.Count > 0)
				{
					this.FlattenParts(target, part.MimeParts);
				}
				else
				{
					target.Add(part);
				}
			}
		}

		/// <summary>
		/// Scans parts for body-text entries. The first plain-text entry is decoded into textBody
		/// and the first HTML entry into htmlBody, and both parts are then removed from the list. A
		/// multipart type at index 0 or 1 is handled by recursing into its children. A charset
		/// parameter switches the decoding encoding and this.charset when Encoding.GetEncoding
		/// accepts it; an unknown charset is ignored.
		/// </summary>
		private void ExtractBodyText(MimePartCollection2 parts)
		{
			int count = parts.Count;
			Encoding encoding = Encoding.GetEncoding(this.charset);
			bool foundText = false;
			int textIndex = -1;
			int htmlIndex = -1;
			for (int i = 0; i < count; i++)
			{
				IMimePartPtr part = parts[i];
				if (part.IsBodyText)
				{
					string contentType = part.Headers.GetValueOfKey(ResourceStrings.LookupString("", 61328)).TrimStart(new char[0]);
					// If the nested list still has parts after extraction, the container is left
					// in place; an emptied container is removed from index 0.
					if (i == 0 || i == 1)
					{
						if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 59672), 0, ResourceStrings.LookupString("", 59672).Length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							this.ExtractBodyText(part.MimeParts);
							if (part.MimeParts.Count != 0)
							{
								break;
							}
							parts.RemoveAt(0);
							break;
						}
					}
					string partCharset = "";
					ContentLoader.TryGetParameter((ByteCursor)contentType, ResourceStrings.LookupString("", 61262), ref partCharset);
					if (partCharset.Length > 0)
					{
						try
						{
							encoding = Encoding.GetEncoding(partCharset);
							this.charset = partCharset;
						}
						catch (Exception)
						{
						}
					}
					// Either of the two HTML type prefixes ends the scan at once, so only the
					// first HTML part is used.
					if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 60436), 0, ResourceStrings.LookupString("", 60436).Length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						byte[] content = part.UnencodeContent;
						this.htmlBody = encoding.GetString(content, 0, content.Length);
						htmlIndex = i;
						break;
					}
					if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 63496), 0, ResourceStrings.LookupString("", 63496).Length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						byte[] content2 = part.UnencodeContent;
						this.htmlBody = encoding.GetString(content2, 0, content2.Length);
						htmlIndex = i;
						break;
					}
					// A second plain-text candidate after the first ends the scan, so only the
					// first one is used.
					if (foundText)
					{
						break;
					}
					if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 59957), 0, ResourceStrings.LookupString("", 59957).Length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						byte[] content3 = part.UnencodeContent;
						this.textBody = encoding.GetString(content3, 0, content3.Length);
						foundText = true;
						textIndex = i;
					}
					else if (string.Compare(contentType, ResourceStrings.LookupString("", 58603), StringComparison.OrdinalIgnoreCase) == 0)
					{
						byte[] content4 = part.UnencodeContent;
						this.textBody = encoding.GetString(content4, 0, content4.Length);
						foundText = true;
						textIndex = i;
					}
					else
					{
						// A part with no type at all is taken as plain text; any other
						// unrecognised type ends the scan.
						if (contentType.Length != 0)
						{
							break;
						}
						byte[] content5 = part.UnencodeContent;
						this.textBody = encoding.GetString(content5, 0, content5.Length);
						foundText = true;
						textIndex = i;
					}
				}
			}
			// The scan stops at the first HTML part, so a text part found before it always has the
			// smaller index. Removing the text part first shifts the HTML part down by one, hence
			// htmlIndex - 1. Example: text at 0 and HTML at 1 removes index 0, then index 0 again.
			if (textIndex == -1)
			{
				if (htmlIndex != -1)
				{
					parts.RemoveAt(htmlIndex);
				}
				return;
			}
			parts.RemoveAt(textIndex);
			if (htmlIndex != -1)
			{
				parts.RemoveAt(htmlIndex - 1);
			}
		}

		/// <summary>
		/// Runs body extraction only when the first top-level part is body text. If that part is
		/// not multipart, the bodies are siblings in the top list. If it is multipart, the bodies
		/// are searched inside it, and the container is dropped from the list when extraction
		/// leaves it empty.
		/// </summary>
		private void ExtractBody()
		{
			if (this.mimeParts.Count == 0)
			{
				return;
			}
			IMimePartPtr first = this.mimeParts[0];
			if (!first.IsBodyText)
			{
				return;
			}
			string contentType = first.Headers.GetValueOfKey(ResourceStrings.LookupString("", 61328)).TrimStart(new char[0]);
			if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 59672), 0, ResourceStrings.LookupString("", 59672).Length, StringComparison.OrdinalIgnoreCase) != 0)
			{
				this.ExtractBodyText(this.mimeParts);
				return;
			}
			this.ExtractBodyText(first.MimeParts);
			if (first.MimeParts.Count == 0)
			{
				this.mimeParts.RemoveAt(0);
			}
		}

		/// <summary>
		/// Builds a body leaf from one part's bytes. It keeps the given type, one more named header
		/// when present, and the raw encoded bytes between the blank line and the boundary. A null
		/// boundary means the part runs to the end of data. The LF or CR LF just before the
		/// boundary belongs to the boundary, so it is dropped from the size.
		/// </summary>
		private MimePart2 CreateBodyPart(ByteCursor data, ByteCursor boundaryEndPos, string contentType)
		{
			MimePart2 part = new MimePart2();
			string value = contentType;
			if (boundaryEndPos == null)
			{
				boundaryEndPos = data.CloneAdvanced(data.Remaining);
			}
			part.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61328), value);
			int start = 0;
			int length = 0;
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 60229), ref value, ref start, ref length))
			{
				part.Headers.ReplaceHeader(ResourceStrings.LookupString("", 60229), value);
			}
			ByteCursor body = data.FindBodyStart();
			byte[] content = null;
			int size = data.Remaining;
			if (body != null)
			{
				// Example: body at offset 200 and boundary at 210 with CR LF before it gives 10,
				// then 9, then 8 bytes. A size of zero or less returns the part without content.
				size = boundaryEndPos - body;
				boundaryEndPos--;
				if (boundaryEndPos.Current == 10)
				{
					size--;
					boundaryEndPos--;
					if (boundaryEndPos.Current == 13)
					{
						size--;
					}
					boundaryEndPos++;
				}
				boundaryEndPos++;
				if (size <= 0)
				{
					return part;
				}
				content = new byte[size];
				System.Buffer.BlockCopy(body.Bytes, body.Offset, content, 0, size);
				part.encodedBytes = content;
				return part;
			}
			// Without a blank line, the whole remaining data is stored as the content.
			content = new byte[size];
			System.Buffer.BlockCopy(data.Bytes, data.Offset, content, 0, size);
			part.encodedBytes = content;
			return part;
		}

		/// <summary>
		/// Uses the same byte slicing as CreateBodyPart, but fills an Attachment2 that also copies
		/// several named headers and the ContentID, trimmed of the lookup characters. The transfer
		/// encoding becomes quoted-printable when the encoding header equals one value, and 8-bit
		/// without wrapping when that header is missing. Any other header value leaves the encoding
		/// as Attachment2 sets it.
		/// </summary>
		private IMimePartPtr CreateAttachmentPart(ByteCursor data, ByteCursor boundaryEndPos, string contentType, object state)
		{
			Attachment2 attachment = new Attachment2();
			string value = contentType;
			if (boundaryEndPos == null)
			{
				boundaryEndPos = data.CloneAdvanced(data.Remaining);
			}
			attachment.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61328), value);
			int start = 0;
			int length = 0;
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 58236), ref value, ref start, ref length))
			{
				attachment.Headers.ReplaceHeader(ResourceStrings.LookupString("", 58236), value);
			}
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 58658), ref value, ref start, ref length))
			{
				attachment.ContentID = value.Trim(ResourceStrings.LookupString("", 57421).ToCharArray());
			}
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 57897), ref value, ref start, ref length))
			{
				attachment.Headers.ReplaceHeader(ResourceStrings.LookupString("", 57897), value);
			}
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 60229), ref value, ref start, ref length))
			{
				attachment.Headers.ReplaceHeader(ResourceStrings.LookupString("", 60229), value);
				if (string.Compare(value, ResourceStrings.LookupString("", 60483), StringComparison.OrdinalIgnoreCase) == 0)
				{
					attachment.TransferEncoding = BodyEncoding.EncodingQuotedPrintable;
				}
			}
			else
			{
				attachment.TransferEncoding = BodyEncoding.Encoding8bitNoWrap;
			}
			ByteCursor body = data.FindBodyStart();
			byte[] content = null;
			int size = data.Remaining;
			if (body != null)
			{
				size = boundaryEndPos - body;
				boundaryEndPos--;
				if (boundaryEndPos.Current == 10)
				{
					size--;
					boundaryEndPos--;
					if (boundaryEndPos.Current == 13)
					{
						size--;
					}
					boundaryEndPos++;
				}
				boundaryEndPos++;
				if (size <= 0)
				{
					return attachment;
				}
				content = new byte[size];
				System.Buffer.BlockCopy(body.Bytes, body.Offset, content, 0, size);
				attachment.encodedContent = content;
				return attachment;
			}
			content = new byte[size];
			System.Buffer.BlockCopy(data.Bytes, data.Offset, content, 0, size);
			attachment.encodedContent = content;
			return attachment;
		}

		/// <summary>
		/// Treats a part as an attachment when any one of four checks passes. One header's value
		/// starts with a given prefix, the type header carries a given parameter, or either of two
		/// other headers is present. The checks run in that order and the first hit returns true.
		/// </summary>
		private bool IsAttachmentPart(ByteCursor data)
		{
			string value = "";
			int start = 0;
			int length = 0;
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 58236), ref value, ref start, ref length) && string.Compare(value, 0, ResourceStrings.LookupString("", 60193), 0, ResourceStrings.LookupString("", 60193).Length, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return true;
			}
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 61328), ref value, ref start, ref length) && ContentLoader.TryGetParameter((ByteCursor)value, ResourceStrings.LookupString("", 61096), ref value))
			{
				return true;
			}
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 58658), ref value, ref start, ref length))
			{
				return true;
			}
			if (ContentLoader.TryReadNamedHeader(data, ResourceStrings.LookupString("", 57897), ref value, ref start, ref length))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses one part starting at data into a MimePart2. A non-multipart type yields a
		/// container with one leaf, either an attachment or a body. A multipart type gets its own
		/// generated boundary, formatted from mimeSplitor and level, and the original boundary in
		/// its type header is swapped for the new one so that writing uses it. Nested multiparts
		/// recurse with the shared level, so each multipart in one message gets a distinct number.
		/// </summary>
		private IMimePartPtr ParseMimeTree(ByteCursor data, ref int level)
		{
			IMimePartPtr result = new MimePart2();
			ByteCursor header = data.Clone();
			string contentType = "";
			int start = 0;
			int length = 0;
			ContentLoader.TryReadNamedHeader(header, ResourceStrings.LookupString("", 61328), ref contentType, ref start, ref length);
			if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 59672), 0, ResourceStrings.LookupString("", 59672).Length, StringComparison.OrdinalIgnoreCase) != 0)
			{
				if (this.IsAttachmentPart(data))
				{
					result.MimeParts.Add(this.CreateAttachmentPart(data, null, contentType, null));
				}
				else
				{
					result.MimeParts.Add(this.CreateBodyPart(data, null, contentType));
				}
				return result;
			}
			result = new MimePart2();
			string boundary = "";
			ContentLoader.TryGetParameter((ByteCursor)contentType, ResourceStrings.LookupString("", 61555), ref boundary);
			result.Boundary = string.Format(this.mimeSplitor, level);
			contentType = contentType.Replace(boundary, result.Boundary);
			result.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61328), contentType);
			level = level + 1;
			// The marker string is put in front of the old boundary so that delimiter lines can be
			// matched at line starts. Boundaries longer than 1024 characters are cut to that
			// length before matching.
			boundary = boundary.Insert(0, ResourceStrings.LookupString("", 58276));
			int maxLength = 1024;
			if (boundary.Length > maxLength)
			{
				boundary = boundary.Substring(0, maxLength);
			}
			ByteCursor pos = header.Clone();
			ByteCursor partStart = null;
			while ((pos = pos.FindLineBreak()) != null)
			{
				if (ByteCursor.ComparePrefixStringIgnoreCase(pos, boundary, boundary.Length) == 0)
				{
					// The first boundary line only opens a part; any preamble before it is
					// discarded.
					if (partStart == null)
					{
						partStart = pos.Clone();
					}
					else
					{
						ContentLoader.TryReadNamedHeader(partStart, ResourceStrings.LookupString("", 61328), ref contentType, ref start, ref length);
						if (string.Compare(contentType, 0, ResourceStrings.LookupString("", 59672), 0, ResourceStrings.LookupString("", 59672).Length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							result.MimeParts.Add(this.ParseMimeTree(partStart.Clone(), ref level));
						}
						else if (this.IsAttachmentPart(partStart))
						{
							result.MimeParts.Add(this.CreateAttachmentPart(partStart, pos, contentType, null));
						}
						else
						{
							result.MimeParts.Add(this.CreateBodyPart(partStart, pos, contentType));
						}
						partStart = null;
						// A boundary followed by the marker string again is the closing delimiter
						// and ends the scan; otherwise this boundary also opens the next part.
						if (ByteCursor.ComparePrefixString(pos.Clone() + boundary.Length, ResourceStrings.LookupString("", 58276), ResourceStrings.LookupString("", 58276).Length) == 0)
						{
							break;
						}
						partStart = pos.Clone();
					}
				}
			}
			// A part still open when the lines run out becomes a body part up to pos, which is
			// null here, so CreateBodyPart takes it to the end of the data.
			if (partStart != null)
			{
				ContentLoader.TryReadNamedHeader(partStart, ResourceStrings.LookupString("", 61328), ref contentType, ref start, ref length);
				result.MimeParts.Add(this.CreateBodyPart(partStart, pos, contentType));
			}
			return result;
		}

		/// <summary>
		/// Removes only the first part whose Name matches case-insensitively; with no match,
		/// MimeParts is unchanged.
		/// </summary>
		public void RemoveAttachment(string fileName)
		{
			int count = this.mimeParts.Count;
			for (int i = 0; i < count; i++)
			{
				IMimePartPtr part = this.mimeParts[i];
				if (string.Compare(part.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					this.mimeParts.RemoveAt(i);
					return;
				}
			}
		}

		public void ClearAttachments()
		{
			this.mimeParts.Clear();
		}

		/// <summary>
		/// Keeps the text from the first marker onward and before the second, each cut applied only
		/// if its marker is found. It then strips what the regex matches and replaces one string
		/// with another. BuildMimeTree and ImportTextBodyCoreAsync use the result as the plain-text
		/// body.
		/// </summary>
		private string HtmlToText(string html)
		{
			string text = html;
			int index = this.IndexOfIgnoreCase(text, ResourceStrings.LookupString("", 61743));
			if (index != -1)
			{
				text = text.Substring(index);
			}
			index = this.IndexOfIgnoreCase(text, ResourceStrings.LookupString("", 62728));
			if (index != -1)
			{
				text = text.Substring(0, index);
			}
			Regex regex = new Regex(ResourceStrings.LookupString("", 61169), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
			text = regex.Replace(text, "");
			text = text.Replace(ResourceStrings.LookupString("", 60694), ResourceStrings.LookupString("", 58603));
			return text;
		}

		/// <summary>
		/// Case-insensitive IndexOf. It finds candidates for the first character, in both cases,
		/// with IndexOfAny, then compares the whole value ordinally ignoring case. An empty value
		/// returns -1. Example: text "xBODY" and value "body" search for 'b' or 'B', find index 1,
		/// and the comparison matches, so 1 is returned.
		/// </summary>
		private int IndexOfIgnoreCase(string text, string value)
		{
			if (value.Length == 0)
			{
				return -1;
			}
			char first = value[0];
			char[] chars;
			if (char.IsLetter(first))
			{
				chars = new char[2];
				char other = char.IsLower(first) ? char.ToUpper(first) : char.ToLower(first);
				chars[0] = first;
				chars[1] = other;
			}
			else
			{
				chars = new char[1];
				chars[0] = first;
			}
			int index = 0;
			while (index >= 0)
			{
				index = text.IndexOfAny(chars, index);
				if (index < 0 || string.Compare(text, index, value, 0, value.Length, StringComparison.OrdinalIgnoreCase) == 0)
				{
					break;
				}
				// A failed candidate moves the search one character on; reaching the end of the
				// text returns -1.
				index++;
				if (index >= text.Length)
				{
					index = -1;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Rewrites every CR, LF and CR LF pair as one line-break string from the lookup table and
		/// copies all other characters unchanged. A CR consumes the LF that follows it, so
		/// "a\rb\nc\r\nd" produces exactly three breaks, one for each original break.
		/// </summary>
		private string NormalizeLineBreaks(string text, Exception error)
		{
			LineBuffer buffer = new LineBuffer();
			int i = 0;
			int length = text.Length;
			while (i < length)
			{
				char c = text[i];
				if (c == '\r')
				{
					i++;
					if (i == length)
					{
						buffer.Append(ResourceStrings.LookupString("", 61504));
						break;
					}
					buffer.Append(ResourceStrings.LookupString("", 61504));
					if (text[i] == '\n')
					{
						i++;
					}
				}
				else if (c == '\n')
				{
					if (i == 0)
					{
						buffer.Append(ResourceStrings.LookupString("", 61504));
						i++;
					}
					else
					{
						if (text[i - 1] != '\r')
						{
							buffer.Append(ResourceStrings.LookupString("", 61504));
						}
						else
						{
							buffer.Append(ResourceStrings.LookupString("", 60723));
						}
						i++;
					}
				}
				else
				{
					buffer.Append(c);
					i++;
				}
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Derives the boundary pattern from a freshly generated message ID with its first
		/// character dropped. For the style tested here, it keeps the ID up to one character before
		/// the last '@' and appends a suffix; with no '@', it keeps the whole ID minus its last
		/// character. Other styles join two 8-character slices, starting at indexes 0 and 9 and
		/// uppercased, around fixed strings, which needs at least 17 characters. Callers pass the
		/// result to string.Format with one argument.
		/// </summary>
		private static string CreateMimeSplitor(MailStyle style)
		{
			StringBuilder builder = new StringBuilder();
			string id = ContentLoader.GenerateMessageId("", MailStyle.EASendMailStyle, DateTime.Now.Ticks, 0);
			id = id.Substring(1);
			if (style == MailStyle.EASendMailStyle)
			{
				int at = id.LastIndexOf('@');
				if (at != -1)
				{
					builder.Append(id.Substring(0, at - 1));
				}
				else
				{
					builder.Append(id.Substring(0, id.Length - 1));
				}
				builder.Append(ResourceStrings.LookupString("", 60075));
			}
			else
			{
				builder.Append(ResourceStrings.LookupString("", 58953));
				builder.Append(id.Substring(0, 8).ToUpper());
				builder.Append(ResourceStrings.LookupString("", 57781));
				builder.Append(id.Substring(9, 8).ToUpper());
			}
			return builder.ToString();
		}

		/// <summary>
		/// Clears recipients, parts, subject and bodies, and restarts the date and message ID.
		/// Headers, sender, from, reply-to, style, priority and charset are kept. LoadMessage calls
		/// it before parsing.
		/// </summary>
		public void Reset()
		{
			this.To.Clear();
			this.Bcc.Clear();
			this.Cc.Clear();
			this.MimeParts.Clear();
			this.date = DateTime.Now;
			this.ResetMessageID();
			this.Subject = "";
			this.TextBody = "";
			this.HtmlBody = "";
		}

		/// <summary>
		/// Null throws. A new value immediately rewrites the priority headers, which carry the
		/// mailer name for the default style.
		/// </summary>
		public string Mailer
		{
			get
			{
				return this.mailer;
			}
			set
			{
				if (value == null)
				{
					throw new NullReferenceException();
				}
				this.mailer = value;
				this.ApplyPriorityHeaders(null);
			}
		}

		/// <summary>
		/// Setting the date reseeds the message ID from its ticks, so MessageID follows the new
		/// date.
		/// </summary>
		public DateTimeOffset Date
		{
			get
			{
				return this.date;
			}
			set
			{
				this.date = value;
				this.ResetMessageID();
			}
		}

		/// <summary>
		/// Seeds the ID with the date ticks and takes the next value of the static counter under a
		/// lock on the type. Instances seeded from the same ticks therefore still get different
		/// counters. The counter runs 1, 2, … 1000 and then wraps to 0.
		/// </summary>
		public void ResetMessageID()
		{
			this.messageIdSeed = this.date.Ticks;
			lock (typeof(MailMessage))
			{
				if (MailMessage.m_seed_start > 999)
				{
					MailMessage.m_seed_start = 0;
				}
				else
				{
					MailMessage.m_seed_start++;
				}
				this.messageIdCounter = MailMessage.m_seed_start;
			}
		}

		/// <summary>
		/// Computed on every read from From, Style, the seed and the counter, so it changes
		/// whenever any of them change. One style passes the whole From address to the generator;
		/// the others pass only the part after the last '@', or the whole address if it has none.
		/// For one style, characters 5 to 12 of the generated ID are replaced with a stamp derived
		/// from the seconds since 1970 of the date's clock ticks.
		/// </summary>
		public string MessageID
		{
			get
			{
				string id = "";
				if (this.Style == MailStyle.OutlookStyle)
				{
					id = ContentLoader.GenerateMessageId(this.From.Address, this.Style, this.messageIdSeed, this.messageIdCounter);
				}
				else
				{
					string domain = this.From.Address;
					int at = domain.LastIndexOf('@');
					if (at != -1)
					{
						domain = domain.Substring(at + 1);
					}
					id = ContentLoader.GenerateMessageId(domain, this.Style, this.messageIdSeed, this.messageIdCounter);
				}
				if (this.Style != MailStyle.OutlookExpressStyle)
				{
					return id;
				}
				long epochTicks = new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks;
				long seconds = (this.date.Ticks - epochTicks) / 10000000L;
				double factor = 0.0023283064365387;
				double baseValue = 2.71119028329849e+07;
				// Example: 1,000,000,000 seconds gives 27111902.83 + 2328306.44, which is
				// truncated to 29440209 before formatting.
				long stamp = (long)(baseValue + factor * seconds);
				string stampText = stamp.ToString(ResourceStrings.LookupString("", 62845));
				string result = id.Substring(0, 5);
				result += stampText;
				result += id.Substring(13);
				return result;
			}
		}

		/// <summary>
		/// Rewrites the priority lines for the current style and priority with ReplaceHeader. Each
		/// case replaces a fixed set of entries, and any other priority value changes nothing. For
		/// the default style the mailer entry is rewritten too: high and low fall back to a default
		/// name when Mailer is empty. Normal with an empty Mailer replaces two different entries
		/// and leaves the mailer entry untouched.
		/// </summary>
		private void ApplyPriorityHeaders(Exception error)
		{
			if (this.style == MailStyle.OutlookExpressStyle)
			{
				switch (this.priority)
				{
				case MailPriority.High:
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 62534));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 63564));
					return;
				case MailPriority.Normal:
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 59395));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 60741));
					return;
				case MailPriority.Low:
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 58044));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 59976));
					return;
				default:
					return;
				}
			}
			if (this.style == MailStyle.OutlookStyle)
			{
				switch (this.priority)
				{
				case MailPriority.High:
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61895));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 63564));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 58090));
					return;
				case MailPriority.Normal:
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61494));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 60741));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 62632));
					return;
				case MailPriority.Low:
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 63264));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 59976));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 60858));
					return;
				default:
					return;
				}
			}
			string mailerName = this.mailer;
			switch (this.priority)
			{
			case MailPriority.High:
				if (mailerName.Length == 0)
				{
					mailerName = ResourceStrings.LookupString("", 61097);
				}
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 62534));
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 63535), mailerName);
				return;
			case MailPriority.Normal:
				if (mailerName.Length == 0)
				{
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 58357));
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61803));
					return;
				}
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 59395));
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 63535), mailerName);
				return;
			case MailPriority.Low:
				if (mailerName.Length == 0)
				{
					mailerName = ResourceStrings.LookupString("", 61097);
				}
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 58044));
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 63535), mailerName);
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Builds a new collection on every read, with To first, then Cc, then Bcc; adding to it
		/// does not change the message's own lists.
		/// </summary>
		public AddressCollection2 Recipients
		{
			get
			{
				AddressCollection2 recipients = new AddressCollection2();
				recipients.AddRange(this.To);
				recipients.AddRange(this.Cc);
				recipients.AddRange(this.Bcc);
				return recipients;
			}
		}

		/// <summary>
		/// When true and only an HTML body is set, BuildMimeTree fills TextBody using HtmlToText.
		/// </summary>
		public bool AutoTextBody
		{
			get
			{
				return this.autoTextBody;
			}
			set
			{
				this.autoTextBody = value;
			}
		}

		/// <summary>
		/// Composite format that string.Format fills with one argument to make each boundary.
		/// Setting Style replaces it.
		/// </summary>
		public string MimeSplitor
		{
			get
			{
				return this.mimeSplitor;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 63018));
				}
				this.mimeSplitor = value;
			}
		}

		/// <summary>
		/// Setting the priority reapplies the priority headers at once.
		/// </summary>
		public MailPriority Priority
		{
			get
			{
				return this.priority;
			}
			set
			{
				this.priority = value;
				this.ApplyPriorityHeaders(null);
			}
		}

		/// <summary>
		/// Changing the style rebuilds Headers, discarding any entries set before. It also
		/// generates a new boundary pattern, replacing a custom MimeSplitor.
		/// </summary>
		public MailStyle Style
		{
			get
			{
				return this.style;
			}
			set
			{
				this.style = value;
				this.InitializeHeaders(this.style, null);
				this.mimeSplitor = MailMessage.CreateMimeSplitor(this.style);
			}
		}

		/// <summary>
		/// Used for the body parts. Any value but base64 also makes BuildMimeTree normalise line
		/// breaks in the bodies.
		/// </summary>
		public BodyEncoding TransferEncoding
		{
			get
			{
				return this.transferEncoding;
			}
			set
			{
				this.transferEncoding = value;
			}
		}

		/// <summary>
		/// Passed to each header-encoding step in BuildHeaders, and cast to TransferEncoding for
		/// the address lists.
		/// </summary>
		public TextEncodingMode HeaderEncoding
		{
			get
			{
				return this.headerEncoding;
			}
			set
			{
				this.headerEncoding = value;
			}
		}

		public TextEncodingMode AttachmentHeaderEncoding
		{
			get
			{
				return this.attachmentHeaderEncoding;
			}
			set
			{
				this.attachmentHeaderEncoding = value;
			}
		}

		/// <summary>
		/// Finds name=value inside an HTML tag. A candidate name must directly follow one of the
		/// lookup delimiter characters and match case-sensitively. It must be followed by at least
		/// one whitespace or '=' character, and that gap, once trimmed, must be exactly one
		/// character; otherwise the search moves on. valueStart is the position right after the
		/// name, so the span from valueStart to valueEnd covers the separator as well as the value,
		/// and callers splice over all of it.
		/// </summary>
		private bool TryFindAttribute(string text, string name, ref string value, ref int valueStart, ref int valueEnd)
		{
			value = "";
			int searchFrom = 0;
			int pos = -1;
			int start = 0;
			int end = 0;
			bool found = false;
			while ((pos = text.IndexOfAny(ResourceStrings.LookupString("", 63441).ToCharArray(), searchFrom)) != -1)
			{
				pos++;
				searchFrom = pos;
				if (pos >= text.Length - 1)
				{
					break;
				}
				if (string.Compare(text, pos, name, 0, name.Length) != 0)
				{
					continue;
				}
				start = pos + name.Length;
				int gap = 0;
				for (int i = start; i < text.Length; i++)
				{
					char c = text[i];
					if (c != ' ' && c != '\t' && c != '\r' && c != '\n' && c != '=')
					{
						break;
					}
					gap++;
				}
				// A name with nothing but other text after it counts as not found and ends the
				// search.
				if (gap == 0)
				{
					break;
				}
				string separator = text.Substring(start, gap).Trim(ResourceStrings.LookupString("", 63635).ToCharArray());
				if (separator.Length != 1)
				{
					searchFrom = start + gap;
					continue;
				}
				valueStart = start;
				start += gap;
				// A quoted value runs through its closing quote; an unquoted one runs up to the
				// next character from another lookup set.
				if (text[start] == '"')
				{
					end = text.IndexOf('"', start + 1);
					end++;
				}
				else
				{
					end = text.IndexOfAny(ResourceStrings.LookupString("", 61126).ToCharArray(), start);
				}
				valueEnd = end;
				found = true;
				value = text.Substring(start, end - start);
				break;
			}
			return found;
		}

		/// <summary>
		/// Turns a link tag into inline text. The attribute value, trimmed, is resolved against
		/// basePath with ContentLoader.BuildEncodedWord, read as text in the message charset and
		/// wrapped between two fixed strings. A missing attribute or any read failure returns an
		/// empty string, which ImportHtmlCoreAsync treats as leaving the tag unchanged.
		/// </summary>
		private async Task<string> ImportCssAsync(string tag, string basePath, HtmlImportOptions options)
		{
			int start = 0;
			int end = 0;
			string href = "";
			string empty = "";
			if (!this.TryFindAttribute(tag, ResourceStrings.LookupString("", 60083), ref href, ref start, ref end))
			{
				return empty;
			}
			string path = href.Trim(ResourceStrings.LookupString("", 57911).ToCharArray());
			string fullPath = ContentLoader.BuildEncodedWord(path, basePath);
			string css = "";
			try
			{
				css = await ContentLoader.EncodeBase64TextAsync(fullPath, Encoding.GetEncoding(this.charset));
				css = ResourceStrings.LookupString("", 57900) + css + ResourceStrings.LookupString("", 60781);
			}
			catch (Exception)
			{
			}
			return css;
		}

		/// <summary>
		/// Moves one picture into MimeParts and returns the tag with its source attribute replaced
		/// by a reference to the attachment's ContentID. An empty result means the tag is left as
		/// it was. Inline data sources are decoded directly and need ImportLocalPictures. Other
		/// sources are resolved against basePath, filtered by the http and local options, loaded
		/// once per path and given a name that is unique among the attachments.
		/// </summary>
		private async Task<string> ImportPictureAsync(string tag, string basePath, HtmlImportOptions options, int pictureIndex)
		{
			int start = 0;
			int end = 0;
			string src = "";
			string result = "";
			if (!this.TryFindAttribute(tag, ResourceStrings.LookupString("", 62839), ref src, ref start, ref end))
			{
				return result;
			}
			src = src.Trim(ResourceStrings.LookupString("", 60083).ToCharArray());
			string source = src;
			string httpPrefix = ResourceStrings.LookupString("", 59324);
			string path = source;
			Attachment2 attachment = null;
			// Inline data: the media type before ';' becomes the part type, and only the encoding
			// named by the prefix check is decoded; anything else returns an empty result.
			if (string.Compare(source, 0, ResourceStrings.LookupString("", 63495), 0, ResourceStrings.LookupString("", 63495).Length, StringComparison.OrdinalIgnoreCase) == 0)
			{
				if ((options & HtmlImportOptions.ImportLocalPictures) != HtmlImportOptions.ImportLocalPictures)
				{
					return result;
				}
				string data = source.Substring(ResourceStrings.LookupString("", 63495).Length);
				int pos = data.IndexOf(';');
				if (pos != -1)
				{
					string mediaType = data.Substring(0, pos);
					data = data.Substring(pos + 1).Trim();
					if (string.Compare(data, 0, ResourceStrings.LookupString("", 59000), 0, ResourceStrings.LookupString("", 59000).Length, StringComparison.OrdinalIgnoreCase) == 0)
					{
						data = data.Substring(ResourceStrings.LookupString("", 59000).Length).Trim();
						attachment = new Attachment2();
						attachment.HeaderEncoding = this.attachmentHeaderEncoding;
						attachment.Charset = this.charset;
						attachment.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61328), mediaType);
						attachment.Headers.ReplaceHeader(ResourceStrings.LookupString("", 60229), ResourceStrings.LookupString("", 58300));
						string extension = mediaType;
						pos = extension.IndexOf('/');
						if (pos != -1)
						{
							extension = extension.Substring(pos + 1);
						}
						// One subtype is mapped to a different extension, which is then used in
						// the file name.
						if (string.Compare(extension, ResourceStrings.LookupString("", 57961), StringComparison.OrdinalIgnoreCase) == 0)
						{
							extension = ResourceStrings.LookupString("", 58614);
						}
						string name = "";
						string alt = "";
						int altStart = 0;
						int altEnd = 0;
						// If the tag has an alt attribute, the file name is taken from it after
						// its last path separator. An extension is appended when that name has no
						// dot or is shorter than the extension. Without alt, the name is formatted
						// from pictureIndex and the extension.
						if (this.TryFindAttribute(tag, ResourceStrings.LookupString("", 61365), ref alt, ref altStart, ref altEnd))
						{
							alt = alt.Trim(ResourceStrings.LookupString("", 63569).ToCharArray());
							pos = alt.LastIndexOfAny(ResourceStrings.LookupString("", 61283).ToCharArray());
							if (pos != -1)
							{
								alt = alt.Substring(pos + 1);
							}
							alt = alt.Trim(ResourceStrings.LookupString("", 59714).ToCharArray());
							if (alt.Length < extension.Length || alt.IndexOf('.') == -1)
							{
								alt = string.Concat(alt, ".", extension);
							}
							name = alt;
						}
						else
						{
							name = string.Format(ResourceStrings.LookupString("", 59824), pictureIndex, extension);
						}
						byte[] content = null;
						char[] chars = data.ToCharArray();
						// Same two-pass decode as for uuencoded blocks: the size first, then a
						// fill into a buffer of exactly that size.
						int size = ContentLoader.DecodeBase64Bytes(Encoding.UTF8.GetBytes(chars, 0, chars.Length), ref content);
						content = new byte[size];
						size = ContentLoader.DecodeBase64Bytes(Encoding.UTF8.GetBytes(chars, 0, chars.Length), ref content);
						attachment.Load(name, content);
						// A new GUID is used when the loaded part has no ContentID, so the
						// rewritten tag always has an ID to refer to.
						if (attachment.ContentID.Length == 0)
						{
							attachment.ContentID = Guid.NewGuid().ToString();
						}
						this.MimeParts.Add(attachment);
						string reference = string.Format(ResourceStrings.LookupString("", 61297), attachment.ContentID);
						result = tag.Substring(0, start);
						result += reference;
						result += tag.Substring(end);
					}
				}
				return result;
			}
			string fileName = ContentLoader.GetFileNameOnly(source);
			// A URI-style prefix is stripped, along with any leading slashes, and separators are
			// swapped to produce a plain path.
			if (string.Compare(path, 0, ResourceStrings.LookupString("", 57660), 0, ResourceStrings.LookupString("", 57660).Length, StringComparison.OrdinalIgnoreCase) == 0)
			{
				path = path.Substring(ResourceStrings.LookupString("", 57660).Length);
				int skip = 0;
				for (skip = 0; skip < path.Length; skip++)
				{
					if (path[skip] != '\\' && path[skip] != '/')
					{
						break;
					}
				}
				if (skip > 0)
				{
					path = path.Substring(skip);
				}
				path = path.Replace(ResourceStrings.LookupString("", 63547), ResourceStrings.LookupString("", 61457));
			}
			bool import = true;
			string fullPath = ContentLoader.BuildEncodedWord(path, basePath);
			// Http sources need ImportHttpPictures and all other sources need ImportLocalPictures;
			// a blocked source leaves the tag unchanged.
			if ((options & HtmlImportOptions.ImportHttpPictures) != HtmlImportOptions.ImportHttpPictures && string.Compare(fullPath, 0, httpPrefix, 0, httpPrefix.Length, StringComparison.OrdinalIgnoreCase) == 0)
			{
				import = false;
			}
			if ((options & HtmlImportOptions.ImportLocalPictures) != HtmlImportOptions.ImportLocalPictures && string.Compare(fullPath, 0, httpPrefix, 0, httpPrefix.Length, StringComparison.OrdinalIgnoreCase) != 0)
			{
				import = false;
			}
			if (!import)
			{
				return result;
			}
			string loadPath = fullPath.Replace(ResourceStrings.LookupString("", 62340), ResourceStrings.LookupString("", 62987));
			if (string.Compare(fullPath, 0, httpPrefix, 0, httpPrefix.Length, StringComparison.OrdinalIgnoreCase) != 0 && fullPath.IndexOf(ResourceStrings.LookupString("", 62852)) != -1)
			{
				loadPath = loadPath.Replace(ResourceStrings.LookupString("", 62852), ResourceStrings.LookupString("", 58603));
			}
			bool throwOnError = (options & HtmlImportOptions.ErrorThrowException) == HtmlImportOptions.ErrorThrowException;
			// A picture used by several tags is attached only once; later tags reuse the existing
			// part and its ContentID.
			int existing = this.MimeParts.ExistSource(loadPath);
			if (existing == -1)
			{
				attachment = new Attachment2();
				attachment.HeaderEncoding = this.attachmentHeaderEncoding;
				attachment.Charset = this.charset;
				try
				{
					await attachment.LoadAsync(loadPath);
				}
				catch (Exception ex)
				{
					// Load failures are rethrown only when ErrorThrowException is set; otherwise
					// the tag is left unchanged.
					if (throwOnError)
					{
						throw ex;
					}
					return result;
				}
				string uniqueName = fileName;
				int counter = 1;
				// Example: if "a.png" is taken, names are formatted from ("a", 1, "png"), then 2,
				// and so on until ExistAttachment finds no match. A name without an extension uses
				// the other format, with just the counter.
				while (this.MimeParts.ExistAttachment(uniqueName) != -1)
				{
					int dot = fileName.LastIndexOf('.');
					if (dot != -1 && dot != fileName.Length - 1)
					{
						string baseName = fileName.Substring(0, dot);
						string extension2 = fileName.Substring(dot + 1);
						uniqueName = string.Format(ResourceStrings.LookupString("", 58252), baseName, counter, extension2);
					}
					else
					{
						uniqueName = string.Format(ResourceStrings.LookupString("", 57634), fileName, counter);
					}
					counter++;
				}
				attachment.Name = uniqueName;
				this.MimeParts.Add(attachment);
			}
			else
			{
				attachment = this.MimeParts[existing] as Attachment2;
			}
			if (attachment.ContentID.Length == 0)
			{
				attachment.ContentID = Guid.NewGuid().ToString();
			}
			string cidReference = string.Format(ResourceStrings.LookupString("", 61297), attachment.ContentID);
			result = tag.Substring(0, start);
			result += cidReference;
			result += tag.Substring(end);
			return result;
		}

		/// <summary>
		/// Clears LastErrorMessage and sets HtmlBody from source, importing pictures and
		/// stylesheets according to options.
		/// </summary>
		public IAsyncAction ImportHtmlAsync(string source, string basePath, HtmlImportOptions options)
		{
			return AsyncInfo.Run(delegate(CancellationToken c)
			{
				this.lastErrorMessage = "";
				return this.ImportHtmlCoreAsync(source, basePath, options);
			});
		}

		/// <summary>
		/// Without any import option, the source becomes HtmlBody unchanged. Otherwise the method
		/// scans for '&lt;' and hands picture tags and link tags to their import methods. Each
		/// non-empty result is spliced in: the text before the tag and the replacement move to
		/// output, remaining restarts after the tag, and the search restarts at 0. A tag with no
		/// closing '&gt;' stops the scan, and whatever is left is appended unchanged.
		/// </summary>
		private async Task ImportHtmlCoreAsync(string source, string basePath, HtmlImportOptions options)
		{
			try
			{
				bool importPictures = false;
				bool importCss = false;
				if ((options & HtmlImportOptions.ImportLocalPictures) == HtmlImportOptions.ImportLocalPictures)
				{
					importPictures = true;
				}
				else if ((options & HtmlImportOptions.ImportHttpPictures) == HtmlImportOptions.ImportHttpPictures)
				{
					importPictures = true;
				}
				if ((options & HtmlImportOptions.ImportCss) == HtmlImportOptions.ImportCss)
				{
					importCss = true;
				}
				if (!importCss && !importPictures)
				{
					this.htmlBody = source;
					return;
				}
				int tagStart = -1;
				int searchFrom = 0;
				int current = 0;
				string remaining = source;
				string output = "";
				int pictureIndex = 0;
				while ((tagStart = remaining.IndexOf('<', searchFrom)) != -1)
				{
					current = tagStart;
					searchFrom = tagStart + 1;
					if (string.Compare(remaining, current, ResourceStrings.LookupString("", 58122), 0, ResourceStrings.LookupString("", 58122).Length, StringComparison.OrdinalIgnoreCase) == 0 && importPictures)
					{
						int pictureEnd = remaining.IndexOf('>', searchFrom);
						if (pictureEnd == -1)
						{
							break;
						}
						pictureEnd++;
						string pictureTag = remaining.Substring(current, pictureEnd - current);
						searchFrom = pictureEnd;
						string replaced = await this.ImportPictureAsync(pictureTag, basePath, options, pictureIndex);
						if (replaced.Length == 0)
						{
							continue;
						}
						pictureIndex++;
						output += remaining.Substring(0, current);
						output += replaced;
						remaining = remaining.Substring(pictureEnd);
						searchFrom = 0;
					}
					else if (string.Compare(remaining, current, ResourceStrings.LookupString("", 61305), 0, ResourceStrings.LookupString("", 61305).Length, StringComparison.OrdinalIgnoreCase) == 0 && importCss)
					{
						int linkEnd = remaining.IndexOf('>', searchFrom);
						if (linkEnd == -1)
						{
							break;
						}
						linkEnd++;
						string linkTag = remaining.Substring(current, linkEnd - current);
						searchFrom = linkEnd;
						string css = await this.ImportCssAsync(linkTag, basePath, options);
						if (css.Length == 0)
						{
							continue;
						}
						// pictureIndex counts stylesheet replacements too, so default picture
						// names are numbered across both kinds of tag.
						pictureIndex++;
						output += remaining.Substring(0, current);
						output += css;
						remaining = remaining.Substring(linkEnd);
						searchFrom = 0;
					}
					else
					{
						// Tags of any other kind, and tags whose import returned nothing, are
						// skipped over without being copied yet; they stay in remaining.
						int tagEnd = remaining.IndexOf('>', searchFrom);
						if (tagEnd == -1)
						{
							break;
						}
						tagEnd++;
						searchFrom = tagEnd;
					}
				}
				output += remaining;
				this.htmlBody = output;
			}
			catch (Exception ex)
			{
				this.lastErrorMessage = ex.Message;
				throw ex;
			}
		}

		/// <summary>
		/// Encodes the message for the given protocol. For the two protocols checked here, the Bcc
		/// entry is filled only for this encoding and blanked afterwards. One of them joins the
		/// bare trimmed addresses with the separator, and the other uses the collection's encoded
		/// form. Every other protocol gets plain EncodedContent with the Bcc entry left as it is.
		/// </summary>
		public byte[] u_EncodedContent(ServerProtocol protocol)
		{
			if (protocol == ServerProtocol.ExchangeWebDav)
			{
				if (this.bcc.Count > 0)
				{
					StringBuilder builder = new StringBuilder();
					for (int i = 0; i < this.bcc.Count; i++)
					{
						MailAddress2 address = this.bcc[i];
						builder.Append(address.Address.Trim(ResourceStrings.LookupString("", 57421).ToCharArray()));
						if (i < this.bcc.Count - 1)
						{
							builder.Append(ResourceStrings.LookupString("", 61921));
						}
					}
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61746), builder.ToString());
				}
				byte[] content = this.EncodedContent;
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61746), "");
				return content;
			}
			if (protocol != ServerProtocol.ExchangeEWS)
			{
				return this.EncodedContent;
			}
			if (this.Bcc.Count > 0)
			{
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61746), this.Bcc.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset));
			}
			byte[] encoded = this.EncodedContent;
			this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61746), "");
			return encoded;
		}

		/// <summary>
		/// Maps a file name onto a real path. A name with no separator characters is placed in the
		/// app's install folder. A name without the lookup marker gets one of two prefixes, chosen
		/// by whether it starts with '/'. Known prefixes are then replaced by the install, local,
		/// temporary or roaming folder path, with separators swapped in each case; any other path
		/// is returned as it is.
		/// </summary>
		internal string ResolvePath(string fileName)
		{
			string path = fileName;
			if (path.IndexOfAny(ResourceStrings.LookupString("", 63482).ToCharArray()) == -1)
			{
				string installedPath = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
				path = installedPath + ResourceStrings.LookupString("", 61457) + path;
				path = path.Replace(ResourceStrings.LookupString("", 63547), ResourceStrings.LookupString("", 61457));
				return path;
			}
			if (path.IndexOf(ResourceStrings.LookupString("", 62584)) == -1 && path.Length > 0)
			{
				if (path[0] == '/')
				{
					path = ResourceStrings.LookupString("", 59904) + path;
				}
				else
				{
					path = ResourceStrings.LookupString("", 58799) + path;
				}
			}
			if (string.Compare(path, 0, ResourceStrings.LookupString("", 60867), 0, ResourceStrings.LookupString("", 60867).Length) == 0)
			{
				path = path.Substring(ResourceStrings.LookupString("", 60867).Length);
				// Leading slashes and backslashes are dropped so that the join with the folder
				// path and the separator below has just that one separator.
				int skip = 0;
				for (skip = 0; skip < path.Length; skip++)
				{
					if (path[skip] != '\\' && path[skip] != '/')
					{
						break;
					}
				}
				if (skip > 0)
				{
					path = path.Substring(skip);
				}
				string packagePath = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
				path = packagePath + ResourceStrings.LookupString("", 61457) + path;
				path = path.Replace(ResourceStrings.LookupString("", 63547), ResourceStrings.LookupString("", 61457));
			}
			if (string.Compare(path, 0, ResourceStrings.LookupString("", 61062), 0, ResourceStrings.LookupString("", 61062).Length) == 0)
			{
				path = path.Substring(ResourceStrings.LookupString("", 61062).Length);
				path = ApplicationData.Current.LocalFolder.Path + ResourceStrings.LookupString("", 61457) + path;
				path = path.Replace(ResourceStrings.LookupString("", 63547), ResourceStrings.LookupString("", 61457));
				return path;
			}
			if (string.Compare(path, 0, ResourceStrings.LookupString("", 57704), 0, ResourceStrings.LookupString("", 57704).Length) == 0)
			{
				path = path.Substring(ResourceStrings.LookupString("", 57704).Length);
				path = ApplicationData.Current.TemporaryFolder.Path + ResourceStrings.LookupString("", 61457) + path;
				path = path.Replace(ResourceStrings.LookupString("", 63547), ResourceStrings.LookupString("", 61457));
				return path;
			}
			if (string.Compare(path, 0, ResourceStrings.LookupString("", 62871), 0, ResourceStrings.LookupString("", 62871).Length) == 0)
			{
				path = path.Substring(ResourceStrings.LookupString("", 62871).Length);
				path = ApplicationData.Current.RoamingFolder.Path + ResourceStrings.LookupString("", 61457) + path;
				path = path.Replace(ResourceStrings.LookupString("", 63547), ResourceStrings.LookupString("", 61457));
			}
			return path;
		}

		public IAsyncAction SaveAsAsync(string fileName, bool overwrite)
		{
			return AsyncInfo.Run(delegate(CancellationToken c)
			{
				return this.SaveAsCoreAsync(fileName, overwrite);
			});
		}

		/// <summary>
		/// Writes EncodedContent to a file. The path is resolved with ResolvePath and split at its
		/// last separator into folder and name; a path with no separator throws
		/// FileNotFoundException. The file is created with replace-or-fail depending on overwrite.
		/// The Bcc entry is filled only for the write and blanked after it.
		/// </summary>
		private async Task SaveAsCoreAsync(string fileName, bool overwrite)
		{
			try
			{
				this.CheckLicense();
				fileName = this.ResolvePath(fileName);
				int index = fileName.LastIndexOfAny(ResourceStrings.LookupString("", 63482).ToCharArray());
				if (index == -1)
				{
					throw new FileNotFoundException();
				}
				string folderPath = fileName.Substring(0, index);
				string name = fileName.Substring(index + 1);
				StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
				StorageFile file = await folder.CreateFileAsync(name, overwrite ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.FailIfExists);
				if (this.Bcc.Count > 0)
				{
					this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61746), this.Bcc.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset));
				}
				byte[] content = this.EncodedContent;
				await FileIO.WriteBytesAsync(file, content);
				this.Headers.ReplaceHeader(ResourceStrings.LookupString("", 61746), "");
			}
			catch (Exception ex)
			{
				this.lastErrorMessage = ex.Message;
				throw ex;
			}
		}

		/// <summary>
		/// Copies bytes into buffer at offset and advances offset, growing buffer to exactly the
		/// needed size when it is too short. Example: a 10-byte buffer at offset 8 that receives 5
		/// bytes is replaced by a 13-byte copy. The growth covers cases where GetMimePartSize comes
		/// out smaller than what WriteMimePart writes.
		/// </summary>
		private static void AppendBytes(byte[] bytes, ref byte[] buffer, ref int offset)
		{
			if (bytes.Length + offset > buffer.Length)
			{
				byte[] grown = new byte[bytes.Length + offset];
				System.Buffer.BlockCopy(buffer, 0, grown, 0, offset);
				buffer = grown;
			}
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
			offset = offset + bytes.Length;
		}

		/// <summary>
		/// Writes one part and, recursively, its children. For the root, the message headers from
		/// BuildHeaders are split around their type entry: first the entries before it, then the
		/// part's own headers in its place, then the entries after it. Next come the
		/// ContentLoader.ProductName string and either the encoded content of a leaf or, for a
		/// container, a root preamble and a boundary line plus child for each child, closed by the
		/// final boundary. Boundary lines are encoded as UTF-8 and everything else in this.charset.
		/// </summary>
		private void WriteMimePart(IMimePartPtr part, bool isRoot, ref byte[] buffer, ref int offset)
		{
			byte[] bytes = new byte[0];
			Encoding encoding = Encoding.GetEncoding(this.charset);
			int contentTypeIndex = -1;
			HeaderList messageHeaders = null;
			if (isRoot)
			{
				messageHeaders = this.BuildHeaders();
				contentTypeIndex = messageHeaders.SearchKey(ResourceStrings.LookupString("", 61328));
				if (contentTypeIndex == -1)
				{
					bytes = encoding.GetBytes(messageHeaders.ToString());
				}
				else
				{
					bytes = encoding.GetBytes(messageHeaders.ToString(0, contentTypeIndex));
				}
				MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			}
			bytes = encoding.GetBytes(part.Headers.ToString());
			MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			if (contentTypeIndex != -1)
			{
				bytes = encoding.GetBytes(messageHeaders.ToString(contentTypeIndex + 1, messageHeaders.Count));
				MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			}
			bytes = encoding.GetBytes(ContentLoader.ProductName);
			MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			MimePartCollection2 parts = part.MimeParts;
			if (parts.Count == 0)
			{
				bytes = part.EncodedContent;
				MailMessage.AppendBytes(bytes, ref buffer, ref offset);
				return;
			}
			if (isRoot)
			{
				bytes = encoding.GetBytes(string.Format(ResourceStrings.LookupString("", 60226), ContentLoader.ProductName));
				MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			}
			bytes = encoding.GetBytes(ContentLoader.ProductName);
			MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			int count = parts.Count;
			for (int i = 0; i < count; i++)
			{
				bytes = Encoding.UTF8.GetBytes(string.Format(ResourceStrings.LookupString("", 62529), part.Boundary, ContentLoader.ProductName));
				MailMessage.AppendBytes(bytes, ref buffer, ref offset);
				this.WriteMimePart(parts[i], false, ref buffer, ref offset);
				bytes = encoding.GetBytes(ContentLoader.ProductName);
				MailMessage.AppendBytes(bytes, ref buffer, ref offset);
			}
			bytes = Encoding.UTF8.GetBytes(string.Format(ResourceStrings.LookupString("", 57538), part.Boundary, ContentLoader.ProductName));
			MailMessage.AppendBytes(bytes, ref buffer, ref offset);
		}

		/// <summary>
		/// Returns a copy of Headers with its blank entries filled from the properties. Values set
		/// directly in Headers therefore take priority, and Headers itself is not changed. Sender,
		/// reply-to and the receipt entry are filled only when they have an address, and the
		/// receipt entry also needs ReadReceipt. The message ID and date come from MessageID and
		/// Date.
		/// </summary>
		private HeaderList BuildHeaders()
		{
			HeaderList copy = this.Headers.Copy();
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 58356)).Length == 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 58356), this.From.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset)));
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 59119)).Length == 0 && this.Sender.Address.Length > 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 59119), this.Sender.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset)));
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 58651)).Length == 0 && this.ReplyTo.Address.Length > 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 58651), this.ReplyTo.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset)));
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 62726)).Length == 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 62726), this.To.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset)));
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 62494)).Length == 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 62494), this.Cc.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset)));
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 58022)).Length == 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 58022), ContentLoader.EncodeHeader(this.Subject, this.charset, this.HeaderEncoding)));
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 61247)).Length == 0)
			{
				copy.ReplaceHeader(ResourceStrings.LookupString("", 61247), this.MessageID);
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 57794)).Length == 0)
			{
				CultureInfo culture = new CultureInfo(ResourceStrings.LookupString("", 58935));
				string text = this.date.ToString(ResourceStrings.LookupString("", 59068), culture);
				// Removes the single character three from the end of the formatted date; for
				// example, a string ending "+08:00" would become "+0800".
				text = text.Remove(text.Length - 3, 1);
				copy.ReplaceHeader(ResourceStrings.LookupString("", 57794), text);
			}
			if (copy.GetValueOfKey(ResourceStrings.LookupString("", 60727)).Length == 0 && this.readReceipt && this.From.Address.Length > 0)
			{
				copy.ReplaceHeader(new HeaderItemImpl(ResourceStrings.LookupString("", 60727), this.From.ToEncodedString((TransferEncoding)this.HeaderEncoding, this.charset)));
			}
			// One entry is always blanked and two keys are always removed before writing.
			// LoadMessage moves those two keys to the front of Headers, so they stay in memory but
			// are not written.
			copy.ReplaceHeader(ResourceStrings.LookupString("", 62272), "");
			copy.RemoveKey(ResourceStrings.LookupString("", 58426));
			copy.RemoveKey(ResourceStrings.LookupString("", 61542));
			return copy;
		}

		/// <summary>
		/// Mirrors WriteMimePart step by step to size the output buffer, so any change to what
		/// WriteMimePart writes must be repeated here. Part headers and the root preamble are
		/// counted by string length rather than by encoded byte count. AppendBytes grows the buffer
		/// if the total falls short.
		/// </summary>
		private int GetMimePartSize(IMimePartPtr part, bool isRoot)
		{
			Encoding encoding = Encoding.GetEncoding(this.charset);
			int size = 0;
			int contentTypeIndex = -1;
			HeaderList messageHeaders = null;
			if (isRoot)
			{
				messageHeaders = this.BuildHeaders();
				contentTypeIndex = messageHeaders.SearchKey(ResourceStrings.LookupString("", 61328));
				if (contentTypeIndex == -1)
				{
					size += encoding.GetBytes(messageHeaders.ToString()).Length;
				}
				else
				{
					size += encoding.GetBytes(messageHeaders.ToString(0, contentTypeIndex)).Length;
				}
			}
			size += part.Headers.ToString().Length;
			if (contentTypeIndex != -1)
			{
				size += messageHeaders.ToString(contentTypeIndex + 1, messageHeaders.Count).Length;
			}
			size += ContentLoader.ProductName.Length;
			MimePartCollection2 parts = part.MimeParts;
			if (parts.Count == 0)
			{
				size += part.EncodedLength;
				return size;
			}
			if (isRoot)
			{
				size += ResourceStrings.LookupString("", 61605).Length;
			}
			size += ContentLoader.ProductName.Length;
			int count = parts.Count;
			for (int i = 0; i < count; i++)
			{
				size += ResourceStrings.LookupString("", 58276).Length;
				size += part.Boundary.Length;
				size += ContentLoader.ProductName.Length;
				size += this.GetMimePartSize(parts[i], false);
				size += ContentLoader.ProductName.Length;
			}
			size += ResourceStrings.LookupString("", 58276).Length;
			size += part.Boundary.Length;
			size += ResourceStrings.LookupString("", 58276).Length;
			size += ContentLoader.ProductName.Length;
			return size;
		}

		/// <summary>
		/// Assembles the part tree that EncodedContent writes, and returns null until all five
		/// steps are enabled. It can change TextBody and HtmlBody: an empty text body is derived
		/// from the HTML when AutoTextBody is on, and both bodies get normalised line breaks unless
		/// the transfer encoding is base64. The body is a leaf for a single body or a container for
		/// text plus HTML, optionally with a calendar part. Related mode groups the body with the
		/// ContentID parts.
		/// </summary>
		private IMimePartPtr BuildMimeTree()
		{
			if (!this.stepOne || !this.stepTwo || !this.stepThree || !this.stepFour || !this.stepFive)
			{
				return null;
			}
			Encoding encoding = Encoding.GetEncoding(this.charset);
			IMimePartPtr body = new MimePart2();
			IMimePartPtr root = new MimePart2();
			string textContentType = string.Format(ResourceStrings.LookupString("", 63710), ContentLoader.LineBreak, this.charset);
			string htmlContentType = string.Format(ResourceStrings.LookupString("", 59302), ContentLoader.LineBreak, this.charset);
			if (this.htmlBody.Length > 0 && this.textBody.Length == 0 && this.autoTextBody)
			{
				this.textBody = this.HtmlToText(this.htmlBody);
			}
			if (this.htmlBody.Length > 0 && this.transferEncoding != BodyEncoding.EncodingBase64)
			{
				this.htmlBody = this.NormalizeLineBreaks(this.htmlBody, null);
			}
			if (this.textBody.Length > 0 && this.transferEncoding != BodyEncoding.EncodingBase64)
			{
				this.textBody = this.NormalizeLineBreaks(this.textBody, null);
			}
			bool includeBody = true;
			IMimePartPtr calendar = null;
			string method = "";
			// The first attachment whose extension matches the calendar extension is taken, and
			// its method value is read from the content. A missing method, or a non-empty
			// ReportType, cancels the calendar.
			if (this.autoCalendar && includeBody)
			{
				string extension = "";
				int count = this.MimeParts.Count;
				for (int i = 0; i < count; i++)
				{
					calendar = this.MimeParts[i];
					extension = calendar.Name;
					int dot = extension.LastIndexOf('.');
					if (dot != -1)
					{
						extension = extension.Substring(dot);
					}
					if (string.Compare(extension, ResourceStrings.LookupString("", 58004), StringComparison.OrdinalIgnoreCase) == 0)
					{
						break;
					}
					calendar = null;
				}
				if (calendar != null)
				{
					int start = 0;
					int end = 0;
					ContentLoader.TryReadNamedHeader((ByteCursor)calendar.UnencodeContent, ResourceStrings.LookupString("", 61475), ref method, ref start, ref end);
				}
			}
			if (method.Length == 0 || this.reportType.Length > 0)
			{
				calendar = null;
			}
			// With a calendar, other attachments and no body, a placeholder text body is set so
			// that a body part exists.
			if (calendar != null && this.MimeParts.Count > 1 && this.textBody.Length == 0 && this.htmlBody.Length == 0)
			{
				this.textBody = ResourceStrings.LookupString("", 58603);
			}
			if (this.textBody.Length > 0 && this.htmlBody.Length > 0)
			{
				IMimePartPtr textPart = new MimePart2();
				textPart.TransferEncoding = this.TransferEncoding;
				textPart.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), textContentType));
				textPart.UnencodeContent = encoding.GetBytes(this.textBody);
				textPart.Charset = this.charset;
				body.MimeParts.Add(textPart);
				IMimePartPtr htmlPart = new MimePart2();
				htmlPart.TransferEncoding = this.TransferEncoding;
				htmlPart.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), htmlContentType));
				htmlPart.UnencodeContent = encoding.GetBytes(this.htmlBody);
				htmlPart.Charset = this.charset;
				body.MimeParts.Add(htmlPart);
				if (calendar != null)
				{
					IMimePartPtr calendarPart = new MimePart2();
					calendarPart.TransferEncoding = BodyEncoding.EncodingBase64;
					calendarPart.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), string.Format(ResourceStrings.LookupString("", 60282), this.charset, method)));
					calendarPart.UnencodeContent = calendar.UnencodeContent;
					calendarPart.Charset = this.charset;
					body.MimeParts.Add(calendarPart);
				}
				// Each container kind formats mimeSplitor with its own argument, so the body,
				// related and root boundaries differ.
				body.Boundary = string.Format(this.mimeSplitor, ResourceStrings.LookupString("", 63323));
			}
			else if (this.htmlBody.Length > 0 && this.textBody.Length == 0)
			{
				body.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), htmlContentType));
				body.TransferEncoding = this.TransferEncoding;
				body.Charset = this.charset;
				body.UnencodeContent = encoding.GetBytes(this.htmlBody);
				if (calendar != null)
				{
					IMimePartPtr calendarPart2 = new MimePart2();
					calendarPart2.TransferEncoding = BodyEncoding.EncodingBase64;
					calendarPart2.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), string.Format(ResourceStrings.LookupString("", 60282), this.charset, method)));
					calendarPart2.UnencodeContent = calendar.UnencodeContent;
					calendarPart2.Charset = this.charset;
					IMimePartPtr previous = body;
					body = new MimePart2();
					body.MimeParts.Add(previous);
					body.MimeParts.Add(calendarPart2);
					body.Boundary = string.Format(this.mimeSplitor, ResourceStrings.LookupString("", 63323));
				}
			}
			else
			{
				body.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), textContentType));
				body.TransferEncoding = this.TransferEncoding;
				body.Charset = this.charset;
				body.UnencodeContent = encoding.GetBytes(this.textBody);
				// An empty text body with attachments present means no body part is written at
				// all.
				if (this.textBody.Length == 0 && this.MimeParts.Count > 0)
				{
					includeBody = false;
				}
				if (calendar != null && includeBody)
				{
					IMimePartPtr calendarPart3 = new MimePart2();
					calendarPart3.TransferEncoding = BodyEncoding.EncodingBase64;
					calendarPart3.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), string.Format(ResourceStrings.LookupString("", 60282), this.charset, method)));
					calendarPart3.UnencodeContent = calendar.UnencodeContent;
					calendarPart3.Charset = this.charset;
					IMimePartPtr previous2 = body;
					body = new MimePart2();
					body.MimeParts.Add(previous2);
					body.MimeParts.Add(calendarPart3);
					body.Boundary = string.Format(this.mimeSplitor, ResourceStrings.LookupString("", 63323));
				}
			}
			// Parts with a ContentID go under the related container next to the body; when there
			// are none, the body goes to the root alone. Parts without a ContentID always go to
			// the root.
			if (this.relatedMode)
			{
				if (includeBody)
				{
					IMimePartPtr related = new MimePart2();
					related.MimeParts.Add(body);
					for (int j = 0; j < this.MimeParts.Count; j++)
					{
						IMimePartPtr part = this.MimeParts[j];
						if (part.ContentID.Length > 0)
						{
							related.MimeParts.Add(part);
						}
					}
					if (related.MimeParts.Count > 1)
					{
						related.Boundary = string.Format(this.mimeSplitor, ResourceStrings.LookupString("", 60312));
						root.MimeParts.Add(related);
					}
					else
					{
						root.MimeParts.Add(body);
					}
				}
				for (int k = 0; k < this.MimeParts.Count; k++)
				{
					IMimePartPtr part2 = this.MimeParts[k];
					if (part2.ContentID.Length == 0)
					{
						root.MimeParts.Add(part2);
					}
				}
			}
			else
			{
				if (includeBody)
				{
					root.MimeParts.Add(body);
				}
				for (int l = 0; l < this.MimeParts.Count; l++)
				{
					root.MimeParts.Add(this.MimeParts[l]);
				}
			}
			// includeBody is false only when both bodies are empty and there is exactly one
			// attachment, because the earlier step fills TextBody whenever there are more. The
			// root's first entry here is that attachment, when it was added, and it is replaced by
			// a base64 calendar part built from its content.
			if (calendar != null && !includeBody)
			{
				root.MimeParts.RemoveAt(0);
				IMimePartPtr calendarPart4 = new MimePart2();
				calendarPart4.TransferEncoding = BodyEncoding.EncodingBase64;
				calendarPart4.Headers.ReplaceHeader(new HeaderItem2(ResourceStrings.LookupString("", 61328), string.Format(ResourceStrings.LookupString("", 60282), this.charset, method)));
				calendarPart4.UnencodeContent = calendar.UnencodeContent;
				calendarPart4.Charset = this.charset;
				root.MimeParts.Add(calendarPart4);
			}
			root.ReportType = this.reportType;
			root.Boundary = string.Format(this.mimeSplitor, ResourceStrings.LookupString("", 59235));
			// A root with a single child is replaced by that child, so the child's own headers and
			// boundary are written and the root's ReportType and boundary are dropped with it.
			if (root.MimeParts.Count == 1)
			{
				root = root.MimeParts[0];
			}
			return root;
		}

		/// <summary>
		/// Rebuilds the whole tree on every read: BuildMimeTree, then GetMimePartSize to allocate
		/// the buffer, then WriteMimePart to fill it. Reading it can therefore rewrite TextBody and
		/// HtmlBody as BuildMimeTree does.
		/// </summary>
		public byte[] EncodedContent
		{
			get
			{
				IMimePartPtr root = this.BuildMimeTree();
				int size = this.GetMimePartSize(root, true);
				byte[] buffer = null;
				buffer = new byte[size];
				int offset = 0;
				this.WriteMimePart(root, true, ref buffer, ref offset);
				return buffer;
			}
		}

		/// <summary>
		/// Null throws, and a name that Encoding.GetEncoding rejects throws from that call, so only
		/// names it accepts are stored, in lowercase.
		/// </summary>
		public string Charset
		{
			get
			{
				return this.charset;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 62159));
				}
				Encoding.GetEncoding(value);
				this.charset = value.ToLower();
			}
		}

		/// <summary>
		/// Null throws. BuildHeaders writes Sender only when its address is non-empty and the
		/// header entry is blank.
		/// </summary>
		public MailAddress2 Sender
		{
			get
			{
				return this.sender;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 59119));
				}
				this.sender = value;
			}
		}

		public MailAddress2 From
		{
			get
			{
				return this.from;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 58356));
				}
				this.from = value;
			}
		}

		public MailAddress2 ReturnPath
		{
			get
			{
				return this.returnPath;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 58356));
				}
				this.returnPath = value;
			}
		}

		/// <summary>
		/// Null throws. BuildHeaders writes To and Cc even when they are empty, while Bcc is
		/// written only by SaveAsCoreAsync and u_EncodedContent.
		/// </summary>
		public AddressCollection2 To
		{
			get
			{
				return this.to;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 62726));
				}
				this.to = value;
			}
		}

		public AddressCollection2 Cc
		{
			get
			{
				return this.cc;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 62494));
				}
				this.cc = value;
			}
		}

		public AddressCollection2 Bcc
		{
			get
			{
				return this.bcc;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 61746));
				}
				this.bcc = value;
			}
		}

		public MailAddress2 ReplyTo
		{
			get
			{
				return this.replyTo;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 61644));
				}
				this.replyTo = value;
			}
		}

		/// <summary>
		/// Null throws. BuildHeaders encodes the subject with the charset and HeaderEncoding when
		/// the subject entry is blank.
		/// </summary>
		public string Subject
		{
			get
			{
				return this.subject;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 58022));
				}
				this.subject = value;
			}
		}

		public string TextBody
		{
			get
			{
				return this.textBody;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 63675));
				}
				this.textBody = value;
			}
		}

		/// <summary>
		/// Loads TextBody from a file in the message charset, optionally stripping HTML with
		/// HtmlToText.
		/// </summary>
		public IAsyncAction ImportTextBodyAsync(string fileName, HtmlConvertOptions options)
		{
			return AsyncInfo.Run(delegate(CancellationToken c)
			{
				this.lastErrorMessage = "";
				return this.ImportTextBodyCoreAsync(fileName, options);
			});
		}

		private async Task ImportTextBodyCoreAsync(string fileName, HtmlConvertOptions options)
		{
			try
			{
				Encoding encoding = Encoding.GetEncoding(this.charset);
				this.textBody = await ContentLoader.EncodeBase64TextAsync(fileName, encoding);
				if ((options & HtmlConvertOptions.ConvertHtmlToText) == HtmlConvertOptions.ConvertHtmlToText)
				{
					this.textBody = this.HtmlToText(this.textBody);
				}
			}
			catch (Exception ex)
			{
				this.lastErrorMessage = ex.Message;
				throw ex;
			}
		}

		public IAsyncAction ImportHtmlBodyAsync(string fileName, HtmlImportOptions options)
		{
			return AsyncInfo.Run(delegate(CancellationToken c)
			{
				this.lastErrorMessage = "";
				return this.ImportHtmlBodyCoreAsync(fileName, options);
			});
		}

		/// <summary>
		/// Reads the file in the message charset and imports it through ImportHtmlAsync, using the
		/// file's folder as basePath. The folder is the part before the last slash or backslash,
		/// unless that separator directly follows a '/', in which case the whole name is used:
		/// "a//b" keeps the whole string. For sources with the http prefix, a formatted prefix
		/// built from the base path is put in front of the HTML.
		/// </summary>
		private async Task ImportHtmlBodyCoreAsync(string fileName, HtmlImportOptions options)
		{
			try
			{
				Encoding encoding = Encoding.GetEncoding(this.charset);
				string html = await ContentLoader.EncodeBase64TextAsync(fileName, encoding);
				string httpPrefix = ResourceStrings.LookupString("", 59324);
				string basePath = "";
				char[] separators = new char[2];
				separators[0] = '\\';
				separators[1] = '/';
				int index = fileName.LastIndexOfAny(separators);
				if (index > 0 && fileName[index - 1] == '/')
				{
					index = -1;
				}
				if (index == -1)
				{
					basePath = fileName;
				}
				else
				{
					basePath = fileName.Substring(0, index);
				}
				if (string.Compare(fileName, 0, httpPrefix, 0, httpPrefix.Length, StringComparison.OrdinalIgnoreCase) == 0)
				{
					html = string.Format(ResourceStrings.LookupString("", 57597), basePath) + html;
				}
				await this.ImportHtmlAsync(html, basePath, options);
			}
			catch (Exception ex)
			{
				this.lastErrorMessage = ex.Message;
				throw ex;
			}
		}

		/// <summary>
		/// Null throws. BuildMimeTree may rewrite the HTML body with normalised line breaks.
		/// </summary>
		public string HtmlBody
		{
			get
			{
				return this.htmlBody;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(ResourceStrings.LookupString("", 57902));
				}
				this.htmlBody = value;
			}
		}

		public HeaderList Headers
		{
			get
			{
				return this.headers;
			}
		}

		public MimePartCollection2 MimeParts
		{
			get
			{
				return this.mimeParts;
			}
		}

		private TextEncodingMode headerEncoding;

		private TextEncodingMode attachmentHeaderEncoding;

		private MailStyle style;

		private MailPriority priority;

		/// <summary>
		/// Per-instance copy of m_seed_start, taken in ResetMessageID.
		/// </summary>
		private int messageIdCounter;

		/// <summary>
		/// Shared by every instance and changed only under the type lock in ResetMessageID.
		/// </summary>
		private static int m_seed_start;

		private bool licenseValid;

		/// <summary>
		/// True once all five step flags are set; InitializeHeaders recomputes it on each call.
		/// </summary>
		private bool headersReady;

		/// <summary>
		/// Set by EnableStepOne. InitializeHeaders and BuildMimeTree do nothing until this and the
		/// other four flags are all true.
		/// </summary>
		private bool stepOne;

		private bool stepTwo;

		private bool stepThree;

		private bool stepFour;

		private bool stepFive;

		private bool readReceipt;

		private DsnNotification deliveryNotification;

		private HeaderList headers = new HeaderList();

		private MimePartCollection2 mimeParts = new MimePartCollection2();

		/// <summary>
		/// Default body transfer encoding; any value but base64 triggers line-break normalisation
		/// of the bodies.
		/// </summary>
		private BodyEncoding transferEncoding = BodyEncoding.EncodingQuotedPrintable;

		private MailAddress2 returnPath = new MailAddress2("");

		private MailAddress2 from = new MailAddress2("");

		private MailAddress2 sender = new MailAddress2("");

		private MailAddress2 replyTo = new MailAddress2("");

		private AddressCollection2 to = new AddressCollection2();

		private AddressCollection2 cc = new AddressCollection2();

		private AddressCollection2 bcc = new AddressCollection2();

		/// <summary>
		/// Seed for MessageID, replaced with the date ticks by ResetMessageID.
		/// </summary>
		private long messageIdSeed = DateTime.Now.Ticks;

		private DateTimeOffset date = DateTimeOffset.Now;

		private bool relatedMode = true;

		/// <summary>
		/// Initial charset name from ContentLoader.EmptyValue; later values are validated by the
		/// Charset setter.
		/// </summary>
		private string charset = ContentLoader.EmptyValue();

		private string subject = "";

		private string textBody = "";

		private string htmlBody = "";

		private string mailer = "";

		/// <summary>
		/// Starts as the boundary pattern for one fixed style and is replaced whenever Style is
		/// set.
		/// </summary>
		private string mimeSplitor = MailMessage.CreateMimeSplitor(MailStyle.EASendMailStyle);

		private string reportType = "";

		private bool autoTextBody = true;

		private string licenseCode = "";

		private string licenseTag = ResourceStrings.LookupString("", 58391);

		private bool autoCalendar = true;

		private string lastErrorMessage = "";
	}
}
