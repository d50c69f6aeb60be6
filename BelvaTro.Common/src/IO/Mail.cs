/*
 * Sends mail over SMTP. setConfiguration builds the client and its credentials, and SendMail needs
 * it to have run first. SendMail composes one message and sends it synchronously. The client,
 * credentials and last message stay in fields between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net;

namespace BelvaTro.Common.IO
{
	public class Mail
	{
		public void setConfiguration(string server, string user, string password, string porta, bool useSSL)
		{
			string MailServer = server;
			string userName = user;
			string userPassword = password;
			string port = porta;

			mailSender = new SmtpClient();
			
			credenziali = new NetworkCredential(userName, userPassword);
			
			// An empty port keeps the SmtpClient default; any other text must parse as an integer
			// or Int32.Parse throws.
			if (port != "")
				mailSender.Port = Int32.Parse(port);

			if (useSSL)
				mailSender.EnableSsl = true;
			else
				mailSender.EnableSsl = false;

			// SmtpClient.Timeout is in milliseconds, so 100000 is 100 seconds.
			mailSender.Timeout = 100000;
			mailSender.Host = MailServer;
			mailSender.UseDefaultCredentials = false;
			mailSender.Credentials = credenziali;
			mailSender.DeliveryMethod = SmtpDeliveryMethod.Network;

		}

		public bool SendMail(string from, string[] to, string subject, string body, List<Attachment> attach, string bc)
		{
			string MailFrom = from;
			
			Mymail = new MailMessage();
			Mittente = new MailAddress(MailFrom, MailFrom); //Nome ed indirizzo.

			//MaliTo destinatari
			foreach (string EmailTo in to)
				Mymail.To.Add(EmailTo); //Destinatario.

			//BCC: per ricevere una copia all'indirizzo specificato
			if (!string.IsNullOrEmpty(bc))
				Mymail.Bcc.Add(bc);

			Mymail.BodyEncoding = Encoding.UTF8;
			Mymail.From = Mittente;
			Mymail.Subject = subject;
			Mymail.Body = body;
			Mymail.Priority = MailPriority.Normal;

			//Allega file se ce ne sono.
			foreach(Attachment file in attach)
				Mymail.Attachments.Add(file);

			mailSender.Send(Mymail);

			// Returns true whenever Send returns; SMTP failures surface as exceptions, never as
			// false.
			return true;

		}

		#region Priv
		private SmtpClient mailSender;
		private MailMessage Mymail;
		private MailAddress Mittente;
		private NetworkCredential credenziali;
		#endregion
	}
}
