/*
 * Dialog that edits the e-mail data held in Program's static fields. Loading copies them into the
 * controls, while Send copies the edits back, calls Program.SendEmail and
 * Program.WaitForEndOfSending and closes only when Program.SendingOK is true.
 * Program.SendingInProgress decides whether Cancel stops a running send through
 * Program.Email.CancelSending or just closes the form.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace WelroMex
{
    public class frmSendEmail : Form
    {
		#region Designer fields
		/// <summary>
		/// InitializeComponent never assigns it, so it stays null and Dispose skips it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblSender;
		private System.Windows.Forms.TextBox txtSender;
		private System.Windows.Forms.Label lblTo;
		private System.Windows.Forms.TextBox txtTo;
		private System.Windows.Forms.Label lblCc;
		private System.Windows.Forms.TextBox txtCc;
		private System.Windows.Forms.Label lblBcc;
		private System.Windows.Forms.TextBox txtBcc;
		private System.Windows.Forms.Label lblSubject;
		private System.Windows.Forms.TextBox txtSubject;
		private System.Windows.Forms.Label lblPriority;
		private System.Windows.Forms.ComboBox cmbPriority;
		private System.Windows.Forms.Label lblAttachments;
		private System.Windows.Forms.TextBox txtAttachments;
		private System.Windows.Forms.Label lblBody;
		private System.Windows.Forms.TextBox txtBody;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Override
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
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
			this.lblSender = new System.Windows.Forms.Label();
			this.txtSender = new System.Windows.Forms.TextBox();
			this.lblTo = new System.Windows.Forms.Label();
			this.txtTo = new System.Windows.Forms.TextBox();
			this.lblCc = new System.Windows.Forms.Label();
			this.txtCc = new System.Windows.Forms.TextBox();
			this.lblBcc = new System.Windows.Forms.Label();
			this.txtBcc = new System.Windows.Forms.TextBox();
			this.lblSubject = new System.Windows.Forms.Label();
			this.txtSubject = new System.Windows.Forms.TextBox();
			this.lblPriority = new System.Windows.Forms.Label();
			this.cmbPriority = new System.Windows.Forms.ComboBox();
			this.lblAttachments = new System.Windows.Forms.Label();
			this.txtAttachments = new System.Windows.Forms.TextBox();
			this.lblBody = new System.Windows.Forms.Label();
			this.txtBody = new System.Windows.Forms.TextBox();
			this.btnSend = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblSender
			// 
			this.lblSender.AutoSize = true;
			this.lblSender.Location = new System.Drawing.Point(13, 15);
			this.lblSender.Name = "lblSender";
			this.lblSender.Size = new System.Drawing.Size(73, 13);
			this.lblSender.TabIndex = 0;
			this.lblSender.Text = "Sender name:";
			// 
			// txtSender
			// 
			this.txtSender.Location = new System.Drawing.Point(92, 12);
			this.txtSender.Name = "txtSender";
			this.txtSender.Size = new System.Drawing.Size(316, 20);
			this.txtSender.TabIndex = 1;
			// 
			// lblTo
			// 
			this.lblTo.AutoSize = true;
			this.lblTo.Location = new System.Drawing.Point(63, 41);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new System.Drawing.Size(23, 13);
			this.lblTo.TabIndex = 2;
			this.lblTo.Text = "To:";
			// 
			// txtTo
			// 
			this.txtTo.Location = new System.Drawing.Point(92, 38);
			this.txtTo.Name = "txtTo";
			this.txtTo.Size = new System.Drawing.Size(316, 20);
			this.txtTo.TabIndex = 3;
			// 
			// lblCc
			// 
			this.lblCc.AutoSize = true;
			this.lblCc.Location = new System.Drawing.Point(63, 67);
			this.lblCc.Name = "lblCc";
			this.lblCc.Size = new System.Drawing.Size(23, 13);
			this.lblCc.TabIndex = 4;
			this.lblCc.Text = "Cc:";
			// 
			// txtCc
			// 
			this.txtCc.Location = new System.Drawing.Point(92, 64);
			this.txtCc.Name = "txtCc";
			this.txtCc.Size = new System.Drawing.Size(316, 20);
			this.txtCc.TabIndex = 5;
			// 
			// lblBcc
			// 
			this.lblBcc.AutoSize = true;
			this.lblBcc.Location = new System.Drawing.Point(57, 93);
			this.lblBcc.Name = "lblBcc";
			this.lblBcc.Size = new System.Drawing.Size(29, 13);
			this.lblBcc.TabIndex = 6;
			this.lblBcc.Text = "Bcc:";
			// 
			// txtBcc
			// 
			this.txtBcc.Location = new System.Drawing.Point(92, 90);
			this.txtBcc.Name = "txtBcc";
			this.txtBcc.Size = new System.Drawing.Size(316, 20);
			this.txtBcc.TabIndex = 7;
			// 
			// lblSubject
			// 
			this.lblSubject.AutoSize = true;
			this.lblSubject.Location = new System.Drawing.Point(40, 119);
			this.lblSubject.Name = "lblSubject";
			this.lblSubject.Size = new System.Drawing.Size(46, 13);
			this.lblSubject.TabIndex = 8;
			this.lblSubject.Text = "Subject:";
			// 
			// txtSubject
			// 
			this.txtSubject.Location = new System.Drawing.Point(92, 116);
			this.txtSubject.Name = "txtSubject";
			this.txtSubject.Size = new System.Drawing.Size(316, 20);
			this.txtSubject.TabIndex = 9;
			// 
			// lblPriority
			// 
			this.lblPriority.AutoSize = true;
			this.lblPriority.Location = new System.Drawing.Point(45, 145);
			this.lblPriority.Name = "lblPriority";
			this.lblPriority.Size = new System.Drawing.Size(41, 13);
			this.lblPriority.TabIndex = 10;
			this.lblPriority.Text = "Priority:";
			// 
			// cmbPriority
			// 
			this.cmbPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbPriority.Items.AddRange(new object[] {
			"Low",
			"Normal",
			"High"});
			this.cmbPriority.Location = new System.Drawing.Point(92, 142);
			this.cmbPriority.Name = "cmbPriority";
			this.cmbPriority.Size = new System.Drawing.Size(100, 21);
			this.cmbPriority.TabIndex = 11;
			// 
			// lblAttachments
			// 
			this.lblAttachments.AutoSize = true;
			this.lblAttachments.Location = new System.Drawing.Point(17, 172);
			this.lblAttachments.Name = "lblAttachments";
			this.lblAttachments.Size = new System.Drawing.Size(69, 13);
			this.lblAttachments.TabIndex = 12;
			this.lblAttachments.Text = "Attachments:";
			// 
			// txtAttachments
			// 
			this.txtAttachments.Location = new System.Drawing.Point(92, 169);
			this.txtAttachments.Name = "txtAttachments";
			this.txtAttachments.ReadOnly = true;
			this.txtAttachments.Size = new System.Drawing.Size(316, 20);
			this.txtAttachments.TabIndex = 13;
			// 
			// lblBody
			// 
			this.lblBody.AutoSize = true;
			this.lblBody.Location = new System.Drawing.Point(52, 198);
			this.lblBody.Name = "lblBody";
			this.lblBody.Size = new System.Drawing.Size(34, 13);
			this.lblBody.TabIndex = 14;
			this.lblBody.Text = "Body:";
			// 
			// txtBody
			// 
			this.txtBody.Location = new System.Drawing.Point(92, 195);
			this.txtBody.Multiline = true;
			this.txtBody.Name = "txtBody";
			this.txtBody.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtBody.Size = new System.Drawing.Size(316, 120);
			this.txtBody.TabIndex = 15;
			// 
			// btnSend
			// 
			this.btnSend.Location = new System.Drawing.Point(252, 325);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(75, 23);
			this.btnSend.TabIndex = 16;
			this.btnSend.Text = "Send";
			this.btnSend.UseVisualStyleBackColor = true;
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(333, 325);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 17;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmSendEmail
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(420, 360);
			this.ControlBox = false;
			this.Controls.Add(this.lblSender);
			this.Controls.Add(this.txtSender);
			this.Controls.Add(this.lblTo);
			this.Controls.Add(this.txtTo);
			this.Controls.Add(this.lblCc);
			this.Controls.Add(this.txtCc);
			this.Controls.Add(this.lblBcc);
			this.Controls.Add(this.txtBcc);
			this.Controls.Add(this.lblSubject);
			this.Controls.Add(this.txtSubject);
			this.Controls.Add(this.lblPriority);
			this.Controls.Add(this.cmbPriority);
			this.Controls.Add(this.lblAttachments);
			this.Controls.Add(this.txtAttachments);
			this.Controls.Add(this.lblBody);
			this.Controls.Add(this.txtBody);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmSendEmail";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Send e-mail";
			this.Load += new System.EventHandler(this.frmSendEmail_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Event functions
		/// <summary>
		/// Creates the form.
		/// </summary>
		public frmSendEmail()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the form with the e-mail data that Program.InitMail has read.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void frmSendEmail_Load(object sender, System.EventArgs e)
		{
			txtSender.Text = Program.sSender;
			txtTo.Text = Program.sTOs;
			txtCc.Text = Program.sCCs;
			txtBcc.Text = Program.sBCCs;
			txtSubject.Text = Program.sSubject;
			txtBody.Text = Program.sBody;
			// Items are Low, Normal and High at indexes 0 to 2; a Priority of -1 clears the
			// selection and any other value outside that range makes the combo box throw.
			cmbPriority.SelectedIndex = Program.Priority;
			txtAttachments.Text = Program.GetAttachmentString();
		}

		/// <summary>
		/// Sends the e-mail that the form holds with SMTP.
		/// The form stays open when the e-mail could not be sent.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSend_Click(object sender, System.EventArgs e)
		{
			// The edits go back into Program before Program.SendEmail is called, and they stay
			// there when the send fails.
			Program.sSender = txtSender.Text;
			Program.sTOs = txtTo.Text;
			Program.sCCs = txtCc.Text;
			Program.sBCCs = txtBcc.Text;
			Program.sSubject = txtSubject.Text;
			Program.sBody = txtBody.Text;
			Program.Priority = cmbPriority.SelectedIndex;

			// Send stays disabled while a send runs, so a second click can't start another; the
			// flag routes Cancel to CancelSending instead of Close.
			btnSend.Enabled = false;
			Program.SendingInProgress = true;
			if (!Program.SendEmail())
			{
				// A wrong address or no SMTP server: the data can be corrected
				Program.SendingInProgress = false;
				btnSend.Enabled = true;
				return;
			}

			// SendingOK is read only after WaitForEndOfSending returns; when it is false the form
			// stays open with Send enabled again for another try.
			Program.WaitForEndOfSending();
			btnSend.Enabled = true;
			if (Program.SendingOK)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Cancels the sending in progress, else closes the form without sending.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(System.Object sender, System.EventArgs e)
		{
			if (Program.SendingInProgress)
			{
				Program.Email.CancelSending();
				return;
			}
			this.Close();
		}
		#endregion
	}
}
