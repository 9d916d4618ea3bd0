/*
 * Sends one message either through an Exchange route or over an SMTP session that it opens and
 * closes around the send. ConnectAndSendAsync picks the route from the server's protocol. For SMTP
 * it connects with a copy of the settings, calls SendMessageCoreAsync and then quits.
 * SendMessageCoreAsync chooses the sender address and hands the encoded content to
 * SendRawDataAsync, which sends a sender command, one command per recipient, and then the data.
 * Every step shares smtpConversation, lastCommand and lastErrorMessage, and each exception carries
 * a copy of the conversation so far.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage;
using Windows.Networking;
using Windows.Storage.Streams;
using Windows.Networking.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;



namespace CalsaFen
{
	[Windows.Foundation.Metadata.Version(117440515u)]
[Windows.Foundation.Metadata.Activatable(117440515u)]
	internal sealed partial class SmtpSender : ISmtpClientClass
	{
		/// <summary>
		/// Needs an open socket and currentSmtpServer, both set by Connect, plus a non-null sender
		/// and at least one recipient; each failed check is appended to smtpConversation before the
		/// throw. A null content runs only the sender and recipient steps.
		/// </summary>
		async Task SendRawDataAsync(byte[] content, MailAddress2 from, AddressCollection2 recipients)
		{
			
			if ((object) this.socket == null)
			{this.smtpConversation.Append(ResourceStrings.LookupString("", 59919));
				throw new Exception(ResourceStrings.LookupString("", 59919));
			}
			if (currentSmtpServer == null)
			{this.smtpConversation.Append(ResourceStrings.LookupString("", 60208));
				throw new Exception(ResourceStrings.LookupString("", 60208));
			}
			if (from == null)
			{this.smtpConversation.Append(ResourceStrings.LookupString("", 60826));
				throw new Exception(ResourceStrings.LookupString("", 60826));
			}
			if (recipients == null)
			{this.smtpConversation.Append(ResourceStrings.LookupString("", 61001));
				throw new Exception(ResourceStrings.LookupString("", 61001));
			}
			if (recipients.Count == 0)
			{this.smtpConversation.Append(ResourceStrings.LookupString("", 62168));
				throw new Exception(ResourceStrings.LookupString("", 62168));
			}
			string sStatus = ResourceStrings.LookupString("", 61551);
			string sDescription = ResourceStrings.LookupString("", 61551);
			// A configured MailFrom overrides the from address; only when it is null or empty is
			// the sender built from from.Address, with from.Additional passed to a second format
			// when it has text.
			string sMailFrom = currentSmtpServer.MailFrom;
			if (sMailFrom == null || sMailFrom.Length == 0)
			{
				if (from.Additional.Length!=0)
				{
					sMailFrom = String.Format(ResourceStrings.LookupString("", 58128),from.Address,from.Additional);}
				else
				{
					sMailFrom = String.Format(ResourceStrings.LookupString("", 58294),from.Address);}
			}
			else
			{
				// The configured value is trimmed of a fixed character set before it is formatted.
				sMailFrom=sMailFrom.Trim(ResourceStrings.LookupString("", 57421).ToCharArray());
				sMailFrom = String.Format(ResourceStrings.LookupString("", 58294),sMailFrom);
			}
			this.lastCommand=String.Format(ResourceStrings.LookupString("", 62311), sMailFrom);


			await this.WriteLine(this.lastCommand);
			SmtpResponse oResponse = await this.ReadSmtpResponse();
			sStatus = oResponse.Code;
			sDescription = oResponse.Text;
			// Each reply is judged only by the first character of its code; here anything other
			// than '2' ends the transaction.
			if (sStatus[0]!='2') {throw new SmtpException(sStatus, sDescription){Conversation=this.smtpConversation.ToString(),Server=this.currentSmtpServer.Copy(),Command=this.lastCommand};
			}
			AddressCollection2 toSendList=recipients;
			int validAddressCount=0;
			for (int i = 0; i<toSendList.Count; i++)
			{
				MailAddress2 oTo=toSendList[i];
				this.lastCommand=oTo.ToRcptToString();
				// Notify text is added only for a recipient with no Additional text and a server
				// DeliveryNotification other than None; otherwise ToRcptToString() is sent
				// unchanged.
				if(oTo.Additional.Length==0 && currentSmtpServer.DeliveryNotification!=DsnNotification.None)
				{
					string sNotify=ResourceStrings.LookupString("", 61551);
					// The Never flag wins outright; otherwise the OnSuccess, OnFailure and Delay
					// pieces are joined in that order, trailing separator characters are trimmed,
					// and a prefix is put in front if anything is left.
					if((currentSmtpServer.DeliveryNotification & DsnNotification.Never)==DsnNotification.Never)
					{sNotify=ResourceStrings.LookupString("", 59090);
					}
					else
					{if((currentSmtpServer.DeliveryNotification & DsnNotification.OnSuccess)==DsnNotification.OnSuccess)
						{sNotify=ResourceStrings.LookupString("", 60096);
						}
						if((currentSmtpServer.DeliveryNotification & DsnNotification.OnFailure)==DsnNotification.OnFailure)
						{sNotify=sNotify+ResourceStrings.LookupString("", 60522);
						}
						if((currentSmtpServer.DeliveryNotification & DsnNotification.Delay)==DsnNotification.Delay)
						{sNotify=sNotify+ResourceStrings.LookupString("", 62492);
						}
						sNotify=sNotify.TrimEnd(ResourceStrings.LookupString("", 59638).ToCharArray());
						if(sNotify.Length>0)
						{
							sNotify=ResourceStrings.LookupString("", 58219)+sNotify;}
					}
					// When the flags produced no text, the plain recipient command stays.
					if(sNotify.Length>0)
					{
						this.lastCommand = String.Format(ResourceStrings.LookupString("", 58426),oTo.Address,sNotify,oTo.Address);
					}
				}
				await this.WriteLine(this.lastCommand);
				SmtpResponse oResponse2 = await this.ReadSmtpResponse();
				sStatus = oResponse2.Code;
				sDescription = oResponse2.Text;
				// A rejected recipient is recorded as a copy that carries its SmtpException in
				// InnerTag, so the caller can read why each address failed.
				if (sStatus[0]!='2')
				{ 
					MailAddress2 failedTo=oTo.Copy();
					SmtpException se=new SmtpException(sStatus,sDescription);
					se.Conversation=this.smtpConversation.ToString();
					se.Server=this.currentSmtpServer.Copy();
					se.Command=this.lastCommand;
					failedTo.InnerTag=se;
					this.recipientsFailed.Add(failedTo);
					// Handlers are asked only when some are registered and this is not the last
					// recipient; they start from rcptToErrorContinue and may change SendNext.
					// Example: with three recipients and a handler that clears SendNext, rejecting
					// the second throws, while rejecting the third is decided by
					// rcptToErrorContinue alone.
					if(EventRegistrationTokenTable<EventHandler<RecipientErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.rcptToErrorHandlers).InvocationList!=null && i<toSendList.Count - 1)
					{
						bool bSendNext=this.rcptToErrorContinue;
						RecipientErrorEventArgs oArgs=new RecipientErrorEventArgs();
						oArgs.Error=sDescription;
						oArgs.Rcpt=oTo.Address;
						oArgs.SendNext=bSendNext;
						EventRegistrationTokenTable<EventHandler<RecipientErrorEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.rcptToErrorHandlers).InvocationList(this,oArgs);
						bSendNext = oArgs.SendNext;
						if(bSendNext==false)
						{
							throw se;
						}
					}
					else
					{
						if(this.rcptToErrorContinue==false)
						{
							throw se;
						}
					}
				}
				else
				{
					validAddressCount++;
				}
			}
			// This is reached with no accepted recipient only when every rejection was allowed to
			// continue; it throws with the last reply.
			if (validAddressCount == 0)
			{
				throw new SmtpException(sStatus, sDescription)
				{Conversation=this.smtpConversation.ToString(),Server=currentSmtpServer.Copy(),Command=this.lastCommand};
			}
			if(content!=null)
			{this.lastCommand=ResourceStrings.LookupString("", 62220);
				await this.WriteLine(this.lastCommand);
				SmtpResponse sresponse=await this.ReadSmtpResponse();
				sDescription=sresponse.Text;
				sStatus=sresponse.Code;
				// Both 2xx and 3xx replies let the data phase go on.
				if (sStatus[0] != '3' && sStatus[0] != '2')
				{
					throw new SmtpException(sStatus,sDescription){Conversation=this.smtpConversation.ToString(),Server=currentSmtpServer.Copy(),Command=this.lastCommand};
				}
				// The progress state is reset so the chunked transfer counts from zero up to
				// content.Length.
				isSendingData=true;
				bytesSent=0;
				totalBytes=content.Length;
				this.lastCommand = String.Format(ResourceStrings.LookupString("", 57436), content.Length);
				// Only a formatted line with the byte count goes to the conversation and the log,
				// not the content itself.
				this.smtpConversation.Append(this.lastCommand);
				await this.AppendLogAsync(this.lastCommand);
				await this.SendDataChunksAsync(content);
				isSendingData=false;
				// The final verdict on the message is read only after every chunk has been
				// written.
				sresponse=await this.ReadSmtpResponse();
				sDescription=sresponse.Text;
				sStatus=sresponse.Code;
				if (sStatus[0] != '3' && sStatus[0] != '2')
				{ 
					throw new SmtpException(sStatus,sDescription){Conversation=this.smtpConversation.ToString(),Server=currentSmtpServer.Copy(),Command=this.lastCommand};
				}
								
			}}
	
		async internal Task SendMessageCoreAsync(MailMessage oMessage)
		{
			try
			{
				DsnNotification dsn=DsnNotification.None;
				if(currentSmtpServer!=null)
				{
					dsn=currentSmtpServer.DeliveryNotification;
					// The message's notification setting replaces the server's for this send; the
					// old value is put back after SendRawDataAsync returns.
					currentSmtpServer.DeliveryNotification=oMessage.DeliveryNotification;
				}
				// A ReturnPath with a non-empty address becomes the sender; otherwise From is
				// used.
				await this.SendRawDataAsync(oMessage.EncodedContent, (oMessage.ReturnPath.Address.Length == 0
				?
					oMessage.From
				:
					oMessage.ReturnPath), oMessage.Recipients);
				if(this.currentSmtpServer!=null)
				{currentSmtpServer.DeliveryNotification=dsn;
				}
			}
			catch (Exception eex)
			{this.lastErrorMessage=eex.Message;
				throw eex;
			}
		}
		async internal Task ConnectAndSendAsync(SmtpServerConfig server, MailMessage oMessage)
		{
				Exception exception = null;
				try {
					if (server!=null)
					{
						// The settings are validated before any route is chosen.
						server.Validate();
					}
					if (server!=null && server.Protocol==ServerProtocol.ExchangeEWS)
					{
						// The Exchange routes get protocol-specific encoded content and open no
						// SMTP session.
						await this.SendMessageByEWS(server,
					oMessage.u_EncodedContent(ServerProtocol.ExchangeEWS));
					}
					else if(server!=null && server.Protocol==ServerProtocol.ExchangeWebDav)
					{
						await this.SaveMessageBase(server,
							oMessage.u_EncodedContent(ServerProtocol.ExchangeWebDav));
					}
					else
					{
						if(server==null || server.Server.Length==0)
						{
							this.smtpConversation.Append(ResourceStrings.LookupString("", 62389));
							throw new Exception(ResourceStrings.LookupString("", 62389));
							
						}
						// The copy carries the message's notification setting, so the caller's
						// SmtpServerConfig is not changed.
						SmtpServerConfig tmpServer=server.Copy();
						tmpServer.DeliveryNotification=oMessage.DeliveryNotification;
						await this.Connect(tmpServer);
						
						await this.SendMessageCoreAsync(oMessage);
						await this.QuitCoreAsync(); 						
					}
				}
				catch (Exception ex) {
					this.lastErrorMessage = ex.Message;
					// With no log file name the exception is rethrown at once; otherwise it is
					// held so its message can be logged first.
					if (this.logFileName == null) {
						throw ex;
					} else if (this.logFileName.Length == 0) {throw ex;
					} else {
						exception = ex;
					}
				}

				if ((object)exception != null) {await this.AppendLogAsync(exception.Message);
					throw exception;
				}
			
		}
		
	}
}
