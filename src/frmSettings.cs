/*
 * Edits the program's mail-sending, SMTP, e-mail and logging settings, which are stored in a
 * registry key chosen from the UI mode and the first command-line argument. Load fills the
 * controls from that key and records the SMTP values as a baseline. OK runs ValidateData, writes
 * every control back, calls Program.ReadSettings and closes. Saving is refused while the SMTP
 * fields differ from the baseline. A successful test e-mail (btnSendTestEmail_Click, then
 * EMailSendingCompleted) moves the baseline, and a 25-second timer (StopSMTPTesting) cancels a
 * test that has not reported back.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace WelroMex
{
    /// <summary>
    /// ControlBox is false, so the title bar has no close button. OK and Cancel are the buttons
    /// that close the form, and both call Program.RaiseFinishingEvent first.
    /// </summary>
    public class frmSettings : Form
    {
		#region Designer fields
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TabControl tabSettings;
		private System.Windows.Forms.TabPage tpSMTP;
		/// <summary>
		/// Retype box. Its text must equal txtSMTPPassword1 exactly before a test send or a save,
		/// and Load copies the decoded password into both boxes.
		/// </summary>
		private System.Windows.Forms.TextBox txtSMTPPassword2;
		private System.Windows.Forms.Label lblPassword2;
		private System.Windows.Forms.TextBox txtSMTPServer;
		private System.Windows.Forms.TextBox txtSMTPPassword1;
		private System.Windows.Forms.Label lblPassword1;
		private System.Windows.Forms.TextBox txtSMTPUserName;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.TextBox txtSMTPPort;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.TabPage tpEmail;
		private System.Windows.Forms.TextBox txtEmailBcc;
		private System.Windows.Forms.Label lblBcc;
		private System.Windows.Forms.TextBox txtEmailCc;
		private System.Windows.Forms.Label lblCc;
		private System.Windows.Forms.TextBox txtEmailBody;
		private System.Windows.Forms.TextBox txtEmailSubject;
		private System.Windows.Forms.TextBox txtEmailTo;
		private System.Windows.Forms.Label lblBody;
		private System.Windows.Forms.Label lblSubject;
		private System.Windows.Forms.Label lblTo;
		private System.Windows.Forms.CheckBox chkEmailSendSilently;
		private System.Windows.Forms.Button btnSendTestEmail;
		private System.Windows.Forms.CheckBox chkSMTPEnableSSL;
		/// <summary>
		/// Hidden by default. It is shown while a test e-mail is pending and hidden again by the
		/// completion, failure or timeout paths.
		/// </summary>
		private System.Windows.Forms.PictureBox picProgress;
		private System.Windows.Forms.TabPage tpLogging;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtLoggingDirectory;
		private System.Windows.Forms.CheckBox chkLoggingEnabled;
		private System.Windows.Forms.Button btnLoggingDirBrowse;
		private System.Windows.Forms.Label lblEmailSender;
		private System.Windows.Forms.TextBox txtEmailSender;
		private System.Windows.Forms.TabPage tpGeneral;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rbUseSMTPClient;
		private System.Windows.Forms.RadioButton rbUseMAPIClient;
		#endregion

        /// <summary>
        /// Set by txtSMTPPort_KeyDown for the key just pressed and read by txtSMTPPort_KeyPress,
        /// which Windows Forms raises after KeyDown for the same key.
        /// </summary>
        bool bNumberKey = false;

        /// <summary>
        /// Holds the pending test message so StopSMTPTesting can cancel it. It is replaced on each
        /// test send and set to null when the completion event arrives.
        /// </summary>
        EMail m_email;
		/// <summary>
		/// Created only after SendMail returns true. Either EMailSendingCompleted or
		/// StopSMTPTesting disposes it.
		/// </summary>
		private Timer m_Timer;

		/// <summary>
		/// SMTP baseline. Load sets it, a successful test e-mail replaces it, and ValidateData
		/// refuses to save while any SMTP control differs from it.
		/// </summary>
		string m_szSMTPServerOriginal;
		string m_szSMTPPortOriginal;
		string m_szSMTPUserNameOriginal;
		string m_szSMTPUserPWDOriginal;
		bool m_bSMTPSSLEnblOriginal;

		#region Override
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container is disposed only on an explicit Dispose call, not from a finalizer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the controls of the form.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSettings));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.tabSettings = new System.Windows.Forms.TabControl();
			this.tpGeneral = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rbUseSMTPClient = new System.Windows.Forms.RadioButton();
			this.rbUseMAPIClient = new System.Windows.Forms.RadioButton();
			this.tpSMTP = new System.Windows.Forms.TabPage();
			this.picProgress = new System.Windows.Forms.PictureBox();
			this.chkSMTPEnableSSL = new System.Windows.Forms.CheckBox();
			this.btnSendTestEmail = new System.Windows.Forms.Button();
			this.txtSMTPPassword2 = new System.Windows.Forms.TextBox();
			this.lblPassword2 = new System.Windows.Forms.Label();
			this.txtSMTPServer = new System.Windows.Forms.TextBox();
			this.txtSMTPPassword1 = new System.Windows.Forms.TextBox();
			this.lblPassword1 = new System.Windows.Forms.Label();
			this.txtSMTPUserName = new System.Windows.Forms.TextBox();
			this.lblUserName = new System.Windows.Forms.Label();
			this.txtSMTPPort = new System.Windows.Forms.TextBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.lblServer = new System.Windows.Forms.Label();
			this.tpEmail = new System.Windows.Forms.TabPage();
			this.lblEmailSender = new System.Windows.Forms.Label();
			this.txtEmailSender = new System.Windows.Forms.TextBox();
			this.chkEmailSendSilently = new System.Windows.Forms.CheckBox();
			this.txtEmailBcc = new System.Windows.Forms.TextBox();
			this.lblBcc = new System.Windows.Forms.Label();
			this.txtEmailCc = new System.Windows.Forms.TextBox();
			this.lblCc = new System.Windows.Forms.Label();
			this.txtEmailBody = new System.Windows.Forms.TextBox();
			this.txtEmailSubject = new System.Windows.Forms.TextBox();
			this.txtEmailTo = new System.Windows.Forms.TextBox();
			this.lblBody = new System.Windows.Forms.Label();
			this.lblSubject = new System.Windows.Forms.Label();
			this.lblTo = new System.Windows.Forms.Label();
			this.tpLogging = new System.Windows.Forms.TabPage();
			this.btnLoggingDirBrowse = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txtLoggingDirectory = new System.Windows.Forms.TextBox();
			this.chkLoggingEnabled = new System.Windows.Forms.CheckBox();
			this.tabSettings.SuspendLayout();
			this.tpGeneral.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tpSMTP.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picProgress)).BeginInit();
			this.tpEmail.SuspendLayout();
			this.tpLogging.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(307, 290);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(226, 290);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// tabSettings
			// 
			this.tabSettings.Controls.Add(this.tpGeneral);
			this.tabSettings.Controls.Add(this.tpSMTP);
			this.tabSettings.Controls.Add(this.tpEmail);
			this.tabSettings.Controls.Add(this.tpLogging);
			this.tabSettings.Location = new System.Drawing.Point(12, 12);
			this.tabSettings.Name = "tabSettings";
			this.tabSettings.SelectedIndex = 0;
			this.tabSettings.Size = new System.Drawing.Size(374, 272);
			this.tabSettings.TabIndex = 0;
			this.tabSettings.SelectedIndexChanged += new System.EventHandler(this.tabSettings_SelectedIndexChanged);
			// 
			// tpGeneral
			// 
			this.tpGeneral.Controls.Add(this.groupBox1);
			this.tpGeneral.Location = new System.Drawing.Point(4, 22);
			this.tpGeneral.Name = "tpGeneral";
			this.tpGeneral.Padding = new System.Windows.Forms.Padding(3);
			this.tpGeneral.Size = new System.Drawing.Size(366, 246);
			this.tpGeneral.TabIndex = 3;
			this.tpGeneral.Text = "General";
			this.tpGeneral.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rbUseSMTPClient);
			this.groupBox1.Controls.Add(this.rbUseMAPIClient);
			this.groupBox1.Location = new System.Drawing.Point(31, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(305, 94);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "E-mail sender client";
			// 
			// rbUseSMTPClient
			// 
			this.rbUseSMTPClient.AutoSize = true;
			this.rbUseSMTPClient.Location = new System.Drawing.Point(31, 54);
			this.rbUseSMTPClient.Name = "rbUseSMTPClient";
			this.rbUseSMTPClient.Size = new System.Drawing.Size(105, 17);
			this.rbUseSMTPClient.TabIndex = 1;
			this.rbUseSMTPClient.TabStop = true;
			this.rbUseSMTPClient.Text = "Use SMTP client";
			this.rbUseSMTPClient.UseVisualStyleBackColor = true;
			// 
			// rbUseMAPIClient
			// 
			this.rbUseMAPIClient.AutoSize = true;
			this.rbUseMAPIClient.Location = new System.Drawing.Point(31, 31);
			this.rbUseMAPIClient.Name = "rbUseMAPIClient";
			this.rbUseMAPIClient.Size = new System.Drawing.Size(128, 17);
			this.rbUseMAPIClient.TabIndex = 0;
			this.rbUseMAPIClient.TabStop = true;
			this.rbUseMAPIClient.Text = "Use default mail client";
			this.rbUseMAPIClient.UseVisualStyleBackColor = true;
			// 
			// tpSMTP
			// 
			this.tpSMTP.Controls.Add(this.picProgress);
			this.tpSMTP.Controls.Add(this.chkSMTPEnableSSL);
			this.tpSMTP.Controls.Add(this.btnSendTestEmail);
			this.tpSMTP.Controls.Add(this.txtSMTPPassword2);
			this.tpSMTP.Controls.Add(this.lblPassword2);
			this.tpSMTP.Controls.Add(this.txtSMTPServer);
			this.tpSMTP.Controls.Add(this.txtSMTPPassword1);
			this.tpSMTP.Controls.Add(this.lblPassword1);
			this.tpSMTP.Controls.Add(this.txtSMTPUserName);
			this.tpSMTP.Controls.Add(this.lblUserName);
			this.tpSMTP.Controls.Add(this.txtSMTPPort);
			this.tpSMTP.Controls.Add(this.lblPort);
			this.tpSMTP.Controls.Add(this.lblServer);
			this.tpSMTP.Location = new System.Drawing.Point(4, 22);
			this.tpSMTP.Name = "tpSMTP";
			this.tpSMTP.Padding = new System.Windows.Forms.Padding(3);
			this.tpSMTP.Size = new System.Drawing.Size(366, 246);
			this.tpSMTP.TabIndex = 0;
			this.tpSMTP.Text = "SMTP settings";
			this.tpSMTP.UseVisualStyleBackColor = true;
			// 
			// picProgress
			// 
			this.picProgress.Image = ((System.Drawing.Image)(resources.GetObject("picProgress.Image")));
			this.picProgress.Location = new System.Drawing.Point(87, 197);
			this.picProgress.Name = "picProgress";
			this.picProgress.Size = new System.Drawing.Size(30, 30);
			this.picProgress.TabIndex = 38;
			this.picProgress.TabStop = false;
			this.picProgress.Visible = false;
			// 
			// chkSMTPEnableSSL
			// 
			this.chkSMTPEnableSSL.AutoSize = true;
			this.chkSMTPEnableSSL.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkSMTPEnableSSL.Location = new System.Drawing.Point(74, 155);
			this.chkSMTPEnableSSL.Name = "chkSMTPEnableSSL";
			this.chkSMTPEnableSSL.Size = new System.Drawing.Size(88, 17);
			this.chkSMTPEnableSSL.TabIndex = 10;
			this.chkSMTPEnableSSL.Text = "Enable SSL: ";
			this.chkSMTPEnableSSL.UseVisualStyleBackColor = true;
			// 
			// btnSendTestEmail
			// 
			this.btnSendTestEmail.Location = new System.Drawing.Point(126, 201);
			this.btnSendTestEmail.Name = "btnSendTestEmail";
			this.btnSendTestEmail.Size = new System.Drawing.Size(126, 23);
			this.btnSendTestEmail.TabIndex = 11;
			this.btnSendTestEmail.Text = "Send test e-mail";
			this.btnSendTestEmail.UseVisualStyleBackColor = true;
			this.btnSendTestEmail.Click += new System.EventHandler(this.btnSendTestEmail_Click);
			// 
			// txtSMTPPassword2
			// 
			this.txtSMTPPassword2.Location = new System.Drawing.Point(147, 129);
			this.txtSMTPPassword2.Name = "txtSMTPPassword2";
			this.txtSMTPPassword2.Size = new System.Drawing.Size(162, 20);
			this.txtSMTPPassword2.TabIndex = 9;
			this.txtSMTPPassword2.UseSystemPasswordChar = true;
			// 
			// lblPassword2
			// 
			this.lblPassword2.AutoSize = true;
			this.lblPassword2.Location = new System.Drawing.Point(49, 132);
			this.lblPassword2.Name = "lblPassword2";
			this.lblPassword2.Size = new System.Drawing.Size(92, 13);
			this.lblPassword2.TabIndex = 8;
			this.lblPassword2.Text = "Retype password:";
			// 
			// txtSMTPServer
			// 
			this.txtSMTPServer.Location = new System.Drawing.Point(147, 25);
			this.txtSMTPServer.Name = "txtSMTPServer";
			this.txtSMTPServer.Size = new System.Drawing.Size(201, 20);
			this.txtSMTPServer.TabIndex = 1;
			// 
			// txtSMTPPassword1
			// 
			this.txtSMTPPassword1.Location = new System.Drawing.Point(147, 103);
			this.txtSMTPPassword1.Name = "txtSMTPPassword1";
			this.txtSMTPPassword1.Size = new System.Drawing.Size(162, 20);
			this.txtSMTPPassword1.TabIndex = 7;
			this.txtSMTPPassword1.UseSystemPasswordChar = true;
			// 
			// lblPassword1
			// 
			this.lblPassword1.AutoSize = true;
			this.lblPassword1.Location = new System.Drawing.Point(85, 106);
			this.lblPassword1.Name = "lblPassword1";
			this.lblPassword1.Size = new System.Drawing.Size(56, 13);
			this.lblPassword1.TabIndex = 6;
			this.lblPassword1.Text = "Password:";
			// 
			// txtSMTPUserName
			// 
			this.txtSMTPUserName.Location = new System.Drawing.Point(147, 77);
			this.txtSMTPUserName.Name = "txtSMTPUserName";
			this.txtSMTPUserName.Size = new System.Drawing.Size(201, 20);
			this.txtSMTPUserName.TabIndex = 5;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(13, 80);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(128, 13);
			this.lblUserName.TabIndex = 4;
			this.lblUserName.Text = "User Name (with domain):";
			// 
			// txtSMTPPort
			// 
			this.txtSMTPPort.Location = new System.Drawing.Point(147, 51);
			this.txtSMTPPort.MaxLength = 3;
			this.txtSMTPPort.Name = "txtSMTPPort";
			this.txtSMTPPort.Size = new System.Drawing.Size(37, 20);
			this.txtSMTPPort.TabIndex = 3;
			this.txtSMTPPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSMTPPort_KeyDown);
			this.txtSMTPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSMTPPort_KeyPress);
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(112, 54);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(29, 13);
			this.lblPort.TabIndex = 2;
			this.lblPort.Text = "Port:";
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(100, 28);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(41, 13);
			this.lblServer.TabIndex = 0;
			this.lblServer.Text = "Server:";
			// 
			// tpEmail
			// 
			this.tpEmail.Controls.Add(this.lblEmailSender);
			this.tpEmail.Controls.Add(this.txtEmailSender);
			this.tpEmail.Controls.Add(this.chkEmailSendSilently);
			this.tpEmail.Controls.Add(this.txtEmailBcc);
			this.tpEmail.Controls.Add(this.lblBcc);
			this.tpEmail.Controls.Add(this.txtEmailCc);
			this.tpEmail.Controls.Add(this.lblCc);
			this.tpEmail.Controls.Add(this.txtEmailBody);
			this.tpEmail.Controls.Add(this.txtEmailSubject);
			this.tpEmail.Controls.Add(this.txtEmailTo);
			this.tpEmail.Controls.Add(this.lblBody);
			this.tpEmail.Controls.Add(this.lblSubject);
			this.tpEmail.Controls.Add(this.lblTo);
			this.tpEmail.Location = new System.Drawing.Point(4, 22);
			this.tpEmail.Name = "tpEmail";
			this.tpEmail.Padding = new System.Windows.Forms.Padding(3);
			this.tpEmail.Size = new System.Drawing.Size(366, 246);
			this.tpEmail.TabIndex = 1;
			this.tpEmail.Text = "E-mail settings";
			this.tpEmail.UseVisualStyleBackColor = true;
			// 
			// lblEmailSender
			// 
			this.lblEmailSender.AutoSize = true;
			this.lblEmailSender.Location = new System.Drawing.Point(13, 36);
			this.lblEmailSender.Name = "lblEmailSender";
			this.lblEmailSender.Size = new System.Drawing.Size(73, 13);
			this.lblEmailSender.TabIndex = 1;
			this.lblEmailSender.Text = "Sender name:";
			// 
			// txtEmailSender
			// 
			this.txtEmailSender.Location = new System.Drawing.Point(92, 33);
			this.txtEmailSender.Name = "txtEmailSender";
			this.txtEmailSender.Size = new System.Drawing.Size(255, 20);
			this.txtEmailSender.TabIndex = 2;
			// 
			// chkEmailSendSilently
			// 
			this.chkEmailSendSilently.AutoSize = true;
			this.chkEmailSendSilently.Location = new System.Drawing.Point(10, 10);
			this.chkEmailSendSilently.Name = "chkEmailSendSilently";
			this.chkEmailSendSilently.Size = new System.Drawing.Size(120, 17);
			this.chkEmailSendSilently.TabIndex = 0;
			this.chkEmailSendSilently.Text = "Send e-mails silently";
			this.chkEmailSendSilently.UseVisualStyleBackColor = true;
			this.chkEmailSendSilently.CheckedChanged += new System.EventHandler(this.chkSilent_CheckedChanged);
			// 
			// txtEmailBcc
			// 
			this.txtEmailBcc.Location = new System.Drawing.Point(92, 111);
			this.txtEmailBcc.Name = "txtEmailBcc";
			this.txtEmailBcc.Size = new System.Drawing.Size(255, 20);
			this.txtEmailBcc.TabIndex = 8;
			// 
			// lblBcc
			// 
			this.lblBcc.AutoSize = true;
			this.lblBcc.Location = new System.Drawing.Point(57, 114);
			this.lblBcc.Name = "lblBcc";
			this.lblBcc.Size = new System.Drawing.Size(29, 13);
			this.lblBcc.TabIndex = 7;
			this.lblBcc.Text = "Bcc:";
			// 
			// txtEmailCc
			// 
			this.txtEmailCc.Location = new System.Drawing.Point(92, 85);
			this.txtEmailCc.Name = "txtEmailCc";
			this.txtEmailCc.Size = new System.Drawing.Size(255, 20);
			this.txtEmailCc.TabIndex = 6;
			// 
			// lblCc
			// 
			this.lblCc.AutoSize = true;
			this.lblCc.Location = new System.Drawing.Point(63, 88);
			this.lblCc.Name = "lblCc";
			this.lblCc.Size = new System.Drawing.Size(23, 13);
			this.lblCc.TabIndex = 5;
			this.lblCc.Text = "Cc:";
			// 
			// txtEmailBody
			// 
			this.txtEmailBody.Location = new System.Drawing.Point(92, 164);
			this.txtEmailBody.Multiline = true;
			this.txtEmailBody.Name = "txtEmailBody";
			this.txtEmailBody.Size = new System.Drawing.Size(255, 64);
			this.txtEmailBody.TabIndex = 12;
			// 
			// txtEmailSubject
			// 
			this.txtEmailSubject.Location = new System.Drawing.Point(92, 138);
			this.txtEmailSubject.Name = "txtEmailSubject";
			this.txtEmailSubject.Size = new System.Drawing.Size(255, 20);
			this.txtEmailSubject.TabIndex = 10;
			// 
			// txtEmailTo
			// 
			this.txtEmailTo.Location = new System.Drawing.Point(92, 59);
			this.txtEmailTo.Name = "txtEmailTo";
			this.txtEmailTo.Size = new System.Drawing.Size(255, 20);
			this.txtEmailTo.TabIndex = 4;
			// 
			// lblBody
			// 
			this.lblBody.AutoSize = true;
			this.lblBody.Location = new System.Drawing.Point(52, 167);
			this.lblBody.Name = "lblBody";
			this.lblBody.Size = new System.Drawing.Size(34, 13);
			this.lblBody.TabIndex = 11;
			this.lblBody.Text = "Body:";
			// 
			// lblSubject
			// 
			this.lblSubject.AutoSize = true;
			this.lblSubject.Location = new System.Drawing.Point(40, 141);
			this.lblSubject.Name = "lblSubject";
			this.lblSubject.Size = new System.Drawing.Size(46, 13);
			this.lblSubject.TabIndex = 9;
			this.lblSubject.Text = "Subject:";
			// 
			// lblTo
			// 
			this.lblTo.AutoSize = true;
			this.lblTo.Location = new System.Drawing.Point(63, 62);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new System.Drawing.Size(23, 13);
			this.lblTo.TabIndex = 3;
			this.lblTo.Text = "To:";
			// 
			// tpLogging
			// 
			this.tpLogging.Controls.Add(this.btnLoggingDirBrowse);
			this.tpLogging.Controls.Add(this.label1);
			this.tpLogging.Controls.Add(this.txtLoggingDirectory);
			this.tpLogging.Controls.Add(this.chkLoggingEnabled);
			this.tpLogging.Location = new System.Drawing.Point(4, 22);
			this.tpLogging.Name = "tpLogging";
			this.tpLogging.Padding = new System.Windows.Forms.Padding(3);
			this.tpLogging.Size = new System.Drawing.Size(366, 246);
			this.tpLogging.TabIndex = 2;
			this.tpLogging.Text = "Logging settings";
			this.tpLogging.UseVisualStyleBackColor = true;
			// 
			// btnLoggingDirBrowse
			// 
			this.btnLoggingDirBrowse.Location = new System.Drawing.Point(295, 88);
			this.btnLoggingDirBrowse.Name = "btnLoggingDirBrowse";
			this.btnLoggingDirBrowse.Size = new System.Drawing.Size(24, 22);
			this.btnLoggingDirBrowse.TabIndex = 3;
			this.btnLoggingDirBrowse.Text = "...";
			this.btnLoggingDirBrowse.UseVisualStyleBackColor = true;
			this.btnLoggingDirBrowse.Click += new System.EventHandler(this.btnLoggingDirBrowse_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(47, 73);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(91, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Logging directory:";
			// 
			// txtLoggingDirectory
			// 
			this.txtLoggingDirectory.Location = new System.Drawing.Point(50, 89);
			this.txtLoggingDirectory.MaxLength = 255;
			this.txtLoggingDirectory.Name = "txtLoggingDirectory";
			this.txtLoggingDirectory.Size = new System.Drawing.Size(245, 20);
			this.txtLoggingDirectory.TabIndex = 1;
			// 
			// chkLoggingEnabled
			// 
			this.chkLoggingEnabled.AutoSize = true;
			this.chkLoggingEnabled.Location = new System.Drawing.Point(50, 41);
			this.chkLoggingEnabled.Name = "chkLoggingEnabled";
			this.chkLoggingEnabled.Size = new System.Drawing.Size(96, 17);
			this.chkLoggingEnabled.TabIndex = 0;
			this.chkLoggingEnabled.Text = "Enable logging";
			this.chkLoggingEnabled.UseVisualStyleBackColor = true;
			// 
			// frmSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(397, 325);
			this.ControlBox = false;
			this.Controls.Add(this.tabSettings);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.frmSettings_Load);
			this.tabSettings.ResumeLayout(false);
			this.tpGeneral.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tpSMTP.ResumeLayout(false);
			this.tpSMTP.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picProgress)).EndInit();
			this.tpEmail.ResumeLayout(false);
			this.tpEmail.PerformLayout();
			this.tpLogging.ResumeLayout(false);
			this.tpLogging.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region Event functions
		/// <summary>
		/// Creates the form.
		/// </summary>
		public frmSettings()
		{
			InitializeComponent();
			// Applies the enabled state for the checkbox's initial unchecked value. Load later
			// sets Checked, and CheckedChanged re-runs this if the value changes.
			SilentSettingChanged();
		}

		/// <summary>
		/// Function that executes when the cancel button is pressed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(System.Object sender, System.EventArgs e)
		{
			// Raised before Close, as in btnOK_Click, so the finishing event fires while the form
			// still exists.
			Program.RaiseFinishingEvent();
			this.Close();
		}

		/// <summary>
		/// Function that executes when OK is pressed.
		/// It writes the settings into Registry.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, EventArgs e)
		{
			// ValidateData shows its own message and selects the relevant tab. Returning here
			// keeps the dialog open with nothing written.
			if(!ValidateData())
				return;

			// The key is resolved the same way as in frmSettings_Load; the two must stay in step,
			// or values would be read from one key and written to another.
			RegistryHandler rh = new RegistryHandler();

			if(Program.UIMode == Program.UIModes.Sending_Mail)
			{
				// Element 0 of GetCommandLineArgs is the program path, so index 1 is the first
				// user argument; with no argument the indexing throws.
				rh.KeyName = Environment.GetCommandLineArgs()[1];
				// Two steps: the argument's key is read for its Settings value, and that value
				// becomes the base path. For example, argument K with Settings value S gives the
				// key S\ followed by RegistryNames[1].
				rh.KeyName = rh.GetValue(RegistryHandler.RegistryNameIDs.Settings) + @"\" + RegistryHandler.RegistryNames[1];
			}
			if(Program.UIMode == Program.UIModes.Sending_Mail_BrowserPlugin)
			{
                // In this mode and in Access_Settings the argument itself is the base path, with
                // no indirection.
                rh.KeyName = Environment.GetCommandLineArgs()[1] + @"\" + RegistryHandler.RegistryNames[1];
			}
			if(Program.UIMode == Program.UIModes.Access_Settings)
			{
                rh.KeyName = Environment.GetCommandLineArgs()[1] + @"\" + RegistryHandler.RegistryNames[1];
			}

			// The two radio buttons share groupBox1, so at most one is checked. If Load found a
			// stored value matching neither, both stay unchecked and no SenderClient value is
			// written.
			if(rbUseMAPIClient.Checked)
				rh.SetValue(RegistryHandler.RegistryNameIDs.SenderClient, Convert.ToString((int)Program.SenderClients.MAPI));
			if(rbUseSMTPClient.Checked)
				rh.SetValue(RegistryHandler.RegistryNameIDs.SenderClient, Convert.ToString((int)Program.SenderClients.SMTP));

			rh.SetValue(RegistryHandler.RegistryNameIDs.SMTPServer, txtSMTPServer.Text);
			// The port is stored as the text typed, not as a number.
			rh.SetValue(RegistryHandler.RegistryNameIDs.SMTPPort, txtSMTPPort.Text);
			rh.SetValue(RegistryHandler.RegistryNameIDs.SMTPUserName, txtSMTPUserName.Text);
			// The password is converted by Common.StringToHex and then reordered by
			// Common.ShuffleChars. Load applies ShuffleChars first and HexToString second, undoing
			// these steps in reverse order. It is written even when the MAPI client is chosen.
			string szSMTPPass = Common.StringToHex(txtSMTPPassword1.Text);
			szSMTPPass = Common.ShuffleChars(szSMTPPass);
			rh.SetValue(RegistryHandler.RegistryNameIDs.SMTPPassword, szSMTPPass);
			// Flags are stored as "Yes" or "No". Load treats only the exact string "Yes" as
			// checked.
			rh.SetValue(RegistryHandler.RegistryNameIDs.SMTPEnableSSL, chkSMTPEnableSSL.Checked ? "Yes" : "No");


			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailSendSilently, chkEmailSendSilently.Checked ? "Yes" : "No");
			// The e-mail fields are written even when silent sending is off and the boxes are
			// disabled, so their text is kept.
			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailSender, txtEmailSender.Text);

			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailTo, txtEmailTo.Text);
			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailCc, txtEmailCc.Text);
			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailBcc, txtEmailBcc.Text);

			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailSubject, txtEmailSubject.Text);
			rh.SetValue(RegistryHandler.RegistryNameIDs.EmailBody, txtEmailBody.Text);

			rh.SetValue(RegistryHandler.RegistryNameIDs.LoggingEnabled, chkLoggingEnabled.Checked ? "Yes" : "No");
			rh.SetValue(RegistryHandler.RegistryNameIDs.LoggingDirectory, txtLoggingDirectory.Text);
			rh = null;

			// Runs after all values are written, so Program.ReadSettings sees the new ones.
			Program.ReadSettings();
			Program.RaiseFinishingEvent();
			this.Close();
		}

		/// <summary>
		/// Enables/disables text boxes from Email settings pane
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void chkSilent_CheckedChanged(object sender, EventArgs e)
		{
			SilentSettingChanged();
		}

		/// <summary>
		/// Enables/disables text boxes from Email settings pane
		/// </summary>
		private void SilentSettingChanged()
		{
			// Every label and text box on the e-mail page follows the checkbox. Disabling only
			// greys them out; their text remains and is still saved.
			lblEmailSender.Enabled = chkEmailSendSilently.Checked;
			lblTo.Enabled = chkEmailSendSilently.Checked;
			lblCc.Enabled = chkEmailSendSilently.Checked;
			lblBcc.Enabled = chkEmailSendSilently.Checked;
			lblSubject.Enabled = chkEmailSendSilently.Checked;
			lblBody.Enabled = chkEmailSendSilently.Checked;

			txtEmailSender.Enabled = chkEmailSendSilently.Checked;
			txtEmailTo.Enabled = chkEmailSendSilently.Checked;
			txtEmailCc.Enabled = chkEmailSendSilently.Checked;
			txtEmailBcc.Enabled = chkEmailSendSilently.Checked;
			txtEmailSubject.Enabled = chkEmailSendSilently.Checked;
			txtEmailBody.Enabled = chkEmailSendSilently.Checked;
		}

		/// <summary>
		/// Fills every control from the registry. This happens after the constructor, so the
		/// constructor's SilentSettingChanged call saw the designer defaults.
		/// </summary>
		private void frmSettings_Load(object sender, System.EventArgs e)
		{
			// Key resolution mirrors btnOK_Click; see the comments there for the three modes.
			RegistryHandler rh = new RegistryHandler();
			if(Program.UIMode == Program.UIModes.Sending_Mail)
			{
				rh.KeyName = Environment.GetCommandLineArgs()[1];
				rh.KeyName = rh.GetValue(RegistryHandler.RegistryNameIDs.Settings) + @"\" + RegistryHandler.RegistryNames[1];
			}
			if(Program.UIMode == Program.UIModes.Sending_Mail_BrowserPlugin)
			{
                rh.KeyName = Environment.GetCommandLineArgs()[1] + @"\" + RegistryHandler.RegistryNames[1];
			}
			if(Program.UIMode == Program.UIModes.Access_Settings)
			{
                rh.KeyName = Environment.GetCommandLineArgs()[1] + @"\" + RegistryHandler.RegistryNames[1];
			}

			// Each radio button is set by comparing the stored number with its enum value. A
			// number matching neither leaves both unchecked.
			rbUseMAPIClient.Checked = Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SenderClient)) == (int)Program.SenderClients.MAPI;
			rbUseSMTPClient.Checked = Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SenderClient)) == (int)Program.SenderClients.SMTP;

			txtSMTPServer.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPServer);
			txtSMTPPort.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPPort);
			txtSMTPUserName.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPUserName);
			string szSMTPPass = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPPassword);
			// Reverses btnOK_Click's encoding: ShuffleChars first, then HexToString.
			szSMTPPass = Common.ShuffleChars(szSMTPPass);
			txtSMTPPassword1.Text = Common.HexToString(szSMTPPass); // SMTP password
			// The retype box gets the same text, so the password-match check passes until the user
			// edits one of the boxes.
			txtSMTPPassword2.Text = txtSMTPPassword1.Text;
			chkSMTPEnableSSL.Checked = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPEnableSSL) == "Yes";

			// Changing Checked here raises CheckedChanged, which enables or disables the e-mail
			// fields to match the stored value.
			chkEmailSendSilently.Checked = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailSendSilently) == "Yes";
			txtEmailSender.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailSender);

			txtEmailTo.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailTo);
			txtEmailCc.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailCc);
			txtEmailBcc.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailBcc);

			txtEmailSubject.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailSubject);
			txtEmailBody.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.EmailBody);

			chkLoggingEnabled.Checked = rh.GetValue(RegistryHandler.RegistryNameIDs.LoggingEnabled) == "Yes";
			txtLoggingDirectory.Text = rh.GetValue(RegistryHandler.RegistryNameIDs.LoggingDirectory);

			// Save original SMTP settings
			m_szSMTPServerOriginal = txtSMTPServer.Text;
			// Taken from the controls after they are filled, so the password baseline is the
			// decoded text and the port baseline is the raw stored string.
			m_szSMTPPortOriginal = txtSMTPPort.Text;
			m_szSMTPUserNameOriginal = txtSMTPUserName.Text;
			m_szSMTPUserPWDOriginal = txtSMTPPassword1.Text;
			m_bSMTPSSLEnblOriginal = chkSMTPEnableSSL.Checked;

			rh = null;
		}

		/// <summary>
		/// Send a test e-mail
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSendTestEmail_Click(System.Object sender, System.EventArgs e)
		{
			// Sender server needed
			if(this.txtSMTPServer.Text.Trim() == "")
			{
				// TabPages is indexed by the page's Name property, so the string must match the
				// designer name "tpSMTP".
				tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
				MessageBox.Show(@"SMTP server needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// Sender port needed
			if(this.txtSMTPPort.Text.Trim() == "" || Convert.ToInt16(this.txtSMTPPort.Text) == 0)
			{
				tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
				MessageBox.Show(@"SMTP port needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// SMTP user name needed
			if(this.txtSMTPUserName.Text.Trim() == "")
			{
				tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
				MessageBox.Show(@"Username needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// SMTP password needed
			if(this.txtSMTPPassword1.Text.Trim() == "")
			{
				tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
				MessageBox.Show(@"Password needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// Compared exactly, without Trim, so the two entries must match character for
			// character.
			if(this.txtSMTPPassword1.Text != this.txtSMTPPassword2.Text)
			{
				tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
				MessageBox.Show(@"The password and the confirmation password do not match!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// Sender e-mail address should be valid.
			if (!Common.ValidateEmailAddresses(txtSMTPUserName.Text, true, true))
			{
				// Unlike the checks above, this branch shows no message box of its own.
				tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
				return;
			}

			m_email = new EMail();
			// Subscribed before SendMail so the completion event is not missed.
			m_email.EMailSent += new DelegateEMailSent(EMailSendingCompleted);

			// Set e-mail data
			m_email.SMTPServer = this.txtSMTPServer.Text;
			m_email.SMTPPort = Convert.ToInt32(this.txtSMTPPort.Text);
			m_email.SMTPUserName = this.txtSMTPUserName.Text;
			m_email.SMTPPassword = this.txtSMTPPassword1.Text;
			m_email.SMTPEnableSSL = chkSMTPEnableSSL.Checked;
			m_email.FromName = this.txtEmailSender.Text;
			// The SMTP user name serves as the sender address, and the test goes to that same
			// address under the sender name, so it is sent to the account itself.
			m_email.FromAddress = this.txtSMTPUserName.Text;
			m_email.AddTo(m_email.FromAddress, m_email.FromName);
			m_email.Subject = "Test e-mail";
			m_email.Body = "Test e-mail body text.";

			picProgress.Visible = true;
			picProgress.Show();
			btnSendTestEmail.Text = "Sending test e-mail...";
			btnSendTestEmail.Enabled = false;
			btnOK.Enabled = false;
			btnCancel.Enabled = false;
			// Forces a repaint so the progress picture and disabled buttons appear before SendMail
			// runs on this thread.
			this.Refresh();

			// False means the send did not start. The UI is restored at once, and LastError is
			// logged and shown. True means the outcome arrives later through EMailSent.
			if (!m_email.SendMail())
			{
				picProgress.Visible = false;
				btnSendTestEmail.Text = "Send test e-mail";
				btnSendTestEmail.Enabled = true;
				btnOK.Enabled = true;
				btnCancel.Enabled = true;

				string szErrorMessage = "Test e-mail sending error: " + m_email.LastError;

				Common.WriteLog(szErrorMessage);

				MessageBox.Show(szErrorMessage, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			m_Timer = new Timer();
			m_Timer.Tick += new System.EventHandler(StopSMTPTesting);
			// 25000 ms is 25 seconds. If EMailSendingCompleted has not run by then,
			// StopSMTPTesting cancels the send.
			m_Timer.Interval = 25000;   // ms
			m_Timer.Start();
		}

        /// <summary>
        /// The mail-sending asynchronous task finishing event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void EMailSendingCompleted(object sender, EMailSendingEventArgs args)
		{
			picProgress.Visible = false;
			btnSendTestEmail.Text = "Send test e-mail";
			btnSendTestEmail.Enabled = true;
			btnOK.Enabled = true;
			btnCancel.Enabled = true;

			// Disposing the timer stops its Tick, so StopSMTPTesting does not also run for a send
			// that completed.
			m_Timer.Dispose();

			// A cancelled send returns with no message; the timeout path shows its own.
			if(args.GetEventArgs.Cancelled)
				return;

			string szMessage;
			string szErrorText = "";

			if (args.GetEventArgs.Error != null)
			{
				szErrorText = args.GetEventArgs.Error.Message;

				int nIndex = szErrorText.IndexOf("The server response was:");
				// Keeps only the text before the server's reply. For example, "Failure sending
				// mail. The server response was: x" becomes "Failure sending mail. ". An index of
				// 0 or -1 leaves the message whole.
				if(nIndex > 0)
					szErrorText = szErrorText.Substring(0, nIndex);
			}

			if(args.GetEventArgs.Error == null)
			{
				szMessage = "Test e-mail has been sent.";

				// After the test e-mail has been sent, the current SMTP settings became original ones
				m_szSMTPServerOriginal = txtSMTPServer.Text;
				m_szSMTPPortOriginal = txtSMTPPort.Text;
				m_szSMTPUserNameOriginal = txtSMTPUserName.Text;
				m_szSMTPUserPWDOriginal = txtSMTPPassword1.Text;
				m_bSMTPSSLEnblOriginal = chkSMTPEnableSSL.Checked;
			}
			else
				szMessage = @"Test e-mail sending error: " + szErrorText;

			Common.WriteLog(szMessage);

			MessageBox.Show(szMessage, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

			// Drops the reference; the next test creates a new EMail.
			m_email = null;
		}

		/// <summary>
		/// Tests if the settings are complete and valid
		/// </summary>
		/// <returns></returns>
		private bool ValidateData()
		{
            // The SMTP checks, including the baseline check, apply only when the SMTP client is
            // chosen. With the MAPI client, SMTP fields are saved unchecked.
            if (rbUseSMTPClient.Checked)
            {
                // Sender server needed
                if (this.txtSMTPServer.Text.Trim() == "")
                {
                    // rbUseSMTPClient is checked here, so tabSettings_SelectedIndexChanged allows
                    // this switch.
                    tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
                    MessageBox.Show(@"SMTP server needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // Sender port needed
                if (this.txtSMTPPort.Text.Trim() == "" || Convert.ToInt16(this.txtSMTPPort.Text) == 0)
                {
                    tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
                    MessageBox.Show(@"SMTP port needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // SMTP user name needed
                if (this.txtSMTPUserName.Text.Trim() == "")
                {
                    tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
                    MessageBox.Show(@"Username needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // SMTP password needed
                if (this.txtSMTPPassword1.Text.Trim() == "")
                {
                    tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
                    MessageBox.Show(@"Password needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                if (this.txtSMTPPassword1.Text != this.txtSMTPPassword2.Text)
                {
                    tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
                    MessageBox.Show(@"The password and the confirmation password do not match!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }

                // Any change since Load or the last successful test blocks saving. For example,
                // loaded port "25" and typed "587" differ, so OK is refused until a test e-mail
                // with 587 succeeds.
                if ((m_szSMTPServerOriginal != this.txtSMTPServer.Text) ||
                    (m_szSMTPPortOriginal != this.txtSMTPPort.Text) ||
                    (m_szSMTPUserNameOriginal != this.txtSMTPUserName.Text) ||
                    (m_szSMTPUserPWDOriginal != this.txtSMTPPassword1.Text) ||
                    (m_bSMTPSSLEnblOriginal != chkSMTPEnableSSL.Checked))
                {
                    tabSettings.SelectedTab = tabSettings.TabPages["tpSMTP"];
                    MessageBox.Show(@"The SMTP settings were changed. Please send a test e-mail for checking the changes.", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }

            // Addresses are checked only when silent sending is on; otherwise the disabled boxes
            // are saved as they stand.
            if (chkEmailSendSilently.Checked)
            {
				// It is needed that the e-mail addressed be valid
                if (!Common.ValidateEmailAddresses(txtEmailTo.Text, true, false) ||
                   !Common.ValidateEmailAddresses(txtEmailCc.Text, false, false) ||
                   !Common.ValidateEmailAddresses(txtEmailBcc.Text, false, false))
                {
                    // No message is shown here; only the e-mail tab is selected.
                    tabSettings.SelectedTab = tabSettings.TabPages["tpEmail"];
                    return false;
                }
            }

			// Defined a logging directory at enabled logging
			if(chkLoggingEnabled.Checked && txtLoggingDirectory.Text == "")
			{
				// Only an empty box is refused. The text is not checked further here.
				tabSettings.SelectedTab = tabSettings.TabPages["tpLogging"];
				MessageBox.Show(@"Invalid logging directory!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Browse a directory
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnLoggingDirBrowse_Click(object sender, System.EventArgs e)
		{
			string szFolder = txtLoggingDirectory.Text;
			// The current text is passed as the starting folder. The box changes only when
			// BrowseDirectory returns true, so cancelling the dialog keeps the old path.
			if(Common.BrowseDirectory(ref szFolder))
			{
				txtLoggingDirectory.Text = szFolder;
			}
		}

		/// <summary>
		/// Enables the User to enter only numbers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void txtSMTPPort_KeyPress(object sender, KeyPressEventArgs e)
		{
			// A digit key held with Shift gives a symbol, so the character itself is checked too
			if(bNumberKey == false || !(('0' <= e.KeyChar && e.KeyChar <= '9') || e.KeyChar == '\b'))
				e.Handled = true;
		}

		/// <summary>
		/// Marks whether the pressed key is a digit or backspace.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void txtSMTPPort_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Digit-row keys, numeric-pad keys and Backspace set the flag, and any other key
			// clears it. For example, typing "a" clears the flag, so KeyPress marks the character
			// handled and it is not entered. Delete and the arrow keys raise no KeyPress, so this
			// filter does not block them.
			if ((Keys.D0 <= e.KeyCode && e.KeyCode <= Keys.D9) ||
				(Keys.NumPad0 <= e.KeyCode && e.KeyCode <= Keys.NumPad9) ||
				(e.KeyCode == System.Windows.Forms.Keys.Back))
            {
                bNumberKey = true;
            }
			else 
				bNumberKey = false;
		}

		/// <summary>
		/// Blocks access to Settings tab for not-selected SMTP client.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tabSettings_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// With the default mail client chosen, the SMTP page cannot stay selected. Setting
			// SelectedTab re-raises this event, but that call sees tpGeneral and does nothing.
			if(rbUseMAPIClient.Checked && tabSettings.SelectedTab == tpSMTP)
			{
				tabSettings.SelectedTab = tpGeneral;
				MessageBox.Show(@"Select 'Use SMTP client' to enable settings page!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		#endregion

		/// <summary>
		/// Stops a test e-mail sending that did not finish in time.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void StopSMTPTesting(object sender, EventArgs e)
		{
			// Disposed first, because a Windows Forms timer keeps ticking every interval until
			// stopped.
			m_Timer.Dispose();
			picProgress.Visible = false;
			btnSendTestEmail.Text = "Send test e-mail";
			btnSendTestEmail.Enabled = true;
			btnOK.Enabled = true;
			btnCancel.Enabled = true;

			// Cancels the pending send on m_email. The handling in EMailSendingCompleted returns
			// quietly for a cancelled result, so only this method's message is shown.
			m_email.CancelSending();

			Common.WriteLog("Sending test e-mail was failed. Please check the SMTP settings.");

			MessageBox.Show("Sending test e-mail was failed. Please check the SMTP settings.", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	}
}
