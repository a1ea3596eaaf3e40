/*
 * Drives the Settings window in this process on the Settings subkey of the first argument's key.
 * SetUp deletes the whole argument key, so every test opens the window as a first start unless it
 * writes settings first, and TearDown disposes a window a test left open. Open, Type and Click act
 * on the window as a user would, and RegistryHandlerValue reads a stored value back through the
 * program's RegistryHandler. J1 checks what OK stores and what a new window shows, J2 each refusal
 * of OK and the input rules, J3 the test mail and the OK that follows it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace WelroMex.Tests
{
    /// <summary>
    /// J1 to J3: the Settings window, in this process, on the key of the first argument.
    /// </summary>
    [TestFixture]
    public class SettingsFormTests
    {
        /// <summary>
        /// Built when the fixture is created, from the key of the first argument.
        /// </summary>
        string sSettingsKey = Harness.ArgumentKey + "\\Settings";
        frmSettings fSettings;

        [SetUp]
        public void SetUp()
        {
            // With the key gone the window opens as on a first start.
            Harness.DeleteKey(Harness.ArgumentKey);
            Harness.Set("Program", "UIMode", "Access_Settings");
            Harness.Set("Program", "WriteLogs", false);
            Harness.CloseMessageBoxes();
        }

        [TearDown]
        public void TearDown()
        {
            // OK and Cancel dispose the window themselves; one is left open only when a test stops
            // early.
            if (fSettings != null && !fSettings.IsDisposed)
            {
                fSettings.Dispose();
            }
        }

        frmSettings Open()
        {
            fSettings = new frmSettings();
            fSettings.Show();
            // Lets the window load its stored values before the test reads or types.
            Application.DoEvents();
            return fSettings;
        }

        void Type(string sControl, string sText)
        {
            Harness.Control<TextBox>(fSettings, sControl).Text = sText;
        }

        void Click(string sButton)
        {
            Harness.Control<Button>(fSettings, sButton).PerformClick();
            // Lets work the click started finish before the test checks the window.
            Application.DoEvents();
        }

        [Test]
        public void J1_OKStoresTheSettingsThatANewWindowAndReadSettingsReadBack()
        {
            string sLogDir = Harness.NewFolder();
            Open();
            // With nothing stored, the default mail client is chosen.
            Assert.IsTrue(Harness.Control<RadioButton>(fSettings, "rbUseMAPIClient").Checked, "a first start chooses the default mail client");
            Harness.Control<CheckBox>(fSettings, "chkEmailSendSilently").Checked = true;
            Type("txtSMTPServer", "smtp.example.com");
            Type("txtSMTPPort", "25");
            Type("txtSMTPUserName", "sender@example.com");
            Type("txtSMTPPassword1", "secret");
            Type("txtSMTPPassword2", "secret");
            Type("txtEmailTo", "to@example.com");
            Type("txtEmailSubject", "Printed");
            Harness.Control<CheckBox>(fSettings, "chkLoggingEnabled").Checked = true;
            Type("txtLoggingDirectory", sLogDir);
            Click("btnOK");

            Assert.IsTrue(fSettings.IsDisposed, "OK closes the window");
            CollectionAssert.IsEmpty(Harness.Messages);
            // The password is stored as Harness.StoredPassword, not as typed.
            RegistryHandlerValue("SMTPPassword", Harness.StoredPassword);
            // "0" is stored while the default mail client stays chosen.
            RegistryHandlerValue("SenderClient", "0");
            // OK also sets the Program values that a job reads.
            Assert.IsTrue((bool)Harness.Get("Program", "SendMailSilently"));
            Assert.IsTrue((bool)Harness.Get("Program", "WriteLogs"));
            Assert.AreEqual(sLogDir, Harness.Get("Program", "LoggingDir"));

            Open();
            // A new window shows the stored password as typed again.
            Assert.AreEqual("secret", Harness.Control<TextBox>(fSettings, "txtSMTPPassword1").Text);
            Assert.AreEqual("smtp.example.com", Harness.Control<TextBox>(fSettings, "txtSMTPServer").Text);
            Assert.AreEqual("to@example.com", Harness.Control<TextBox>(fSettings, "txtEmailTo").Text);
            // The field is enabled because the silent send was checked and stored.
            Assert.IsTrue(Harness.Control<TextBox>(fSettings, "txtEmailTo").Enabled);

            // Cancel stores nothing
            Type("txtEmailTo", "other@example.com");
            // Cancel disposes the window without storing the changed address.
            Click("btnCancel");
            Assert.IsTrue(fSettings.IsDisposed);
            RegistryHandlerValue("EmailTo", "to@example.com");
            // OK turned logging on; it is turned off again for the tests that follow.
            Harness.Set("Program", "WriteLogs", false);
        }

        void RegistryHandlerValue(string sName, string sExpected)
        {
            object rh = Harness.New("RegistryHandler");
            Harness.SetOn(rh, "KeyName", sSettingsKey);
            // The nested enum is looked up by name through the program's assembly; a name with no
            // member makes Enum.Parse throw.
            object oID = Enum.Parse(typeof(frmSettings).Assembly.GetType("WelroMex.RegistryHandler+RegistryNameIDs"), sName);
            Assert.AreEqual(sExpected, Harness.CallOn(rh, "GetValue", oID), sName);
        }

        [Test]
        public void J2_TheRulesRefuseOKOnEachWrongField()
        {
            // Settings are written first, so the window opens with SMTP values and the port of the
            // test server.
            Harness.WriteSMTPSettings(Harness.ArgumentKey, "EmailSendSilently", "No");
            Open();
            TextBox txtPort = Harness.Control<TextBox>(fSettings, "txtSMTPPort");
            Assert.AreEqual(Harness.SMTPPort, txtPort.Text);

            // Each row holds the field, its wrong text and the first message expected; a port of
            // "0" and a server of " " both count as missing, a new valid server asks for a test
            // mail first, and the Cc text keeps the space after ";", so the message reads
            // "Incorrect E-mail address:  nobody" with two spaces.
            string[,] saCases = {
                { "txtSMTPServer", " ", "SMTP server needed!" },
                { "txtSMTPPort", "0", "SMTP port needed!" },
                { "txtSMTPUserName", "", "Username needed!" },
                { "txtSMTPPassword1", "", "Password needed!" },
                { "txtSMTPPassword2", "other", "The password and the confirmation password do not match!" },
                { "txtSMTPServer", "smtp.example.com", "The SMTP settings were changed. Please send a test e-mail for checking the changes." },
                { "txtEmailTo", "", "E-mail address needed!" },
                { "txtEmailTo", "to@example", "Incorrect E-mail address: to@example" },
                { "txtEmailCc", "cc@example.com; nobody", "Incorrect E-mail address:  nobody" },
                { "txtLoggingDirectory", "", "Invalid logging directory!" } };
            for (int i = 0; i < saCases.GetLength(0); i++)
            {
                // Each row starts from the same valid values, so only the row's field is wrong.
                Type("txtSMTPServer", "127.0.0.1");
                Type("txtSMTPPort", Harness.SMTPPort);
                Type("txtSMTPUserName", "sender@example.com");
                Type("txtSMTPPassword1", "secret");
                Type("txtSMTPPassword2", "secret");
                Type("txtEmailTo", "to@example.com");
                Type("txtEmailCc", "");
                Type("txtLoggingDirectory", "/tmp");
                // The silent send is checked only for the e-mail rows, as the e-mail fields are
                // checked only when it is on.
                Harness.Control<CheckBox>(fSettings, "chkEmailSendSilently").Checked = saCases[i, 0].StartsWith("txtEmail");
                Harness.Control<CheckBox>(fSettings, "chkLoggingEnabled").Checked = true;
                Type(saCases[i, 0], saCases[i, 1]);
                Harness.Messages.Clear();
                Click("btnOK");
                // The box comes up apart from the click, so the test waits for it.
                Harness.WaitFor(() => Harness.Messages.Count > 0, 10, saCases[i, 2]);
                Assert.AreEqual(saCases[i, 2], Harness.Messages[0]);
                // A refused OK leaves the window open.
                Assert.IsFalse(fSettings.IsDisposed, saCases[i, 2]);
            }

            // "Send e-mails silently" enables the e-mail fields
            Harness.Control<CheckBox>(fSettings, "chkEmailSendSilently").Checked = false;
            // Unchecked, the silent send disables the e-mail fields.
            Assert.IsFalse(Harness.Control<TextBox>(fSettings, "txtEmailTo").Enabled);

            // The port box takes digits only
            KeyEventArgs kea = new KeyEventArgs(Keys.A);
            KeyPressEventArgs kpea = new KeyPressEventArgs('a');
            // KeyDown comes before KeyPress as in a real keystroke; the Shift case shows that the
            // KeyDown data takes part in the decision.
            Harness.CallOn(fSettings, "txtSMTPPort_KeyDown", txtPort, kea);
            Harness.CallOn(fSettings, "txtSMTPPort_KeyPress", txtPort, kpea);
            Assert.IsTrue(kpea.Handled, "a letter is refused");
            kpea = new KeyPressEventArgs('7');
            Harness.CallOn(fSettings, "txtSMTPPort_KeyDown", txtPort, new KeyEventArgs(Keys.D7));
            Harness.CallOn(fSettings, "txtSMTPPort_KeyPress", txtPort, kpea);
            Assert.IsFalse(kpea.Handled, "a digit is taken");
            kpea = new KeyPressEventArgs('&');
            Harness.CallOn(fSettings, "txtSMTPPort_KeyDown", txtPort, new KeyEventArgs(Keys.D7 | Keys.Shift));
            Harness.CallOn(fSettings, "txtSMTPPort_KeyPress", txtPort, kpea);
            Assert.IsTrue(kpea.Handled, "the symbol of a digit key held with Shift is refused");

            // The SMTP page is refused while the default mail client is chosen
            TabControl tabSettings = Harness.Control<TabControl>(fSettings, "tabSettings");
            // The default mail client is chosen, then the SMTP page is selected.
            Harness.Control<RadioButton>(fSettings, "rbUseMAPIClient").Checked = true;
            Harness.Messages.Clear();
            tabSettings.SelectedIndex = 1;
            Harness.WaitFor(() => Harness.Messages.Count > 0, 10, "the refusal of the SMTP page");
            Assert.AreEqual("Select 'Use SMTP client' to enable settings page!", Harness.Messages[0]);
            // The selection goes back to the General page after the box.
            Assert.AreEqual("tpGeneral", tabSettings.SelectedTab.Name);
        }

        [Test]
        public void J3_SendTestEmailDeliversTestEmailToTheSMTPUser()
        {
            Open();
            // The SMTP client must be chosen first, or selecting the SMTP page is refused as J2
            // shows.
            Harness.Control<RadioButton>(fSettings, "rbUseSMTPClient").Checked = true;
            Harness.Control<TabControl>(fSettings, "tabSettings").SelectedIndex = 1;
            Type("txtSMTPServer", "127.0.0.1");
            Type("txtSMTPPort", Harness.SMTPPort);
            Type("txtSMTPUserName", "tester@example.com");
            Type("txtSMTPPassword1", "secret");
            Type("txtSMTPPassword2", "secret");
            // Sends through the local test server with the values just typed.
            Click("btnSendTestEmail");
            Harness.WaitFor(() => Harness.Messages.Count > 0, 30, "the test e-mail");
            Assert.AreEqual("Test e-mail has been sent.", Harness.Messages[0]);

            string sMail = Harness.FindMail("Test e-mail");
            // The test mail goes from the SMTP user to the same user.
            StringAssert.Contains("tester@example.com", Harness.Header(sMail, "From"));
            StringAssert.Contains("tester@example.com", Harness.Header(sMail, "To"));

            // With the settings tried, OK stores them
            Click("btnOK");
            Assert.IsTrue(fSettings.IsDisposed);
            // "1" is stored for the SMTP client.
            RegistryHandlerValue("SenderClient", "1");
        }
    }
}
