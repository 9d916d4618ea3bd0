/*
 * Opens and prepares an SMTP session: NegotiateAsync connects, optionally moves the socket to TLS
 * either immediately or through STARTTLS, and hands off to SetupConnectionAsync, which sends EHLO
 * or HELO and then picks and runs an authentication method. Both methods share the instance's
 * socket, currentSmtpServer copy, conversation log and last command, which are copied into every
 * SmtpException they build. NegotiateAsync must run first, because SetupConnectionAsync expects an
 * open connection whose opening reply has already been consumed.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;

namespace CalsaFen
{
	internal sealed partial class SmtpClient2 : ISmtpClientClass
	{
		/// <summary>
		///     Greets the server and authenticates the user if required
		/// </summary>
		internal async Task SetupConnectionAsync(SmtpServer2 config, bool authenticate)
		{
			// EHLO is needed whenever extensions are needed: credentials require the AUTH
			// capability and a nonzero delivery notification setting requires DSN, and only an
			// EHLO reply lists these. Otherwise plain HELO is sent.
			if (config.EHLO || (config.User.Length > 0 && config.Password.Length > 0) || config.DeliveryNotification != 0)
			{
				await SendTextAsync(string.Format("EHLO {0}\r\n", config.HeloDomain));
			}
			else
			{
				await SendTextAsync(string.Format("HELO {0}\r\n", config.HeloDomain));
			}

			string code = "";
			string text = "";
			SmtpResponse reply = await ReadResponseAsync();
			code = reply.Code;
			text = reply.Text;
			// SMTP success replies start with 2, so anything else, such as 5xx or 4xx, ends the
			// handshake with the server's own code and text.
			if (code[0] != '2')
			{
				throw new SmtpException(code, text)
				{
					Conversation = smtpConversation.ToString(),
					Server = currentSmtpServer.Copy(),
					Command = lastCommand
				};
			}

			// Returning here keeps the greeting without logging in; the STARTTLS path relies on
			// this so credentials are never sent before encryption.
			if (!authenticate || config.User.Length == 0 || config.Password.Length == 0)
			{
				return;
			}

			// The reply is upper-cased so the capability search ignores case; for a reply holding
			// "250-AUTH plain login\n250 OK" the steps below reduce upperText to "AUTH PLAIN
			// LOGIN".
			string upperText = text.ToUpper();
			int index = upperText.IndexOf("AUTH ");
			AuthMethod authType = config.AuthType;
			if (index == -1)
			{
				// A missing AUTH line is fatal only for automatic selection; an explicitly
				// configured method is still attempted even though upperText then holds the whole
				// reply.
				if (authType == AuthMethod.AuthAuto)
				{
					throw new SmtpException("500", "No supported authentication marshal found!")
					{
						Conversation = smtpConversation.ToString(),
						Server = currentSmtpServer.Copy(),
						Command = lastCommand
					};
				}
			}
			else
			{
				upperText = upperText.Substring(index);
				index = upperText.IndexOf('\n');
				if (index != -1)
				{
					upperText = upperText.Substring(0, index);
				}
			}

			if (authType == AuthMethod.AuthAuto)
			{
				// The order of the checks sets the preference, so "AUTH PLAIN LOGIN" selects LOGIN
				// although PLAIN is listed first.
				if (upperText.IndexOf("LOGIN") != -1)
				{
					authType = AuthMethod.AuthLogin;
				}
				else if (upperText.IndexOf("CRAM-MD5") != -1)
				{
					authType = AuthMethod.AuthCRAM5;
				}
				else if (upperText.IndexOf("NTLM") != -1)
				{
					authType = AuthMethod.AuthNTLM;
				}
				else if (upperText.IndexOf("PLAIN") != -1)
				{
					authType = AuthMethod.AuthPlain;
				}
				else if (upperText.IndexOf("MSN") != -1)
				{
					authType = AuthMethod.AuthMSN;
				}
				else
				{
					throw new SmtpException("500", "No supported authentication marshal found!");
				}
			}

			string user = config.User;
			string password = config.Password;
			switch (authType)
			{
				case AuthMethod.AuthLogin:
					await AuthenticateLoginAsync(user, password);
					break;
				case AuthMethod.AuthCRAM5:
					await AuthenticateCramMd5Async(user, password);
					break;
				case AuthMethod.AuthPlain:
					await AuthenticatePlainAsync(user, password, null, null);
					break;
				case AuthMethod.AuthNTLM:
					// NTLM and MSN can be detected automatically or configured, but neither has an
					// implementation here, so choosing either ends with an exception.
					throw new SmtpException("500", "No supported authentication marshal found - NTLM!");
				case AuthMethod.AuthMSN:
					throw new SmtpException("500", "No supported authentication marshal found - MSN!");
			}

			// Handlers are kept in a Windows Runtime event token table; the Authorized status is
			// raised only after the chosen authentication call has returned.
			EventHandler<SmtpStatusEventArgs> handlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Authorized).InvocationList;
			if (handlers != null)
			{
				handlers(this, new SmtpStatusEventArgs { Status = "Authorized" });
			}
		}

		/// <summary>
		///     Connects to the server and secures the connection as configured
		/// </summary>
		internal async Task NegotiateAsync(SmtpServer2 config)
		{
			try
			{
				MailProtocol protocol = MailProtocol.SMTP;
				if (config != null)
				{
					protocol = (MailProtocol)config.Protocol;
				}
				if (protocol == MailProtocol.ExchangeEWS)
				{
					throw new Exception("Exchange Web Service does not support this method!");
				}
				if (protocol == MailProtocol.ExchangeWebDav)
				{
					throw new Exception("Exchange WebDav does not support this method!");
				}

				// Work is done on a copy, so later changes such as forcing EHLO for STARTTLS never
				// alter the caller's configuration.
				currentSmtpServer = config.Copy();
				isSendingData = false;
				await ConnectServerAsync(currentSmtpServer.Server, currentSmtpServer.Port);

				ConnectionMode connectType = currentSmtpServer.ConnectType;
				if (connectType == ConnectionMode.ConnectNormal)
				{
					// On an unencrypted connection the server's opening reply is consumed first,
					// then the greeting and login follow immediately.
					await GetResponse();
					await SetupConnectionAsync(currentSmtpServer, true);
					return;
				}

				if (connectType == ConnectionMode.ConnectSSLAuto)
				{
					// Automatic mode maps the usual submission ports to STARTTLS and every other
					// port to implicit TLS; port 587 gives STARTTLS, while port 465 gives direct
					// SSL.
					connectType = (currentSmtpServer.Port == 25 || currentSmtpServer.Port == 587)
						? ConnectionMode.ConnectSTARTTLS
						: ConnectionMode.ConnectDirectSSL;
				}

				if (connectType == ConnectionMode.ConnectDirectSSL)
				{
					EventHandler<SmtpStatusEventArgs> handlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Securing).InvocationList;
					if (handlers != null)
					{
						handlers(this, new SmtpStatusEventArgs { Status = "Securing ..." });
					}

					CancellationTokenSource timeoutSource = new CancellationTokenSource();
					try
					{
						// The timeout field is in seconds because CancelAfter takes milliseconds;
						// a value of 30 allows the TLS upgrade 30000 ms.
						timeoutSource.CancelAfter(timeout * 1000);
						if (cancellationToken == CancellationToken.None)
						{
							await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentSmtpServer.Server)).AsTask(timeoutSource.Token);
						}
						else
						{
							// When the caller supplied a token, the linked source lets either the
							// caller or the timeout abort the upgrade.
							CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
							await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentSmtpServer.Server)).AsTask(linkedSource.Token);
						}
					}
					catch (TaskCanceledException)
					{
						// Checking the timeout source tells a timeout apart from a cancellation
						// requested by the caller.
						if (timeoutSource.IsCancellationRequested)
						{
							throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
						}
						throw new Exception("Operation was cancelled!");
					}

					isSslConnection = true;
					// With implicit TLS the server speaks only after encryption, so its opening
					// reply is read over the secured socket.
					await GetResponse();
					await SetupConnectionAsync(currentSmtpServer, true);
				}
				else if (connectType == ConnectionMode.ConnectSTARTTLS)
				{
					await GetResponse();
					// STARTTLS is advertised only in an EHLO reply, so EHLO is forced and
					// authentication is deferred until the channel is encrypted.
					currentSmtpServer.EHLO = true;
					await SetupConnectionAsync(currentSmtpServer, false);

					string code = "";
					string text = "";
					await SendTextAsync("STARTTLS\r\n");
					SmtpResponse reply = await ReadResponseAsync();
					code = reply.Code;
					text = reply.Text;
					if (code[0] != '2')
					{
						throw new SmtpException(code, text)
						{
							Conversation = smtpConversation.ToString(),
							Server = currentSmtpServer.Copy(),
							Command = lastCommand
						};
					}

					EventHandler<SmtpStatusEventArgs> handlers = EventRegistrationTokenTable<EventHandler<SmtpStatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref _Securing).InvocationList;
					if (handlers != null)
					{
						handlers(this, new SmtpStatusEventArgs { Status = "Securing ..." });
					}

					CancellationTokenSource timeoutSource = new CancellationTokenSource();
					try
					{
						timeoutSource.CancelAfter(timeout * 1000);
						if (cancellationToken == CancellationToken.None)
						{
							await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentSmtpServer.Server)).AsTask(timeoutSource.Token);
						}
						else
						{
							CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
							await socket.UpgradeToSslAsync(SocketProtectionLevel.Ssl, new HostName(currentSmtpServer.Server)).AsTask(linkedSource.Token);
						}
					}
					catch (TaskCanceledException)
					{
						if (timeoutSource.IsCancellationRequested)
						{
							throw new Exception("A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond. (Exception from HRESULT: 0x8007274c)");
						}
						throw new Exception("Operation was cancelled!");
					}

					isSslConnection = true;
					// No opening reply is read here because the server does not repeat it after
					// STARTTLS; the session is restarted with a fresh EHLO, and credentials are
					// sent this time.
					await SetupConnectionAsync(currentSmtpServer, true);
				}
			}
			catch (Exception ex)
			{
				// The message is stored for later inspection before the exception is passed on to
				// the caller.
				lastErrorMessage = ex.Message;
				throw ex;
			}
		}
	}
}
