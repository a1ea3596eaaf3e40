/*
 * Static helpers shared by the WelroMex tests. Registry helpers write settings keys, and RunJob
 * runs PrinterManager with mono so it writes a job key and starts WelroMex. The Mail helpers poll
 * the SMTP server's Maildir and pull headers and base64 attachments out of the stored text. For
 * code inside the test process, reflection reaches WelroMex types by name, WaitFor pumps messages
 * so forms and timers run, and CloseMessageBoxes answers message boxes and records their text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace WelroMex.Tests
{
    /// <summary>
    /// What the tests share: the SMTP server's Maildir, the registry, WelroMex started as a process
    /// and the program's own classes reached in this process.
    /// </summary>
    static class Harness
    {
        // Set by tests/run, which starts the SMTP server
        public static readonly string SMTPPort = Environment.GetEnvironmentVariable("SMTP_PORT");
        /// <summary>
        /// Maildir root of the SMTP server; FindMail reads only its new subfolder.
        /// </summary>
        public static readonly string MailDir = Environment.GetEnvironmentVariable("SMTP_MAILDIR");

        /// <summary>
        /// bin sits two folders above the folder of the test assembly; Start runs programs from
        /// there.
        /// </summary>
        public static readonly string BinDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Harness).Assembly.Location), "..", "..", "bin"));

        // Forms in this process read their key from the first command-line argument, as WelroMex does
        public static readonly string ArgumentKey = Environment.GetCommandLineArgs()[1];

        // "secret" hex-encoded, then shuffled
        public const string StoredPassword = "375636275647";

        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Created by the first CloseMessageBoxes call and kept running afterwards.
        /// </summary>
        static System.Windows.Forms.Timer tCloser;
        /// <summary>
        /// Numbers job keys Job1, Job2 and so on across the whole run, so each RunJob gets a fresh
        /// key.
        /// </summary>
        static int iJobCount;

        #region Registry

        /// <summary>
        /// Names at even and values at odd positions: ("A", "1", "B", "2") sets A=1 and B=2; an odd
        /// count throws at the last name.
        /// </summary>
        public static void WriteValues(string sKey, params string[] saNameValues)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(sKey))
            {
                for (int i = 0; i < saNameValues.Length; i += 2)
                {
                    rk.SetValue(saNameValues[i], saNameValues[i + 1]);
                }
                rk.Flush();
            }
        }

        /// <summary>
        /// Stores SMTP settings that reach the test SMTP server; later pairs override earlier ones.
        /// </summary>
        public static void WriteSMTPSettings(string sKey, params string[] saNameValues)
        {
            DeleteKey(sKey);
            WriteValues(sKey + "\\Settings", "SenderClient", "1", "SMTPServer", "127.0.0.1", "SMTPPort", SMTPPort,
                "SMTPUserName", "sender@example.com", "SMTPPassword", StoredPassword, "SMTPEnableSSL", "No",
                "EmailSendSilently", "Yes", "EmailSender", "Print Room", "EmailTo", "to@example.com",
                "EmailSubject", "Printed", "EmailBody", "Your print job.");
            WriteValues(sKey + "\\Settings", saNameValues);
        }

        public static bool KeyExists(string sKey)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(sKey))
            {
                return rk != null;
            }
        }

        public static void DeleteKey(string sKey)
        {
            Registry.CurrentUser.DeleteSubKeyTree(sKey, false);
        }

        #endregion Registry

        #region Processes

        /// <summary>
        /// Runs a program of bin/ with mono; an environment value of null removes the variable.
        /// </summary>
        public static Process Start(string sExe, string sArguments, params string[] saEnvironment)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, sExe) + "\" " + sArguments);
            psi.UseShellExecute = false;
            for (int i = 0; i < saEnvironment.Length; i += 2)
            {
                // Removed first so a null value drops an inherited variable: ("SMTP_PORT", null)
                // starts the program without it.
                psi.EnvironmentVariables.Remove(saEnvironment[i]);
                if (saEnvironment[i + 1] != null)
                {
                    psi.EnvironmentVariables[saEnvironment[i]] = saEnvironment[i + 1];
                }
            }
            return Process.Start(psi);
        }

        public static int WaitForExit(Process p)
        {
            // After 60 seconds every process whose command line contains WelroMex.exe is killed as
            // well, since PrinterManager starts WelroMex as its own child and killing p alone
            // would leave it running; Assert.Fail then throws.
            if (!p.WaitForExit(60000))
            {
                Process.Start("pkill", "-f WelroMex.exe").WaitForExit();
                p.Kill();
                Assert.Fail("WelroMex did not end");
            }
            return p.ExitCode;
        }

        /// <summary>
        /// Sends the files as a print job through stubs/PrinterManager; returns the job key.
        /// </summary>
        public static string RunJob(string sSettingsKey, int iFileFormat, string[] saFiles, params string[] saEnvironment)
        {
            // First call: key Software\WelroMexTests\Job1; with settings key S, format 2 and file
            // f the arguments read "Software\WelroMexTests\Job1" "S" 2 "f".
            string sJobKey = "Software\\WelroMexTests\\Job" + (++iJobCount);
            string sArguments = string.Format("\"{0}\" \"{1}\" {2}", sJobKey, sSettingsKey, iFileFormat);
            foreach (string sFile in saFiles)
            {
                sArguments += " \"" + sFile + "\"";
            }
            // PrinterManager returns WelroMex's exit code, so the job must end with 0.
            Assert.AreEqual(0, WaitForExit(Start("PrinterManager.exe", sArguments, saEnvironment)));
            return sJobKey;
        }

        public static string NewFolder()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "welromex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        public static string WriteFile(string sFolder, string sName, string sText)
        {
            string sFile = Path.Combine(sFolder, sName);
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));
            File.WriteAllText(sFile, sText);
            return sFile;
        }

        // Windows' form of a path, as the printer manager writes it
        public static string WindowsPath(string sPath)
        {
            return sPath.Replace('/', '\\');
        }

        #endregion Processes

        #region Mail

        /// <summary>
        /// The message with this subject that the SMTP server has stored.
        /// </summary>
        public static string FindMail(string sSubject)
        {
            string sMail = null;
            // Retried for up to 30 seconds; the first file, in the order Directory.GetFiles
            // returns, with a matching Subject line wins.
            WaitFor(delegate
            {
                foreach (string sFile in Directory.GetFiles(Path.Combine(MailDir, "new")))
                {
                    string sText = File.ReadAllText(sFile);
                    // Multiline anchors make the whole Subject line match, with an optional CR
                    // before the line end; the subject is escaped, so its characters count
                    // literally.
                    if (Regex.IsMatch(sText, "^Subject: " + Regex.Escape(sSubject) + "\r?$", RegexOptions.Multiline))
                    {
                        sMail = sText;
                        return true;
                    }
                }
                return false;
            }, 30, "a mail with subject " + sSubject);
            return sMail;
        }

        public static string Header(string sMail, string sName)
        {
            // sName goes into the pattern unescaped; the first such line counts, continuation
            // lines are not joined, and a missing header gives null.
            Match m = Regex.Match(sMail, "^" + sName + ": (.*?)\r?$", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : null;
        }

        public static byte[] Attachment(string sMail, string sFileName)
        {
            // Expects the filename parameter to end its line and be followed by a blank line, then
            // takes the base64 lines up to the next blank line; FromBase64String skips the line
            // breaks.
            Match m = Regex.Match(sMail, "filename=\"?" + Regex.Escape(sFileName) + "\"?\r?\n\r?\n([A-Za-z0-9+/=\r\n]+?)\r?\n\r?\n");
            Assert.IsTrue(m.Success, "No attachment " + sFileName);
            return Convert.FromBase64String(m.Groups[1].Value);
        }

        public static List<string> ZipEntries(byte[] baZip)
        {
            List<string> lEntries = new List<string>();
            using (ZipArchive za = new ZipArchive(new MemoryStream(baZip)))
            {
                foreach (ZipArchiveEntry zae in za.Entries)
                {
                    lEntries.Add(zae.FullName);
                }
            }
            return lEntries;
        }

        #endregion Mail

        #region In this process

        /// <summary>
        /// Answers each message box with OK and keeps its text in Messages.
        /// </summary>
        public static void CloseMessageBoxes()
        {
            Messages.Clear();
            if (tCloser != null)
            {
                return;
            }
            HashSet<Form> hsAnswered = new HashSet<Form>();
            tCloser = new System.Windows.Forms.Timer();
            // A Windows Forms timer ticks only while this thread pumps messages, as in WaitFor or
            // a message box's own loop.
            tCloser.Interval = 100;
            tCloser.Tick += delegate
            {
                // Iterates a copy, since closing a form can change Application.OpenForms.
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    // Matches the message box form by class name and reads its private msgbox_text
                    // field; hsAnswered keeps a box that is still closing from being recorded
                    // twice.
                    if (f.GetType().Name == "MessageBoxForm" && hsAnswered.Add(f))
                    {
                        Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.DialogResult = DialogResult.OK;
                    }
                }
            };
            tCloser.Start();
        }

        /// <summary>
        /// Pumps the form messages until the condition holds.
        /// </summary>
        public static void WaitFor(Func<bool> fCondition, int iSeconds, string sWhat)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
            // A condition that already holds returns at once; otherwise each round pumps messages
            // and sleeps 20 ms.
            while (!fCondition())
            {
                if (DateTime.Now > dtEnd)
                {
                    Assert.Fail("Timed out waiting for " + sWhat);
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Control<T>(Form f, string sName) where T : Control
        {
            // Searches child controls too; no match makes the [0] throw IndexOutOfRangeException.
            return (T)f.Controls.Find(sName, true)[0];
        }

        static Type GetType(string sType)
        {
            // Names are relative to the WelroMex namespace in the assembly holding frmSettings; an
            // unknown name gives null, which fails later in the caller.
            return typeof(frmSettings).Assembly.GetType("WelroMex." + sType);
        }

        public static object Call(string sType, string sMethod, params object[] oaArguments)
        {
            return Invoke(GetType(sType), null, sMethod, oaArguments);
        }

        public static object CallOn(object oTarget, string sMethod, params object[] oaArguments)
        {
            return Invoke(oTarget.GetType(), oTarget, sMethod, oaArguments);
        }

        // Picks the method by its name and number of parameters
        static object Invoke(Type tType, object oTarget, string sMethod, object[] oaArguments)
        {
            // Searches public and private, static and instance methods and calls the first one
            // found with the right parameter count; a static method gets a null target.
            foreach (MethodInfo mi in tType.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (mi.Name == sMethod && mi.GetParameters().Length == oaArguments.Length)
                {
                    return mi.Invoke(oTarget, oaArguments);
                }
            }
            throw new MissingMethodException(tType.Name, sMethod);
        }

        public static object New(string sType)
        {
            return Activator.CreateInstance(GetType(sType), true);
        }

        public static object Get(string sType, string sField)
        {
            return GetType(sType).GetField(sField, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        /// <summary>
        /// Sets a static field; a text is parsed for an enumeration field.
        /// </summary>
        public static void Set(string sType, string sField, object oValue)
        {
            FieldInfo fi = GetType(sType).GetField(sField, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // An enum field needs its value as a string holding a member name; other fields take
            // oValue as it is.
            fi.SetValue(null, fi.FieldType.IsEnum ? Enum.Parse(fi.FieldType, (string)oValue) : oValue);
        }

        public static void SetOn(object oTarget, string sField, object oValue)
        {
            oTarget.GetType().GetField(sField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(oTarget, oValue);
        }

        #endregion In this process
    }
}
