/*
 * Runs job J5 in this process: the job key asks for a send that is not silent, ReadSettings and
 * InitMail load it, and frmSendEmail is shown, filled in and sent. The mail that arrives is
 * checked for the typed sender name, Cc, priority, body and attachment. A second InitMail and a
 * new window then show the values the first window sent, and Cancel closes that one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace WelroMex.Tests
{
    /// <summary>
    /// J5: the e-mail window of a send that is not silent, in this process. The job key is the key
    /// of the first argument; its Settings value names itself.
    /// </summary>
    [TestFixture]
    public class SendFormTests
    {
        [Test]
        public void J5_TheFormSendsWhatItHoldsAndTheNextJobOpensWithTheseValues()
        {
            string sFolder = Harness.NewFolder();
            // "No" makes this a send through the window instead of a silent one.
            Harness.WriteSMTPSettings(Harness.ArgumentKey, "EmailSendSilently", "No");
            Harness.WriteValues(Harness.ArgumentKey, "Settings", Harness.ArgumentKey, "AttachmentCount", "2", "FileFormat", "1",
                "Attachment1", Harness.WindowsPath(Harness.WriteFile(sFolder, "Report0001.pdf", "first page")),
                "Attachment2", Harness.WindowsPath(Harness.WriteFile(sFolder, "Report0002.pdf", "second page")));
            // UIMode is set before ReadSettings and InitMail, which read the job for a mail send.
            Harness.Set("Program", "UIMode", "Sending_Mail");
            Harness.Call("Program", "ReadSettings");
            Harness.Call("Program", "InitMail");
            // Any box these calls left open is closed before the window is shown.
            Harness.CloseMessageBoxes();

            frmSendEmail fSend = new frmSendEmail();
            fSend.Show();
            // Lets the window load and fill its fields before they are read.
            Application.DoEvents();
            // Attachments are shown as quoted file names joined by ", ".
            Assert.AreEqual("'Report0001.pdf', 'Report0002.pdf'", Harness.Control<TextBox>(fSend, "txtAttachments").Text);
            Harness.Control<TextBox>(fSend, "txtSender").Text = "Desk User";
            Harness.Control<TextBox>(fSend, "txtTo").Text = "to@example.com";
            Harness.Control<TextBox>(fSend, "txtCc").Text = "cc@example.com";
            Harness.Control<TextBox>(fSend, "txtSubject").Text = "J5 job";
            Harness.Control<TextBox>(fSend, "txtBody").Text = "Typed in the form";
            // Index 2 arrives as X-Priority 1, as in the priority rule test.
            Harness.Control<ComboBox>(fSend, "cmbPriority").SelectedIndex = 2;
            Harness.Control<Button>(fSend, "btnSend").PerformClick();
            // Send closes and disposes the window once the mail has gone.
            Harness.WaitFor(() => fSend.IsDisposed, 30, "the form to close");

            // The message names the To address only, not Cc.
            Assert.AreEqual("E-mail has been sent to 'to@example.com'.", Harness.Messages[0]);
            string sMail = Harness.FindMail("J5 job");
            // The name typed in txtSender becomes the display name of the From header.
            Assert.AreEqual("\"Desk User\" <sender@example.com>", Harness.Header(sMail, "From"));
            Assert.AreEqual("cc@example.com", Harness.Header(sMail, "Cc"));
            Assert.AreEqual("1", Harness.Header(sMail, "X-Priority"), "High");
            StringAssert.Contains("Typed in the form", sMail);
            Assert.AreEqual("second page", System.Text.Encoding.ASCII.GetString(Harness.Attachment(sMail, "Report0002.pdf")));

            // InitMail again, without ReadSettings, to load what the first window kept.
            Harness.Call("Program", "InitMail");
            fSend = new frmSendEmail();
            fSend.Show();
            Application.DoEvents();
            Assert.AreEqual("to@example.com", Harness.Control<TextBox>(fSend, "txtTo").Text);
            Assert.AreEqual("J5 job", Harness.Control<TextBox>(fSend, "txtSubject").Text);
            Assert.AreEqual("Desk User", Harness.Control<TextBox>(fSend, "txtSender").Text);
            Harness.Control<Button>(fSend, "btnCancel").PerformClick();
            // Cancel disposes the window at once, so no wait is needed.
            Assert.IsTrue(fSend.IsDisposed, "Cancel closes the form");
            Directory.Delete(sFolder, true);
        }
    }
}
