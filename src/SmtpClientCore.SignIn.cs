/*
 * Implements the client's sign-in and send steps as async state machine structs, each driven by an
 * AsyncTaskMethodBuilder. MoveNext runs until an awaiter is incomplete, saves it with a resume
 * state, and continues from that state when the awaiter calls back. The authenticate machine reads
 * the AUTH line from the server greeting, picks a method or uses the configured one, runs the
 * matching exchange on the client, and raises the authorized event. The LOGIN and XOAUTH2 machines
 * send base64 lines through SendTextAsync, check each ReadResponseAsync reply code, and throw
 * SmtpException carrying the conversation, a server copy and lastCommand. The send machine routes
 * raw message bytes to EWS, WebDAV or an SMTP session, taking the sender and recipients from the
 * headers when none are given.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaFen
{
	internal sealed partial class SmtpClientCore : ISmtpClientClass
	{
		private partial struct AuthenticateStateMachine2 : IAsyncStateMachine
		{
			/// <summary>
			/// Every successful path returns Greeting, whether or not sign-in ran. A failure in
			/// method selection or in the chosen exchange faults the task instead.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				string result;
				try
				{
					TaskAwaiter awaiter;
					bool authenticated = false;
					// States 0 to 3 are the four resume points set below, for LOGIN, CRAM-MD5,
					// PLAIN and XOAUTH2. GetResult rethrows any failure of the awaited exchange,
					// so reaching the next lines means the exchange succeeded.
					if (State >= 0 && State <= 3)
					{
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter);
						State = -1;
						awaiter.GetResult();
						authenticated = true;
					}
					else if (AuthEnabled && Settings.User.Length != 0 && Settings.Password.Length != 0)
					{
						// Sign-in runs only when auth is enabled and both user and password are
						// non-empty. Otherwise authenticated stays false, no event is raised, and
						// the greeting is returned unchanged.
						Capabilities = Greeting;
						AuthIndex = Capabilities.IndexOf("AUTH ");
						AuthType = Settings.AuthType;
						// If the server advertises no "AUTH " line, an explicitly configured
						// method is still used. Only AuthAuto fails here, because there is
						// nothing to choose from.
						if (AuthIndex == -1)
						{
							if (AuthType == AuthMethod.AuthAuto)
							{
								throw new SmtpException("500", "No supported authentication marshal found!")
								{
									Conversation = Client.smtpConversation.ToString(),
									Server = Client.currentServer.Copy(),
									Command = Client.lastCommand
								};
							}
						}
						else
						{
							// Cuts the greeting down to the AUTH line. For example, "250-AUTH
							// PLAIN CRAM-MD5", then CR LF, then "250 OK" becomes "AUTH PLAIN
							// CRAM-MD5" with the trailing CR kept, because only the line feed is
							// searched for.
							Capabilities = Capabilities.Substring(AuthIndex);
							AuthIndex = Capabilities.IndexOf('\n');
							if (AuthIndex != -1)
							{
								Capabilities = Capabilities.Substring(0, AuthIndex);
							}
						}
						// Auto mode follows a fixed preference, not the server's order: LOGIN,
						// CRAM-MD5, NTLM, PLAIN, MSN, then XOAUTH2, each matched as a substring.
						// With the line above, LOGIN is absent and CRAM-MD5 is found, so CRAM-MD5
						// is chosen although PLAIN is listed first. In auto mode Capabilities is
						// always the AUTH line here, because a missing line has already thrown.
						if (AuthType == AuthMethod.AuthAuto)
						{
							if (Capabilities.IndexOf("LOGIN") != -1)
							{
								AuthType = AuthMethod.AuthLogin;
							}
							else
							{
								if (Capabilities.IndexOf("CRAM-MD5") != -1)
								{
									AuthType = AuthMethod.AuthCRAM5;
								}
								else
								{
									// A match on NTLM or MSN leads to the exceptions thrown in the
									// switch below.
									if (Capabilities.IndexOf("NTLM") != -1)
									{
										AuthType = AuthMethod.AuthNTLM;
									}
									else
									{
										if (Capabilities.IndexOf("PLAIN") != -1)
										{
											AuthType = AuthMethod.AuthPlain;
										}
										else
										{
											if (Capabilities.IndexOf("MSN") != -1)
											{
												AuthType = AuthMethod.AuthMSN;
											}
											else
											{
												if (Capabilities.IndexOf("XOAUTH2") != -1)
												{
													AuthType = AuthMethod.XOAUTH2;
												}
												else
												{
													throw new SmtpException("500", "No supported authentication marshal found!");
												}
											}
										}
									}
								}
							}
						}
						UserName = Settings.User;
						Password = Settings.Password;
						// nextState stays -1 for any AuthType that has no case. In that case
						// nothing is awaited and authenticated is still set.
						int nextState = -1;
						awaiter = default(TaskAwaiter);
						switch (AuthType)
						{
							case AuthMethod.AuthLogin:
								awaiter = Client.AuthLoginAsync(UserName, Password).GetAwaiter();
								nextState = 0;
								break;
							case AuthMethod.AuthCRAM5:
								awaiter = Client.AuthCramMd5Async(UserName, Password, null).GetAwaiter();
								nextState = 1;
								break;
							case AuthMethod.AuthPlain:
								awaiter = Client.AuthPlainAsync(UserName, Password, null, null).GetAwaiter();
								nextState = 2;
								break;
							case AuthMethod.AuthNTLM:
								throw new SmtpException("500", "No supported authentication marshal found - NTLM!");
							case AuthMethod.AuthMSN:
								throw new SmtpException("500", "No supported authentication marshal found - MSN!");
							case AuthMethod.XOAUTH2:
								awaiter = Client.AuthXOAuth2Async(UserName, Password, null, null, null).GetAwaiter();
								nextState = 3;
								break;
						}
						if (nextState != -1)
						{
							// If the exchange has not completed, the state and awaiter are saved
							// and MoveNext returns. The builder then calls MoveNext again on
							// completion, which enters the State 0 to 3 branch above. An awaiter
							// that has already completed is consumed at once, and GetResult
							// rethrows its failure.
							if (!awaiter.IsCompleted)
							{
								State = nextState;
								Awaiter = awaiter;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
							awaiter.GetResult();
						}
						authenticated = true;
					}
					if (authenticated)
					{
						// The token table is created if the field is still null. InvocationList is
						// null when no handler is registered, so the event is raised only when a
						// handler exists, with the client as sender and the status "Authorized".
						Handlers = EventRegistrationTokenTable<EventHandler<StatusEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref Client.authorizedTokens).InvocationList;
						if (Handlers != null)
						{
							StatusEventArgs args = new StatusEventArgs();
							args.Status = "Authorized";
							Handlers(Client, args);
						}
					}
					result = Greeting;
				}
				catch (Exception ex)
				{
					// -2 marks the machine as finished, and the exception faults the returned
					// task.
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult(result);
			}
			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}
		/// <summary>
		/// Captures the client and message for a send that takes a CancellationToken. SendWithToken
		/// stores the token in the client's cancellationToken field and then starts
		/// SendMessageInternalAsync.
		/// </summary>
		private sealed class SendMailState
		{
			public SmtpClientCore Owner;

			public MailMessageImpl Message;

			public Task SendWithToken(CancellationToken cancellationToken)
			{
				SmtpClientCore owner = Owner;
				string emptyText = "";
				// The token and an empty last error message are set before the send starts. A
				// failed send later replaces lastErrorMessage with the error message.
				Owner.cancellationToken = cancellationToken;
				owner.lastErrorMessage = emptyText;
				return Owner.SendMessageInternalAsync(Message);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct OAuthLoginStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// State is -1 while MoveNext runs, 0 to 3 while suspended at one of the four awaits,
			/// and -2 once the task is completed or faulted.
			/// </summary>
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SmtpClientCore Client;
			public string UserName;
			public string AccessToken;
			public string Text;
			public byte[] Bytes;
			public string ResponseCode;
			public string ResponseText;
			public SmtpResponse Response;
			public SmtpException Error;
			/// <summary>
			/// Awaiters are kept in these fields only across a suspension and are cleared on
			/// resume.
			/// </summary>
			private TaskAwaiter VoidAwaiter;
			private object PendingObject;
			private TaskAwaiter<SmtpResponse> ResponseAwaiter;
			void IAsyncStateMachine.MoveNext()
			{
				try
				{
					// The saved state is read into step and State is reset to -1. The loop then
					// runs the steps in order, so an awaiter that completes synchronously
					// continues without returning to the builder.
					int step = State;
					State = -1;
					TaskAwaiter awaiter;
					TaskAwaiter<SmtpResponse> responseAwaiter;
					bool finished = false;
					while (!finished)
					{
						switch (step)
						{
							default:
								// Builds the XOAUTH2 initial response: "user=" and the name, a
								// character with code 1, "auth=Bearer " and the token, then two
								// more code-1 characters. For user "a" and token "t" the text is
								// user=a, code 1, auth=Bearer t, code 1, code 1. That text is
								// UTF-8 encoded and sent base64 on one AUTH XOAUTH2 line.
								Text = string.Format("user={0}", new object[] { UserName });
								object[] parts = new object[6];
								parts[0] = Text;
								parts[1] = Convert.ToChar(1);
								parts[2] = "auth=Bearer ";
								parts[3] = AccessToken;
								parts[4] = Convert.ToChar(1);
								parts[5] = Convert.ToChar(1);
								Text = string.Concat(parts);
								Bytes = Encoding.UTF8.GetBytes(Text);
								// The command is kept in lastCommand, and any error thrown later
								// reports it as Command.
								Client.lastCommand = string.Format("AUTH XOAUTH2 {0}\r\n", new object[] { Convert.ToBase64String(Bytes) });
								awaiter = Client.SendTextAsync(Client.lastCommand).GetAwaiter();
								VoidAwaiter = awaiter;
								if (!awaiter.IsCompleted)
								{
									State = 0;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
									return;
								}
								step = 0;
								break;
							case 0:
								awaiter = VoidAwaiter;
								VoidAwaiter = default(TaskAwaiter);
								awaiter.GetResult();
								ResponseCode = "";
								ResponseText = "";
								responseAwaiter = Client.ReadResponseAsync().GetAwaiter();
								ResponseAwaiter = responseAwaiter;
								if (!responseAwaiter.IsCompleted)
								{
									State = 1;
									Builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
									return;
								}
								step = 1;
								break;
							case 1:
								responseAwaiter = ResponseAwaiter;
								ResponseAwaiter = default(TaskAwaiter<SmtpResponse>);
								Response = responseAwaiter.GetResult();
								ResponseCode = Response.Code;
								ResponseText = Response.Text;
								// Any 2xx reply ends the exchange successfully. Otherwise an empty
								// line is sent and the following reply is read. That reply always
								// becomes the thrown SmtpException, whatever its code.
								if (ResponseCode[0] == '2')
								{
									finished = true;
									break;
								}
								awaiter = Client.SendTextAsync("\r\n").GetAwaiter();
								VoidAwaiter = awaiter;
								if (!awaiter.IsCompleted)
								{
									State = 2;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
									return;
								}
								step = 2;
								break;
							case 2:
								awaiter = VoidAwaiter;
								VoidAwaiter = default(TaskAwaiter);
								awaiter.GetResult();
								ResponseCode = "";
								ResponseText = "";
								responseAwaiter = Client.ReadResponseAsync().GetAwaiter();
								ResponseAwaiter = responseAwaiter;
								if (!responseAwaiter.IsCompleted)
								{
									State = 3;
									Builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
									return;
								}
								step = 3;
								break;
							case 3:
								responseAwaiter = ResponseAwaiter;
								ResponseAwaiter = default(TaskAwaiter<SmtpResponse>);
								Response = responseAwaiter.GetResult();
								ResponseCode = Response.Code;
								ResponseText = Response.Text;
								Error = new SmtpException(ResponseCode, ResponseText);
								Error.Conversation = Client.smtpConversation.ToString();
								Error.Server = Client.currentServer.Copy();
								Error.Command = Client.lastCommand;
								throw Error;
						}
					}
				}
				catch (Exception ex)
				{
					State = -2;
					Builder.SetException(ex);
					return;
				}

				State = -2;
				Builder.SetResult();
			}
			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}
		[StructLayout(LayoutKind.Auto)]
		private struct LoginStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// State is -1 while running, 0 to 5 while suspended at one of the six awaits, and -2
			/// when done.
			/// </summary>
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SmtpClientCore Client;
			public string UserName;
			public string Password;
			public string ResponseCode;
			public string ResponseText;
			public SmtpResponse Response;
			public byte[] UserBytes;
			public byte[] PasswordBytes;
			private TaskAwaiter VoidAwaiter;
			private object PendingObject;
			private TaskAwaiter<SmtpResponse> ResponseAwaiter;
			void IAsyncStateMachine.MoveNext()
			{
				try
				{
					int step = State;
					State = -1;
					TaskAwaiter awaiter;
					TaskAwaiter<SmtpResponse> responseAwaiter;
					bool finished = false;
					while (!finished)
					{
						switch (step)
						{
							default:
								// Command for errors in the user-name step stays "AUTH LOGIN",
								// because the user-name line is not stored in lastCommand.
								Client.lastCommand = "AUTH LOGIN\r\n";
								awaiter = Client.SendTextAsync(Client.lastCommand).GetAwaiter();
								VoidAwaiter = awaiter;
								if (!awaiter.IsCompleted)
								{
									State = 0;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
									return;
								}
								step = 0;
								break;
							case 0:
								awaiter = VoidAwaiter;
								VoidAwaiter = default(TaskAwaiter);
								awaiter.GetResult();
								ResponseCode = "";
								ResponseText = "";
								responseAwaiter = Client.ReadResponseAsync().GetAwaiter();
								ResponseAwaiter = responseAwaiter;
								if (!responseAwaiter.IsCompleted)
								{
									State = 1;
									Builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
									return;
								}
								step = 1;
								break;
							case 1:
								responseAwaiter = ResponseAwaiter;
								ResponseAwaiter = default(TaskAwaiter<SmtpResponse>);
								Response = responseAwaiter.GetResult();
								ResponseCode = Response.Code;
								ResponseText = Response.Text;
								// Both 3xx and 2xx are accepted here, so a 2xx reply does not end
								// the exchange and the user name is still sent. A 4xx or 5xx reply
								// throws with the current lastCommand.
								if (ResponseCode[0] != '3' && ResponseCode[0] != '2')
								{
									throw new SmtpException(ResponseCode, ResponseText)
									{
										Conversation = Client.smtpConversation.ToString(),
										Server = Client.currentServer.Copy(),
										Command = Client.lastCommand
									};
								}
								// The user name and password are UTF-8 encoded, and each is sent
								// base64 on its own line; for example, "user" is sent as dXNlcg==.
								UserBytes = Encoding.UTF8.GetBytes(UserName);
								PasswordBytes = Encoding.UTF8.GetBytes(Password);
								awaiter = Client.SendTextAsync(string.Format("{0}\r\n", new object[] { Convert.ToBase64String(UserBytes) })).GetAwaiter();
								VoidAwaiter = awaiter;
								if (!awaiter.IsCompleted)
								{
									State = 2;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
									return;
								}
								step = 2;
								break;
							case 2:
								awaiter = VoidAwaiter;
								VoidAwaiter = default(TaskAwaiter);
								awaiter.GetResult();
								responseAwaiter = Client.ReadResponseAsync().GetAwaiter();
								ResponseAwaiter = responseAwaiter;
								if (!responseAwaiter.IsCompleted)
								{
									State = 3;
									Builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
									return;
								}
								step = 3;
								break;
							case 3:
								responseAwaiter = ResponseAwaiter;
								ResponseAwaiter = default(TaskAwaiter<SmtpResponse>);
								Response = responseAwaiter.GetResult();
								ResponseCode = Response.Code;
								ResponseText = Response.Text;
								if (ResponseCode[0] != '3' && ResponseCode[0] != '2')
								{
									throw new SmtpException(ResponseCode, ResponseText)
									{
										Conversation = Client.smtpConversation.ToString(),
										Server = Client.currentServer.Copy(),
										Command = Client.lastCommand
									};
								}
								Client.lastCommand = string.Format("{0}\r\n", new object[] { Convert.ToBase64String(PasswordBytes) });
								awaiter = Client.SendTextAsync(Client.lastCommand).GetAwaiter();
								VoidAwaiter = awaiter;
								if (!awaiter.IsCompleted)
								{
									State = 4;
									Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
									return;
								}
								step = 4;
								break;
							case 4:
								awaiter = VoidAwaiter;
								VoidAwaiter = default(TaskAwaiter);
								awaiter.GetResult();
								responseAwaiter = Client.ReadResponseAsync().GetAwaiter();
								ResponseAwaiter = responseAwaiter;
								if (!responseAwaiter.IsCompleted)
								{
									State = 5;
									Builder.AwaitUnsafeOnCompleted(ref responseAwaiter, ref this);
									return;
								}
								step = 5;
								break;
							case 5:
								responseAwaiter = ResponseAwaiter;
								ResponseAwaiter = default(TaskAwaiter<SmtpResponse>);
								Response = responseAwaiter.GetResult();
								ResponseCode = Response.Code;
								ResponseText = Response.Text;
								// After the password line, a 3xx or 2xx reply completes sign-in,
								// and any other code throws.
								if (ResponseCode[0] == '3' || ResponseCode[0] == '2')
								{
									finished = true;
									break;
								}
								SmtpException error = new SmtpException(ResponseCode, ResponseText);
								error.Conversation = Client.smtpConversation.ToString();
								error.Server = Client.currentServer.Copy();
								error.Command = Client.lastCommand;
								throw error;
						}
					}
				}
				catch (Exception ex)
				{
					State = -2;
					Builder.SetException(ex);
					return;
				}

				State = -2;
				Builder.SetResult();
			}
			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct SendMailStateMachine2 : IAsyncStateMachine
		{
			/// <summary>
			/// State is -1 while running, 0 to 4 while suspended, and -2 when done. Steps 0 and 1
			/// finish the EWS and WebDAV paths, and steps 2 to 4 run the SMTP session.
			/// </summary>
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SmtpClientCore Client;
			public SmtpServer2 Settings;
			public byte[] MessageBytes;
			public MailAddress2 Sender;
			public AddressCollection2 Recipients;
			public ServerProtocol Protocol;
			public ByteCursor Mail;
			public string Token;
			public int ParseStart;
			public int ParseLength;
			private TaskAwaiter VoidAwaiter;
			private object PendingObject;
			void IAsyncStateMachine.MoveNext()
			{
				try
				{
					try
					{
						int step = State;
						State = -1;
						TaskAwaiter awaiter;
						bool finished = false;
						while (!finished)
						{
							switch (step)
							{
								default:
									// A null Settings or an empty server name fails before any
									// network call. That failure still passes through the inner
									// catch, so it also sets lastErrorMessage.
									if (Settings == null || Settings.Server.Length == 0)
									{
										throw new Exception("No server specified!");
									}
									Protocol = ServerProtocol.SMTP;
									if (Settings != null)
									{
										Protocol = Settings.Protocol;
										Settings.Validate();
									}
									// EWS and WebDAV hand the raw bytes to their own submit call
									// and finish at step 0 or 1. Both skip header parsing, session
									// opening and QUIT.
									if (Protocol == ServerProtocol.ExchangeEWS)
									{
										awaiter = Client.SendPayloadAsync(Settings, MessageBytes).GetAwaiter();
										VoidAwaiter = awaiter;
										if (!awaiter.IsCompleted)
										{
											State = 0;
											Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
											return;
										}
										step = 0;
										break;
									}
									if (Protocol == ServerProtocol.ExchangeWebDav)
									{
										awaiter = Client.DavSubmitAsync(Settings, MessageBytes).GetAwaiter();
										VoidAwaiter = awaiter;
										if (!awaiter.IsCompleted)
										{
											State = 1;
											Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
											return;
										}
										step = 1;
										break;
									}
									// For SMTP, the envelope comes from the headers only where the
									// caller gave none. A null Sender takes the From value found
									// in Mail, and a null Recipients gathers the To, Cc and Bcc
									// headers. If Recipients was supplied, none of these headers
									// are read, Bcc included.
									Mail = (ByteCursor)MessageBytes;
									Token = "";
									ParseStart = 0;
									ParseLength = 0;
									if (Sender == null && MimeHelper.ParseNamedHeader(Mail, "From", ref Token, ref ParseStart, ref ParseLength))
									{
										Sender = new MailAddress2(Token);
									}
									if (Recipients == null)
									{
										StringBuilder buffer = new StringBuilder();
										ByteCursor cursor = Mail.Clone();
										// Each header kind is searched from a fresh clone of Mail.
										// After each match the cursor moves forward by
										// ParseLength, and ParseStart and ParseLength are reset
										// before the next search, so a repeated header is found
										// again. Values are joined with trailing commas: two To
										// headers "a@x" and "b@y" give "a@x,b@y," for
										// AddressCollection2.
										while (MimeHelper.ParseNamedHeader(cursor, "To", ref Token, ref ParseStart, ref ParseLength))
										{
											cursor += ParseLength;
											ParseStart = 0;
											ParseLength = 0;
											buffer.Append(Token);
											buffer.Append(",");
										}
										Recipients = new AddressCollection2(buffer.ToString(), true);
										buffer.Remove(0, buffer.Length);
										cursor = Mail.Clone();
										while (MimeHelper.ParseNamedHeader(cursor, "Cc", ref Token, ref ParseStart, ref ParseLength))
										{
											cursor += ParseLength;
											ParseStart = 0;
											ParseLength = 0;
											buffer.Append(Token);
											buffer.Append(",");
										}
										// Cc and then Bcc addresses are parsed into their own
										// collections and appended to Recipients one at a time,
										// after the To addresses.
										AddressCollection2 extra = new AddressCollection2(buffer.ToString(), true);
										for (int i = 0; i < extra.Count; i++)
										{
											Recipients.Add(extra[i]);
										}
										buffer.Remove(0, buffer.Length);
										cursor = Mail.Clone();
										while (MimeHelper.ParseNamedHeader(cursor, "Bcc", ref Token, ref ParseStart, ref ParseLength))
										{
											cursor += ParseLength;
											ParseStart = 0;
											ParseLength = 0;
											buffer.Append(Token);
											buffer.Append(",");
										}
										extra = new AddressCollection2(buffer.ToString(), true);
										for (int j = 0; j < extra.Count; j++)
										{
											Recipients.Add(extra[j]);
										}
									}
									// The SMTP path runs in a fixed order: open the session, send
									// the raw bytes with the envelope, then QUIT. A failure at any
									// step skips the rest, including QUIT.
									awaiter = Client.OpenSessionAsync(Settings).GetAwaiter();
									VoidAwaiter = awaiter;
									if (!awaiter.IsCompleted)
									{
										State = 2;
										Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
										return;
									}
									step = 2;
									break;
								case 0:
								case 1:
									awaiter = VoidAwaiter;
									VoidAwaiter = default(TaskAwaiter);
									awaiter.GetResult();
									finished = true;
									break;
								case 2:
									awaiter = VoidAwaiter;
									VoidAwaiter = default(TaskAwaiter);
									awaiter.GetResult();
									awaiter = Client.SendRawDataAsync(MessageBytes, Sender, Recipients).GetAwaiter();
									VoidAwaiter = awaiter;
									if (!awaiter.IsCompleted)
									{
										State = 3;
										Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
										return;
									}
									step = 3;
									break;
								case 3:
									awaiter = VoidAwaiter;
									VoidAwaiter = default(TaskAwaiter);
									awaiter.GetResult();
									awaiter = Client.QuitInternalAsync().GetAwaiter();
									VoidAwaiter = awaiter;
									if (!awaiter.IsCompleted)
									{
										State = 4;
										Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
										return;
									}
									step = 4;
									break;
								case 4:
									awaiter = VoidAwaiter;
									VoidAwaiter = default(TaskAwaiter);
									awaiter.GetResult();
									finished = true;
									break;
							}
						}
					}
					catch (Exception ex)
					{
						// The failure text is stored in lastErrorMessage before the exception is passed on
						// to the task.
						Client.lastErrorMessage = ex.Message;
						throw ex;
					}
				}
				catch (Exception ex)
				{
					State = -2;
					Builder.SetException(ex);
					return;
				}

				State = -2;
				Builder.SetResult();
			}
			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}
		[StructLayout(LayoutKind.Auto)]
		private partial struct CramMd5Auth : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public SmtpClientCore Client;
			public string UserAddress;
			public string Password;
			public string ReplyCode;
			public string ReplyText;
			public SmtpResponse Response;
			public int SpaceIndex;
			public string Challenge;
			public byte[] ChallengeBytes;
			public byte[] PasswordBytes;
			public byte[] Digest;
			public StringBuilder DigestHex;
			public string Credentials;
			public byte[] CredentialBytes;
			private TaskAwaiter VoidAwaiter;
			private object PendingObject;
			private TaskAwaiter<SmtpResponse> ResponseAwaiter;
		}
	}
}
