/*
 * Handles the connection and session side of an SMTP client: connecting, closing the socket,
 * starting and stopping a session, appending to a log file, and sending text or raw bytes. Each
 * public async entry point packs its argument and this instance into a small holder object and
 * passes that holder's token-taking method to AsyncInfo.Run, so the work runs as a cancellable
 * Windows Runtime action. The socket, the SSL flag, the stored cancellation token and the last
 * error message are shared state that these methods read and reset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace CalsaFen
{
	internal sealed partial class SmtpSender : ISmtpClientClass
	{
		public int Timeout
		{
			get
			{
				return timeoutSeconds;
			}
			set
			{
				// The value is stored as given, with no range check.
				this.timeoutSeconds = value;
			}
		}

		public Windows.Foundation.IAsyncAction ConnectAsync(SmtpServerConfig server)
		{
			TokenSendClosure closure = new TokenSendClosure();
			closure.Server = server;
			closure.Owner = this;
			return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(new Func<CancellationToken, Task>(closure.ConnectWithToken));
		}

		public void Close()
		{
			try
			{
				// Unlike Shutdown, Close also clears the SSL flag, so a later connect starts
				// without it; any exception from Dispose is swallowed.
				isSslConnection = false;
				if (socket != null)
				{
					socket.Dispose();
					socket = null;
				}
			}
			catch (Exception)
			{
			}
		}

		public void Shutdown()
		{
			try
			{
				if (socket != null)
				{
					socket.Dispose();
					socket = null;
				}
			}
			catch (Exception)
			{
			}
		}

		private Task StartSessionAsync(CancellationToken token)
		{
			// The last error is cleared and the token stored before the reset, so the reset runs
			// under the caller's token.
			lastErrorMessage = "";
			cancellationToken = token;
			return ResetCoreAsync();
		}

		private Task StopSessionAsync(CancellationToken token)
		{
			// The token is cleared first, so the quit runs with CancellationToken.None instead of
			// the session's token.
			cancellationToken = CancellationToken.None;
			return QuitCoreAsync();
		}

		private async Task AppendLogAsync(string content)
		{
			if ((logFileName == null) || (logFileName.Length == 0))
			{
				return;
			}

			try
			{
				StorageFolder storageFolder;
				StorageFile sampleFile;
				string path = logFileName;
				path = ResolvePath(path);
				// The path is split at the last occurrence of any character from the looked-up
				// set; if none is found the index is -1, Substring throws, and the catch below
				// drops the log entry.
				var indexOfLastDot = path.LastIndexOfAny(ResourceStrings.LookupString("", 63482).ToCharArray());
				string folderPath = path.Substring(0, indexOfLastDot);
				string fileName = path.Substring(indexOfLastDot + 1);

				storageFolder = await StorageFolder.GetFolderFromPathAsync(folderPath);
				// OpenIfExists together with AppendTextAsync keeps earlier log content and adds to
				// the end.
				sampleFile = await storageFolder.CreateFileAsync(fileName, CreationCollisionOption.OpenIfExists);
				await FileIO.AppendTextAsync(sampleFile, content, Windows.Storage.Streams.UnicodeEncoding.Utf8);
			}
			catch (Exception)
			{
			}
		}

		private Windows.Foundation.IAsyncAction SendTextAsync(string line)
		{
			SendTextState state = new SendTextState();
			state.Body = line;
			state.Client = this;
			return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(new Func<CancellationToken, Task>(state.SendTextAsync));
		}

		private Windows.Foundation.IAsyncAction WriteDataAsync(byte[] data)
		{
			ByteSender sender = new ByteSender();
			sender.Data = data;
			sender.Client = this;
			return System.Runtime.InteropServices.WindowsRuntime.AsyncInfo.Run(new Func<CancellationToken, Task>(sender.SendBytesAsync));
		}
	}
}
