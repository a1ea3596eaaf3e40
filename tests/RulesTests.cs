/*
 * Checks rules of the program's own classes by calling their members through Harness by class and
 * member name, in the test process. Each test sets Program values, calls one member and compares
 * what comes back, the message lines gathered in Harness.Messages, the files left behind or the
 * mail that arrives. SetUp runs before every test, so each one starts with logging off and no box
 * open. The two helpers belong together: InitAttachments builds a job key, runs
 * Program.InitAttachments on it and drops the key, and TakeZIP then reads the ZIP that run built
 * and has Program delete it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace WelroMex.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, through the program's own classes in this process.
    /// </summary>
    [TestFixture]
    public class RulesTests
    {
        [SetUp]
        public void SetUp()
        {
            // Reset before every test because other fixtures, such as the Settings window's OK,
            // set it to true.
            Harness.Set("Program", "WriteLogs", false);
            // Any box an earlier test left open is closed, so it cannot answer for this test.
            Harness.CloseMessageBoxes();
        }

        [Test]
        public void ValidateEmailAddressesSkipsBlanksAndStopsAtTheFirstWrongEntry()
        {
            // Blank entries and the trailing semicolon are skipped, so the two real addresses pass
            // even with the second argument, an address needed, set to true.
            Assert.IsTrue((bool)Harness.Call("Common", "ValidateEmailAddresses", "a@example.com; ;b.c@example.org;", true, false));
            Assert.IsTrue((bool)Harness.Call("Common", "ValidateEmailAddresses", " ; ", false, false), "nothing, and none needed");
            CollectionAssert.IsEmpty(Harness.Messages);

            // The same blank-only list fails once an address is needed, which adds "E-mail address
            // needed!" to Messages.
            Assert.IsFalse((bool)Harness.Call("Common", "ValidateEmailAddresses", " ; ", true, false));
            // Checking stops at "b@example", so "c" after it is never reported and this call adds
            // one line only.
            Assert.IsFalse((bool)Harness.Call("Common", "ValidateEmailAddresses", "a@example.com;b@example;c", false, false));
            // With the third flag true, the same kind of wrong entry is reported as a Username
            // instead of an E-mail address.
            Assert.IsFalse((bool)Harness.Call("Common", "ValidateEmailAddresses", "user", true, true));
            // One line for each failing call, in call order; the two passing calls above added
            // none.
            CollectionAssert.AreEqual(new string[] { "E-mail address needed!", "Incorrect E-mail address: b@example", "Incorrect Username: user" }, Harness.Messages);
        }

        [Test]
        public void PasswordIsStoredHexEncodedAndShuffledAndReadBack()
        {
            // The stored form is the password turned to hex, then shuffled.
            string sStored = (string)Harness.Call("Common", "ShuffleChars", Harness.Call("Common", "StringToHex", "Pa55 w0rd!"));
            Assert.AreEqual("05165353027703274612", sStored);
            // Running ShuffleChars a second time gives the hex back, so the one method both stores
            // and reads, and HexToString ends the round trip.
            Assert.AreEqual("Pa55 w0rd!", Harness.Call("Common", "HexToString", Harness.Call("Common", "ShuffleChars", sStored)));
        }

        [Test]
        public void GetFontFilesListsEachWebfontOnce()
        {
            string sFolder = Harness.NewFolder();
            // Webfont3 is named twice and Arial once, to show duplicates and other fonts.
            string sCSS = Harness.WriteFile(sFolder, "Report.css", "a {\nfont-family: \"Webfont3\";\n}\nb {\nfont-family: \"Webfont12\";\n}\n" +
                "c {\nfont-family: \"Webfont3\";\nfont-family: \"Arial\";\n}\n");

            // Names come once each, in order of first use, and Arial is left out.
            CollectionAssert.AreEqual(new string[] { "Webfont3", "Webfont12" }, (string[])Harness.Call("Program", "GetFontFiles", sCSS));
            // A CSS file that does not exist gives null, not an empty array.
            Assert.IsNull(Harness.Call("Program", "GetFontFiles", Path.Combine(sFolder, "Missing.css")));
            Directory.Delete(sFolder, true);
        }

        /// <summary>
        /// Runs Program.InitAttachments on a fresh job key holding FileFormat and Attachment1 to
        /// AttachmentN as Windows paths, with UIMode and FileCount set as a send would set them,
        /// and returns Program.Attachments.
        /// </summary>
        List<string> InitAttachments(string sFolder, int iFileFormat, params string[] saFiles)
        {
            string sJobKey = "Software\\WelroMexTests\\Attachments";
            // Deleting first matters: a four-file call followed by a one-file call would otherwise
            // leave Attachment2 to Attachment4 in the key.
            Harness.DeleteKey(sJobKey);
            Harness.WriteValues(sJobKey, "FileFormat", iFileFormat.ToString());
            for (int i = 0; i < saFiles.Length; i++)
            {
                Harness.WriteValues(sJobKey, "Attachment" + (i + 1), Harness.WindowsPath(Path.Combine(sFolder, saFiles[i])));
            }
            object rh = Harness.New("RegistryHandler");
            Harness.SetOn(rh, "KeyName", sJobKey);
            Harness.Set("Program", "UIMode", "Sending_Mail");
            Harness.Set("Program", "FileCount", saFiles.Length);
            // Cleared so the caller sees only what this run reports.
            Harness.Messages.Clear();
            Harness.Call("Program", "InitAttachments", rh);
            Harness.DeleteKey(sJobKey);
            return (List<string>)Harness.Get("Program", "Attachments");
        }

        List<string> TakeZIP()
        {
            // The ZIP that the last InitAttachments call built; reading it before DeleteZIPFile
            // keeps the next call from finding it.
            string sZIP = (string)Harness.Get("Program", "ZIPFileNameWithPath");
            List<string> lEntries = Harness.ZipEntries(File.ReadAllBytes(sZIP));
            Harness.Call("Program", "DeleteZIPFile");
            return lEntries;
        }

        [Test]
        public void InitAttachmentsNamesTheZIPAndTheCompanionFiles()
        {
            string sFolder = Harness.NewFolder();
            foreach (string sName in new string[] { "Report_page01(2).pdf", "Report_page02(2).pdf", "Report_page03(2).pdf", "Report_page04(2).pdf",
                "Sales_p00001.pdf", "Sales_p00002.pdf", "Sales_p00003.pdf", "Sales_p00004.pdf", "Report0001.png", "Repo.xml", "Page.htm", "Page.png" })
            {
                // Each file holds its own name as content.
                Harness.WriteFile(sFolder, sName, sName);
            }
            for (int i = 1; i <= 4; i++)
            {
                // Page files for the four-file sets below.
                Harness.WriteFile(sFolder, "Report000" + i + ".png", "page");
                Harness.WriteFile(sFolder, "Page000" + i + ".htm", "page");
                Harness.WriteFile(sFolder, "Page000" + i + ".png", "image");
            }

            // More than 3 files: one ZIP, named without the counter's page part
            CollectionAssert.AreEqual(new string[] { "Report (2).zip" },
                InitAttachments(sFolder, 1, "Report_page01(2).pdf", "Report_page02(2).pdf", "Report_page03(2).pdf", "Report_page04(2).pdf"));
            // The ZIP holds the four PDFs under their own names.
            CollectionAssert.AreEquivalent(new string[] { "Report_page01(2).pdf", "Report_page02(2).pdf", "Report_page03(2).pdf", "Report_page04(2).pdf" }, TakeZIP());
            // For "Sales_p00001.pdf" the counter is cut but the underscore stays, giving
            // "Sales_.zip", while "Report_page01(2).pdf" gives "Report (2).zip".
            CollectionAssert.AreEqual(new string[] { "Sales_.zip" },
                InitAttachments(sFolder, 1, "Sales_p00001.pdf", "Sales_p00002.pdf", "Sales_p00003.pdf", "Sales_p00004.pdf"));
            // One PDF is not kept out of the ZIP.
            Assert.AreEqual(4, TakeZIP().Count);

            // XML formats bring the .xml companion, HTML image formats the image
            CollectionAssert.AreEqual(new string[] { "Repo.xml", "Report0001.png" }, InitAttachments(sFolder, 32, "Report0001.png"));
            // Format 27 with "Page.htm" brings "Page.png", the image of the same base name.
            CollectionAssert.AreEqual(new string[] { "Page.htm", "Page.png" }, InitAttachments(sFolder, 27, "Page.htm"));
            // ... into the ZIP of more than 3 files too
            InitAttachments(sFolder, 32, "Report0001.png", "Report0002.png", "Report0003.png", "Report0004.png");
            // The companion goes into the ZIP once, not once per file: four pictures give five
            // entries.
            CollectionAssert.AreEquivalent(new string[] { "Repo.xml", "Report0001.png", "Report0002.png", "Report0003.png", "Report0004.png" }, TakeZIP());
            InitAttachments(sFolder, 27, "Page0001.htm", "Page0002.htm", "Page0003.htm", "Page0004.htm");
            // Only two pictures are checked, as the ZIP holds the pages too.
            CollectionAssert.IsSubsetOf(new string[] { "Page0001.png", "Page0004.png" }, TakeZIP());
            // None of the calls above showed a box.
            CollectionAssert.IsEmpty(Harness.Messages);

            // A missing file is shown and listed
            InitAttachments(sFolder, 29, "Page.htm");
            // Format 29 looks for "Page.bmp", which was never written; the box comes up apart from
            // the call, so the test waits for it.
            Harness.WaitFor(() => Harness.Messages.Count > 0, 10, "the missing files box");
            StringAssert.StartsWith("Files not found for attaching:", Harness.Messages[0]);
            // MissingFiles keeps the name after the box is shown.
            StringAssert.Contains("Page.bmp", (string)Harness.Get("Program", "MissingFiles"));
            Directory.Delete(sFolder, true);
        }

        [Test]
        public void SendMailSetsPriorityAndChoosesHTMLOnlyForTheExactTag()
        {
            // Each row holds PriorityIndex, Body, the X-Priority header expected and the start of
            // Content-Type: index 2 gives 1 and -1 gives 5, and only the lower-case "<html>" body
            // goes as text/html while "<Html>" goes as plain text.
            string[,] saCases = { { "2", "<html><b>Rule</b></html>", "1", "text/html" }, { "-1", "<Html>Rule</Html>", "5", "text/plain" } };
            for (int i = 0; i < saCases.GetLength(0); i++)
            {
                object oEmail = Harness.New("EMail");
                bool bSent = false;
                // The handler only raises the flag; the mail is checked once EMailSent has come.
                oEmail.GetType().GetEvent("EMailSent").AddEventHandler(oEmail, new DelegateEMailSent(delegate { bSent = true; }));
                Harness.SetOn(oEmail, "SMTPServer", "127.0.0.1");
                Harness.SetOn(oEmail, "SMTPPort", Convert.ToInt32(Harness.SMTPPort));
                Harness.SetOn(oEmail, "FromAddress", "sender@example.com");
                Harness.SetOn(oEmail, "Subject", "Rule " + i);
                Harness.SetOn(oEmail, "Body", saCases[i, 1]);
                Harness.SetOn(oEmail, "PriorityIndex", Convert.ToInt32(saCases[i, 0]));
                // The second mail has only a Cc recipient
                Harness.CallOn(oEmail, i == 0 ? "AddTo" : "AddCc", "to@example.com");
                // A true return from SendMail comes before EMailSent, so the test then waits for
                // the flag.
                Assert.IsTrue((bool)Harness.CallOn(oEmail, "SendMail"));
                Harness.WaitFor(() => bSent, 30, "the mail to be sent");

                // The subject holds the row number, so each row finds its own mail.
                string sMail = Harness.FindMail("Rule " + i);
                Assert.AreEqual(saCases[i, 2], Harness.Header(sMail, "X-Priority"));
                StringAssert.StartsWith(saCases[i, 3], Harness.Header(sMail, "Content-Type"));
            }
        }
    }
}
