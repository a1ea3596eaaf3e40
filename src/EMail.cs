using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.ComponentModel;

namespace WelroMex
{
	/// <summary>
	/// One instance builds one message; the recipient lists and attachments accumulate across calls
	/// and are never cleared.
	/// </summary>
	class EMail
	{
		public string SMTPServer;
		public int SMTPPort;
		public string SMTPUserName;
		public string SMTPPassword;
		public bool SMTPEnableSSL;
		public string FromName;
		public string FromAddress;
		public string Subject;
		public string Body;
		public int PriorityIndex;
		public string LastError;

		//To define my delegate
		private DelegateEMailSent OnEMailSent;

		// On event EMailSending.OnComplete
		public event DelegateEMailSent EMailSent
		{
			add
			{
				OnEMailSent += value;
			}
			remove
			{
				OnEMailSent -= value;
			}
		}

		private MailMessage m_Msg;			// The EMail message
		public SmtpClient smtpClient;


		// EMail class constructor
		public EMail()
		{
			// Create the msg client
			m_Msg = new MailMessage();

			// Create the EMail client
			smtpClient = new SmtpClient();
			
		}
		
		~EMail()
		{
			m_Msg = null;
			smtpClient = null;
		}

		public bool AddTo(string sAddress)
		{
			m_Msg.To.Add(new MailAddress(sAddress, ""));
	
			return true;
		}
		
		public bool AddTo(string sAddress, string sName)
		{
			m_Msg.To.Add(new MailAddress(sAddress, sName));
	
			return true;
		}

		public bool AddCc(string sAddress)
		{
			m_Msg.CC.Add(new MailAddress(sAddress, ""));
	
			return true;
		}

		public bool AddCc(string sAddress, string sName)
		{
			m_Msg.CC.Add(new MailAddress(sAddress, sName));
	
			return true;
		}

		public bool AddBcc(string sAddress)
		{
			m_Msg.Bcc.Add(new MailAddress(sAddress, ""));

			return true;
		}

		public bool AddBcc(string sAddress, string sName)
		{
			m_Msg.Bcc.Add(new MailAddress(sAddress, sName));

			return true;
		}

		public bool AddAttachment(string sFileName)
		{
			if (Common.CheckFileExists(sFileName) == false) 
			{
				LastError = "File not found for attaching: '" + sFileName + "'";
				return false;
			}
			
			// Add file as the attachment
			try
			{
				m_Msg.Attachments.Add(new Attachment(sFileName));				
			}
			catch
			{
				LastError = "Couldn't attach file: '" + sFileName + "'";
				return false;
			}

			return true;
		}

		public bool SendMail()
		{
			try
			{							
				m_Msg.From = new MailAddress(FromAddress, FromName);				
				m_Msg.Subject = Subject;
				m_Msg.Body = Body;
				// Only the exact lowercase or uppercase "<html>" tag switches to HTML; mixed case
				// such as "<Html>" is sent as plain text.
				m_Msg.IsBodyHtml = (Body.IndexOf("<html>") != -1) || (Body.IndexOf("<HTML>") != -1);

				// PriorityIndex 1 gives Normal and 2 gives High; any other value, including 0 or
				// negative, falls back to Low.
				MailPriority iPriority = MailPriority.Low;
				if (PriorityIndex == 1) { iPriority = MailPriority.Normal; }
				if (PriorityIndex == 2) { iPriority = MailPriority.High; }
				m_Msg.Priority = iPriority;
				
				// SMTP server nastavenia
				smtpClient.Host = SMTPServer;
				smtpClient.Port = SMTPPort;

				smtpClient.EnableSsl = SMTPEnableSSL;
				smtpClient.Credentials = new NetworkCredential(SMTPUserName, SMTPPassword);
				// Timeout is in milliseconds, so 20000 means 20 seconds.
				smtpClient.Timeout = 20000;

				// Set up the method that will process the EMail notification each time an 
				// EMail is sent; it is removed first, so a repeated SendMail subscribes it only once
				smtpClient.SendCompleted -= new SendCompletedEventHandler(EMailSending_OnCompleted);
				smtpClient.SendCompleted += new SendCompletedEventHandler(EMailSending_OnCompleted);

				// Start the asynchronous send method. Pass the message as user token to get it back 
				// later on.
				smtpClient.SendAsync(m_Msg, m_Msg);

				return true;
			}
			catch (Exception E)
			{
				LastError =	E.Message;
				// Releases the attachment file handles when the send could not even start.
				m_Msg.Attachments.Dispose();
				return false;
			}
		}


		public void CancelSending()
		{
			smtpClient.SendAsyncCancel();
		}


		// Event will be raised when the asynchronous send operation completes.
		public void EMailSending_OnCompleted(object sender, AsyncCompletedEventArgs e)
		{
        
			// Get the Msg object the operation just finished with, sending it to the 
			// newsletter sender.
			MailMessage M = (MailMessage)e.UserState;
			// A message with only Cc or Bcc recipients has no To address to report
			EMailSendingEventArgs Args = new EMailSendingEventArgs(e, M.To.Count > 0 ? M.To[0].Address : "");

			M = null;
			// Attachments are freed only after completion, because the files must stay open while
			// the background send reads them.
			m_Msg.Attachments.Dispose();
				
			// Raise an event aboutEMail sending process
			OnEMailSent(this, Args);
		}
	}
}
