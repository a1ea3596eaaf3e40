/*
 * Wraps the completion result of an asynchronous mail send with the first To address of the sent
 * message, or an empty string when it had none.
 */
using System;
using System.ComponentModel;


namespace WelroMex
{
	
	public class EMailSendingEventArgs: EventArgs
	{
		private AsyncCompletedEventArgs E;		
		private string EMailAddress;

		/// <summary>
		/// Exposes the send result unchanged, so handlers can read its Error and Cancelled
		/// properties.
		/// </summary>
		public AsyncCompletedEventArgs GetEventArgs
		{
			get
			{
				return E;
			}
		}

		public string GetEMailAddress
		{
			get
			{
				return EMailAddress;
			}
		}

		public EMailSendingEventArgs(AsyncCompletedEventArgs e, string sEMailAddress)
		{
			E = e;
			EMailAddress = sEMailAddress;
		}
	}
}
