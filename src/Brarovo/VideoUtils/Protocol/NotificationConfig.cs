/*
 * Holds the notification settings: whether errors are sent by HTTP and by email, whether camera
 * working reports are mailed, and the SMTP server, credentials, recipients, subject and per-day
 * numbers these use. Its XmlSerializer attributes keep the plain password out of the XML and write
 * a Base64 form in its place under the element name SmtpAuthPassword.
 */
using System;
using System.Text;


namespace Brarovo.VideoUtils.Protocol
{
	public class NotificationConfig
	{
		/// <summary>
		/// By default HTTP error notices are on with an empty URL, both email switches and SMTP
		/// auth are off, and each per-day and minimum-hours value is 1; SmtpPort starts at 0.
		/// </summary>
		public bool NotifyErrorByHttp { get { return notifyErrorByHttp; } set { notifyErrorByHttp = value; } }
		private bool notifyErrorByHttp = true;

		public string NotifyByHttpUrl { get { return notifyByHttpUrl; } set { notifyByHttpUrl = value; } }
		private string notifyByHttpUrl = "";

		public bool NotifyErrorByEmail { get { return notifyErrorByEmail; } set { notifyErrorByEmail = value; } }
		private bool notifyErrorByEmail = false;

		public bool NotifyCameraWorkingByEmail { get { return notifyCameraWorkingByEmail; } set { notifyCameraWorkingByEmail = value; } }
		private bool notifyCameraWorkingByEmail = false;

		public string SmtpServerUrl { get { return smtpServerUrl; } set { smtpServerUrl = value; } }
		private string smtpServerUrl;

		public bool SmtpUseAuth { get { return smtpUseAuth; } set { smtpUseAuth = value; } }
		private bool smtpUseAuth = false;

		public string SmtpAuthLogin { get { return smtpAuthLogin; } set { smtpAuthLogin = value; } }
		private string smtpAuthLogin;

		[System.Xml.Serialization.XmlIgnore]
		public string SmtpAuthPassword { get { return smtpAuthPassword; } set { smtpAuthPassword = value; } }
		private string smtpAuthPassword;

		[System.Xml.Serialization.XmlElement("SmtpAuthPassword")]
		public string SmtpAuthPasswordDecoded
		{ 
			// The getter returns the password's UTF-8 bytes in Base64, so "ab" becomes "YWI="; an
			// empty or null password returns null and writes no element.
			get 
			{ 
				if(!String.IsNullOrEmpty(smtpAuthPassword))
					return Convert.ToBase64String(Encoding.UTF8.GetBytes(smtpAuthPassword));
				return null; 
			} 
			set 
			{ 
				// The setter reverses this: an empty value gives a null password, and text that is
				// not valid Base64 makes Convert.FromBase64String throw a FormatException.
				smtpAuthPassword = String.IsNullOrEmpty(value)? null: Encoding.UTF8.GetString(Convert.FromBase64String(value));
			} 
		}

		public string EmailErrorTo { get { return emailErrorTo; } set { emailErrorTo = value; } }
		private string emailErrorTo;

		public string EmailErrorCc { get { return emailErrorCc; } set { emailErrorCc = value; } }
		private string emailErrorCc;

		public int EmailErrorByDay { get { return emailErrorByDay; } set { emailErrorByDay = value; } }
		private int emailErrorByDay = 1;

		public string EmailCameraWorkingTo { get { return emailCameraWorkingTo; } set { emailCameraWorkingTo = value; } }
		private string emailCameraWorkingTo;

		public string EmailCameraWorkingCc { get { return emailCameraWorkingCc; } set { emailCameraWorkingCc = value; } }
		private string emailCameraWorkingCc;

		public int EmailCameraWorkingByDay { get { return emailCameraWorkingByDay; } set { emailCameraWorkingByDay = value; } }
		private int emailCameraWorkingByDay = 1;

		public int EmailCameraWorkingMinHours { get { return emailCameraWorkingMinHours; } set { emailCameraWorkingMinHours = value; } }
		private int emailCameraWorkingMinHours = 1;

		public string EmailSubject { get { return emailSubject; } set { emailSubject = value; } }
		private string emailSubject;

		public int SmtpPort { get { return smtpPort; } set { smtpPort = value; } }
		private int smtpPort;

		public string EmailFrom { get { return emailFrom; } set { emailFrom = value; } }
		private string emailFrom;

	    private string notyfyRestartTo;
	    public string NotyfyRestartTo
	    {
	        get { return notyfyRestartTo; }
            set { notyfyRestartTo = value; }
	    } 

		/// <summary>
		/// Reports only the three notification switches and the SMTP server, and leaves out
		/// recipients and credentials.
		/// </summary>
		public override string ToString()
		{
			return string.Format("notifyErrorByHttp={0}, notifyErrorByEmail={1}, notifyCameraWorkingByEmail={2}, smtpServerUrl={3}", notifyErrorByHttp, notifyErrorByEmail, notifyCameraWorkingByEmail, smtpServerUrl);
		}
	}
}
