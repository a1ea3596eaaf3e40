/*
 * Starts WelroMex.exe as a separate process through Harness.RunJob or Harness.Start, with the
 * settings stored under one test key and environment variables pointing its temp folder, mail
 * client outbox or AppData folder into the test folder. Each test then checks the mail found by
 * subject, the files left or removed, the log file and whether the keys remain. SetUp gives every
 * test a new folder, and TearDown deletes it and the settings key, so no job leaves settings for
 * the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace WelroMex.Tests
{
    /// <summary>
    /// J4 and J6 to J11: WelroMex.exe started as a process, as the printer manager starts it.
    /// </summary>
    [TestFixture]
    public class SendJobTests
    {
        /// <summary>
        /// Every test writes its settings here, so TearDown deletes it after each one.
        /// </summary>
        const string sSettingsKey = "Software\\WelroMexTests\\Printer";
        string sFolder;

        [SetUp]
        public void SetUp()
        {
            sFolder = Harness.NewFolder();
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(sFolder, true);
            Harness.DeleteKey(sSettingsKey);
        }

        [Test]
        public void J4_SilentSMTPSendDeliversTheJobFilesAndDeletesTheJobKey()
        {
            // Two To addresses in one value, separated by "; ".
            Harness.WriteSMTPSettings(sSettingsKey, "EmailTo", "to@example.com; to2@example.com", "EmailCc", "cc@example.com",
                "EmailBcc", "bcc@example.com", "EmailSubject", "J4 job", "EmailBody", "Two files");
            // RunJob returns the name of the job key it wrote for this run.
            string sJobKey = Harness.RunJob(sSettingsKey, 1, new string[] {
                Harness.WriteFile(sFolder, "Report0001.pdf", "first page"), Harness.WriteFile(sFolder, "Report0002.pdf", "second page") });

            string sMail = Harness.FindMail("J4 job");
            Assert.AreEqual("\"Print Room\" <sender@example.com>", Harness.Header(sMail, "From"));
            // The "; " list arrives as one comma-separated To header.
            Assert.AreEqual("to@example.com, to2@example.com", Harness.Header(sMail, "To"));
            Assert.AreEqual("cc@example.com", Harness.Header(sMail, "Cc"));
            // Bcc appears in no header, so it is looked for among the recipients in X-RcptTo.
            StringAssert.Contains("bcc@example.com", Harness.Header(sMail, "X-RcptTo"));
            StringAssert.Contains("Two files", sMail);
            Assert.AreEqual("first page", System.Text.Encoding.ASCII.GetString(Harness.Attachment(sMail, "Report0001.pdf")));
            Assert.AreEqual("second page", System.Text.Encoding.ASCII.GetString(Harness.Attachment(sMail, "Report0002.pdf")));
            Assert.IsFalse(Harness.KeyExists(sJobKey), "the job key is deleted");
        }

        [Test]
        public void J8_HTMLExportTravelsAsOneZIPThatIsDeletedAfterwards()
        {
            Harness.WriteSMTPSettings(sSettingsKey, "EmailSubject", "J8 job");
            string sTemp = Path.Combine(sFolder, "temp");
            Directory.CreateDirectory(sTemp);
            // The page names Webfont1 in an inline style and the CSS names Webfont2; Unused.ttf is
            // named nowhere, so it must stay out of the ZIP.
            string sPage = Harness.WriteFile(sFolder, "Report.htm", "<html><body><p style=\"\nfont-family: \"Webfont1\";\n\"></p></body></html>\n");
            Harness.WriteFile(sFolder, "Report.css", "p {\nfont-family: \"Webfont2\";\n}\n");
            Harness.WriteFile(sFolder, "Report_items/image1.png", "image");
            Harness.WriteFile(sFolder, "Webfont1.ttf", "font one");
            Harness.WriteFile(sFolder, "Webfont2.eot", "font two");
            Harness.WriteFile(sFolder, "Unused.ttf", "not named");
            // TMPDIR points the program's temporary files at sTemp, where the ZIP is built.
            Harness.RunJob(sSettingsKey, 37, new string[] { sPage }, "TMPDIR", sTemp);

            string sMail = Harness.FindMail("J8 job");
            CollectionAssert.AreEquivalent(new string[] { "Report.htm", "Report.css", "Report_items/image1.png", "Webfont1.ttf", "Webfont2.eot" },
                Harness.ZipEntries(Harness.Attachment(sMail, "Report.zip")));
            // The page is not attached on its own as well.
            StringAssert.DoesNotContain("filename=Report.htm", sMail);
            CollectionAssert.IsEmpty(Directory.GetFiles(sTemp), "the ZIP is deleted");
        }

        [Test]
        public void J10_BadCommandLineEndsWithExitCode1()
        {
            // An empty command line makes the program show the "Bad parameters in command line"
            // box.
            Process pWelroMex = Harness.Start("WelroMex.exe", "");
            // Answers the "Bad parameters in command line" box as a user would
            string sXdotool = "search --sync --name \"E-mail sending utility\" windowfocus --sync key Return";
            Process pUser = Process.Start(new ProcessStartInfo("xdotool", sXdotool) { UseShellExecute = false });
            // The program ends with exit code 1 after the box is answered.
            Assert.AreEqual(1, Harness.WaitForExit(pWelroMex));
            // xdotool is stopped if it has not ended after 10 seconds, so it cannot outlive the
            // test.
            if (!pUser.WaitForExit(10000))
            {
                pUser.Kill();
            }
        }

        [Test]
        public void J11_LoggingWritesTheOutcomeToTheDatedLogFile()
        {
            Harness.WriteSMTPSettings(sSettingsKey, "EmailSubject", "J11 job", "LoggingEnabled", "Yes", "LoggingDirectory", Harness.WindowsPath(sFolder));
            Harness.RunJob(sSettingsKey, 1, new string[] { Harness.WriteFile(sFolder, "Report0001.pdf", "page") });

            // The log file is named by the day of the run in MM_dd_yyyy form.
            string sLog = File.ReadAllText(Path.Combine(sFolder, DateTime.Now.ToString("MM_dd_yyyy") + ".log"));
            // The outcome line joins the sent message, period included, with " with attachment:"
            // and the file names.
            StringAssert.Contains(" - E-mail has been sent to 'to@example.com'. with attachment: 'Report0001.pdf'", sLog);
        }

        [Test]
        public void J6_DefaultMailClientSendsTheJobSilentlyThroughMAPI()
        {
            // SenderClient "0" is the value the Settings window stores for the default mail
            // client.
            Harness.WriteSMTPSettings(sSettingsKey, "SenderClient", "0", "EmailTo", "to@example.com", "EmailCc", "cc@example.com",
                "EmailBcc", "bcc@example.com", "EmailSubject", "J6 job", "EmailBody", "Through the mail client",
                "LoggingEnabled", "Yes", "LoggingDirectory", Harness.WindowsPath(sFolder));
            string sOutbox = Path.Combine(sFolder, "outbox");
            Directory.CreateDirectory(sOutbox);
            string sFile = Harness.WriteFile(sFolder, "Report0001.pdf", "page");
            // MAPI_OUTBOX gives the program a folder to write its client messages into.
            Harness.RunJob(sSettingsKey, 1, new string[] { sFile }, "MAPI_OUTBOX", sOutbox);

            string[] saMessages = Directory.GetFiles(sOutbox);
            Assert.AreEqual(1, saMessages.Length);
            // One message file: no dialog, each recipient prefixed "SMTP:", the attachment by its
            // Windows path, a blank line, then the body.
            Assert.AreEqual("Dialog: no\nTo: SMTP:to@example.com\nCc: SMTP:cc@example.com\nBcc: SMTP:bcc@example.com\nSubject: J6 job\n" +
                "Attachment: " + Harness.WindowsPath(sFile) + "\n\nThrough the mail client", File.ReadAllText(saMessages[0]));
            StringAssert.Contains("E-mail has been sent with default e-mail client to 'to@example.com' with attachment: 'Report0001.pdf'",
                File.ReadAllText(Path.Combine(sFolder, DateTime.Now.ToString("MM_dd_yyyy") + ".log")));
        }

        [Test]
        public void J7_WithoutMAPITheSilentJobGoesThroughSMTP()
        {
            Harness.WriteSMTPSettings(sSettingsKey, "SenderClient", "0", "EmailSubject", "J7 job");
            // The same SenderClient "0", with MAPI_OUTBOX passed as null, and the mail still
            // arrives through SMTP.
            Harness.RunJob(sSettingsKey, 1, new string[] { Harness.WriteFile(sFolder, "Report0001.pdf", "page") }, "MAPI_OUTBOX", null);

            Assert.AreEqual("page", System.Text.Encoding.ASCII.GetString(Harness.Attachment(Harness.FindMail("J7 job"), "Report0001.pdf")));
        }

        [Test]
        public void J9_BrowserPluginSendsTheDownloadedFileAndKeepsTheSettings()
        {
            Harness.WriteSMTPSettings(sSettingsKey, "EmailSubject", "J9 job");
            string sAppData = Path.Combine(sFolder, "appdata");
            Directory.CreateDirectory(sAppData);
            Harness.WriteFile(sFolder, "www/WebReport.pdf", "downloaded");
            // Serves the www folder over HTTP on port 8765 for the program to download from.
            Process pServer = Process.Start(new ProcessStartInfo("python3", "-m http.server 8765 --bind 127.0.0.1 --directory " + Path.Combine(sFolder, "www")) { UseShellExecute = false });
            try
            {
                // Waits until the port takes connections, since the server starts apart from this
                // process.
                Harness.WaitFor(delegate
                {
                    try { new System.Net.Sockets.TcpClient("127.0.0.1", 8765).Close(); return true; }
                    catch (System.Net.Sockets.SocketException) { return false; }
                }, 20, "the http server");
                // The arguments are the quoted settings key, "plugin" and the file URL; APPDATA
                // points at a folder of the test's own.
                Process pWelroMex = Harness.Start("WelroMex.exe", "\"" + sSettingsKey + "\" plugin http://127.0.0.1:8765/WebReport.pdf", "APPDATA", sAppData);
                Assert.AreEqual(0, Harness.WaitForExit(pWelroMex));
            }
            finally
            {
                // The server is stopped even when the run fails.
                pServer.Kill();
            }

            Assert.AreEqual("downloaded", System.Text.Encoding.ASCII.GetString(Harness.Attachment(Harness.FindMail("J9 job"), "WebReport.pdf")));
            // The downloaded file stays in the AppData folder.
            Assert.IsTrue(File.Exists(Path.Combine(sAppData, "WebReport.pdf")));
            Assert.IsTrue(Harness.KeyExists(sSettingsKey + "\\Settings"), "the settings stay for the next send");
        }

        [Test]
        public void SilentSMTPJobWithoutSMTPServerEndsAndDeletesTheJobKey()
        {
            // An empty SMTP server makes the silent send impossible.
            Harness.WriteSMTPSettings(sSettingsKey, "SMTPServer", "");
            string sJobKey = Harness.RunJob(sSettingsKey, 1, new string[] { Harness.WriteFile(sFolder, "Report0001.pdf", "page") });

            // The job key is deleted even though nothing could be sent.
            Assert.IsFalse(Harness.KeyExists(sJobKey));
        }
    }
}
