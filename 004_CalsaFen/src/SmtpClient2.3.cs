/*
 * Carries out SMTP session commands: resetting the transaction, quitting the connection, and
 * authenticating with PLAIN, CRAM-MD5 or XOAUTH2. Each step stores its command text in
 * lastCommand, sends it with SendCommandAsync, and reads one reply with ReadResponseAsync. The
 * reply is then judged only by the first digit of its status. On rejection an SmtpException is
 * thrown carrying a copy of the reply log, the conversation text and the last command, so
 * lastCommand must be set before every send.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace CalsaFen
{
	internal sealed partial class SmtpClient2 : ISmtpClientClass
	{
		public async Task ResetAsync()
		{
			this.lastCommand = "RSET\r\n";
			try
			{
				await this.SendCommandAsync(this.lastCommand);
				string val = "";
				string info = "";
				SmtpResponse response = await this.ReadResponseAsync();
				val = response.Status;
				info = response.Description;
				// Any 2xx status counts as success. An empty status would make val[0] throw, and
				// the catch below records that too.
				if (val[0] != '2')
				{
					throw new SmtpException(val, info)
					{
						Replies = this.replyLog.Copy(),
						Conversation = this.conversationLog.ToString(),
						Command = this.lastCommand
					};
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the SmtpException above, is stored in lastError before
				// it is rethrown.
				this.lastError = ex.Message;
				throw ex;
			}
		}

		public async Task DisconnectAsync()
		{
			// Copying the event to a local before the null check keeps a handler removed in
			// between from causing a null invocation.
			EventHandler<StatusEventArgs> disconnecting = this.Disconnecting;
			if (disconnecting != null)
			{
				disconnecting(this, new StatusEventArgs
				{
					Status = "Disconnecting ..."
				});
			}
			this.lastCommand = "Quit\r\n";
			// Send or read errors during quit are swallowed, so Close is reached even on a dead
			// connection.
			try
			{
				await this.SendCommandAsync(this.lastCommand);
				await this.ReadResponseAsync();
			}
			catch (Exception)
			{
			}
			this.Close();
		}

		public async Task Auth(string userName, string password)
		{
			this.lastCommand = "AUTH PLAIN\r\n";
			await this.SendCommandAsync(this.lastCommand);
			string text = "";
			string text2 = "";
			SmtpResponse smtpResponse = await this.ReadResponseAsync();
			text = smtpResponse.Status;
			text2 = smtpResponse.Description;
			// A 3xx continuation or a 2xx reply lets the credentials be sent; anything else
			// aborts.
			if (text[0] != '3' && text[0] != '2')
			{
				throw new SmtpException(text, text2)
				{
					Replies = this.replyLog.Copy(),
					Conversation = this.conversationLog.ToString(),
					Command = this.lastCommand
				};
			}
			byte[] bytes = Encoding.UTF8.GetBytes(userName);
			byte[] bytes2 = Encoding.UTF8.GetBytes(password);
			// The new array starts zeroed, so the bytes at index 0 and at 1 + user length stay NUL
			// separators. For example, user "ab" and password "c" give 0,'a','b',0,'c'.
			byte[] array = new byte[bytes.Length + bytes2.Length + 2];
			Buffer.BlockCopy(bytes, 0, array, 1, bytes.Length);
			Buffer.BlockCopy(bytes2, 0, array, 1 + bytes.Length + 1, bytes2.Length);
			string s = Convert.ToBase64String(array);
			this.lastCommand = $"{s}\r\n";
			await this.SendCommandAsync(this.lastCommand);
			smtpResponse = await this.ReadResponseAsync();
			text = smtpResponse.Status;
			text2 = smtpResponse.Description;
			// After the credentials, only 2xx or 3xx statuses are accepted.
			if (text[0] != '3')
			{
				if (text[0] != '2')
				{
					throw new SmtpException(text, text2)
					{
						Replies = this.replyLog.Copy(),
						Conversation = this.conversationLog.ToString(),
						Command = this.lastCommand
					};
				}
			}
		}

		public async Task AuthCramMd5(string userName, string password)
		{
			this.lastCommand = "AUTH CRAM-MD5\r\n";
			await this.SendCommandAsync(this.lastCommand);
			string text = "";
			string text2 = "";
			SmtpResponse smtpResponse = await this.ReadResponseAsync();
			text = smtpResponse.Status;
			text2 = smtpResponse.Description;
			if (text[0] != '3' && text[0] != '2')
			{
				throw new SmtpException(text, text2)
				{
					Replies = this.replyLog.Copy(),
					Conversation = this.conversationLog.ToString(),
					Command = this.lastCommand
				};
			}
			// The challenge is taken from the text after the first space in the description.
			// Without a space, the reply is treated as a failure. FromBase64String throws on
			// malformed text.
			int num3 = text2.IndexOf(' ');
			if (num3 == -1)
			{
				throw new SmtpException(text, text2)
				{
					Replies = this.replyLog.Copy(),
					Conversation = this.conversationLog.ToString(),
					Command = this.lastCommand
				};
			}
			string s = text2.Substring(num3 + 1).Trim(" \r\n".ToCharArray());
			byte[] array = Convert.FromBase64String(s);
			byte[] bytes = Encoding.UTF8.GetBytes(password);
			// This 16-byte buffer is handed to HmacMd5 with the decoded challenge and the password
			// bytes, then read back as the digest.
			byte[] array2 = new byte[16];
			this.HmacMd5(array, bytes, array2);
			StringBuilder stringBuilder = new StringBuilder();
			// Each byte becomes two lowercase hex digits, so 16 bytes give a 32-character string.
			for (int i = 0; i < array2.Length; i++)
			{
				byte b = array2[i];
				stringBuilder.Append(b.ToString("x2"));
			}
			// The reply is "user digest", base64-encoded and sent as one line.
			string text3 = $"{userName} {stringBuilder.ToString()}";
			byte[] bytes2 = Encoding.UTF8.GetBytes(text3);
			this.lastCommand = $"{Convert.ToBase64String(bytes2)}\r\n";
			await this.SendCommandAsync(this.lastCommand);
			smtpResponse = await this.ReadResponseAsync();
			text = smtpResponse.Status;
			text2 = smtpResponse.Description;
			if (text[0] != '3')
			{
				if (text[0] != '2')
				{
					throw new SmtpException(text, text2)
					{
						Replies = this.replyLog.Copy(),
						Conversation = this.conversationLog.ToString(),
						Command = this.lastCommand
					};
				}
			}
		}

		public async Task AuthXOAUTH2(string userName, string accessToken)
		{
			// The token string is user=name, \x01, auth=Bearer token, \x01\x01, base64-encoded and
			// sent on the AUTH line itself.
			string s = string.Format("user={0}", userName);
			string[] obj = new string[6];
			obj[0] = s;
			obj[1] = Convert.ToChar(1).ToString();
			obj[2] = "auth=Bearer ";
			obj[3] = accessToken;
			obj[4] = Convert.ToChar(1).ToString();
			obj[5] = Convert.ToChar(1).ToString();
			string s2 = string.Concat(obj);
			byte[] bytes = Encoding.UTF8.GetBytes(s2);
			this.lastCommand = string.Format("AUTH XOAUTH2 {0}\r\n", Convert.ToBase64String(bytes));
			await this.SendCommandAsync(this.lastCommand);
			string text = "";
			string text2 = "";
			SmtpResponse smtpResponse = await this.ReadResponseAsync();
			text = smtpResponse.Status;
			text2 = smtpResponse.Description;
			if (text[0] == '2')
			{
				return;
			}
			// On any non-2xx reply, an empty line ends the exchange. The server's final reply is
			// read and thrown, with lastCommand still holding the AUTH line.
			await this.SendCommandAsync("\r\n");
			text = "";
			text2 = "";
			smtpResponse = await this.ReadResponseAsync();
			text = smtpResponse.Status;
			text2 = smtpResponse.Description;
			throw new SmtpException(text, text2)
			{
				Replies = this.replyLog.Copy(),
				Conversation = this.conversationLog.ToString(),
				Command = this.lastCommand
			};
		}
	}
}
