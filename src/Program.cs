/*
 * Runs an e-mail sending utility: it reads a job and its settings from the registry, gathers the
 * attachment files (zipping them, or downloading one from an http address), and sends them through
 * MAPI or SMTP, or else opens the settings form. Main picks a mode from the argument count in
 * Init, loads flags in ReadSettings, may switch from MAPI to SMTP, then calls InitMail, which
 * fills the shared static recipient, subject, body and attachment fields before SendEmailWithMAPI
 * or the SMTP path runs. SMTP results arrive through the EMailSent event: EMailSendingCompleted
 * reports the outcome and clears SendingInProgress, which WaitForEndOfSending polls in silent
 * mode. All state lives in static fields, so ReadSettings must run before InitMail, and InitMail
 * before any sending method. After sending, the temporary ZIP is deleted, and in single-argument
 * mode the per-job registry key is deleted as well.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using System.IO;
using Microsoft.Win32;
using SevenZip;

namespace WelroMex
{
    static class Program
    {
        #region Enumerations

        // User interface modes
        public enum UIModes
        {
            /// <summary>
            /// The enum's zero value, so UIMode holds it until Init assigns a mode; a failed Init
            /// leaves it here, which lets RaiseFinishingEvent still set the named event.
            /// </summary>
            Access_Settings,
            Sending_Mail,
            Sending_Mail_BrowserPlugin
        };

        // Sender clients
        public enum SenderClients
        {
            /// <summary>
            /// MAPI is the enum's zero value, so ReadSettings leaves SenderClient on MAPI when the
            /// stored client number is neither 0 nor 1.
            /// </summary>
            MAPI,
            SMTP
        };

        #endregion Enumerations

        #region Constants

        // File formats for HTML archive
        const int FFR_HTML = 37;
        /// <summary>
        /// InitAttachments picks an image extension by FileFormat - FFR_HTML_GIF from a gif, png,
        /// jpg, bmp table and tests the range FFR_HTML_GIF..FFR_HTML_BMP, so these four must stay
        /// consecutive in that order; 28 gives index 2, ".jpg".
        /// </summary>
        const int FFR_HTML_GIF = 26;
        const int FFR_HTML_PNG = 27;
        const int FFR_HTML_JPG = 28;
        const int FFR_HTML_BMP = 29;

        // File formats for XML archive
        const int FFR_XML_GIF = 31;
        /// <summary>
        /// The XML formats are tested as the inclusive range FFR_XML_GIF..FFR_XML_PDF, so they must
        /// stay consecutive and apart from the HTML image range; then at most one companion-file
        /// rule applies to a format.
        /// </summary>
        const int FFR_XML_PNG = 32;
        const int FFR_XML_JPG = 33;
        const int FFR_XML_BMP = 34;
        const int FFR_XML_PDF = 35;

        // Folder id of SHGetFolderPath for the user's application data folder
        const int CSIDL_APPDATA = 26;

        #endregion Constants

        #region Private and public global variables

        /// <summary>
        /// Created by MAPIAvailable during the MAPI check and reused by SendEmailWithMAPI, which
        /// terminates and clears it after sending.
        /// </summary>
        public static MAPI Mapi;

        /// <summary>
        /// Chosen in Init from the number of command-line arguments; ReadSettings, InitMail,
        /// SendEmail and CheckSMTPSettings use it to pick the registry key they read.
        /// </summary>
        public static UIModes UIMode;

        /// <summary>
        /// Main may switch it from MAPI to SMTP when MAPI can't be initialized, and then sends
        /// through whichever client it holds after InitMail.
        /// </summary>
        public static SenderClients SenderClient;
        /// <summary>
        /// WriteLogs and LoggingDir are filled only by ReadSettings, so they hold their defaults
        /// until it has run.
        /// </summary>
        public static bool WriteLogs;
        public static string LoggingDir;
        public static bool SendMailSilently;
        /// <summary>
        /// Set by Main before a silent SMTP send, cleared by EMailSendingCompleted and polled by
        /// WaitForEndOfSending; it is the only link between the send call and the wait loop.
        /// </summary>
        public static bool SendingInProgress;
        /// <summary>
        /// Written by EMailSendingCompleted: true only when the send neither failed nor was
        /// cancelled.
        /// </summary>
        public static bool SendingOK;

        /// <summary>
        /// Number of attachments in the job: read from the job key in single-argument mode and
        /// fixed at 1 for the browser plugin; more than three forces a ZIP attachment.
        /// </summary>
        public static int FileCount;
        public static int FileFormat;
        /// <summary>
        /// Folder of the most recently processed attachment; attachment names are stored bare and
        /// rejoined with this folder when sending, so every attachment is looked up here.
        /// </summary>
        public static string FilePath;

        /// <summary>
        /// True for the plain HTML format or for more than three files; then only the ZIP file is
        /// attached, and MissingFilesFromZIP is reported instead of MissingFiles.
        /// </summary>
        public static bool ZIPAttachment;
        public static string ZIPFileName;
        public static string ZIPFileNameWithPath;

        /// <summary>
        /// Bare file names without a folder; cleared at the start of each InitAttachments call.
        /// </summary>
        public static List<string> Attachments = new List<string>();

        /// <summary>
        /// Each entry is a quoted path followed by CRLF; an empty string means that nothing is
        /// missing.
        /// </summary>
        public static string MissingFiles;
        public static string MissingFilesFromZIP;

        public static EMail Email;
        /// <summary>
        /// Passed unchanged to EMail.PriorityIndex by SendEmail; the MAPI path doesn't use it.
        /// </summary>
        public static int Priority;

        /// <summary>
        /// The recipient fields hold semicolon-separated address lists that AddEmailAddresses
        /// splits; sSender is used only as the SMTP display name.
        /// </summary>
        public static string sSender;
        public static string sTOs;
        public static string sCCs;
        public static string sBCCs;

        public static string sSubject;
        public static string sBody;

        /// <summary>
        /// ANSI entry point that writes the folder path into the supplied StringBuilder;
        /// InitAttachments gives it a 260-character buffer and treats certain return values as
        /// failure.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "SHGetFolderPathA")]
        private static extern long SHGetFolderPath(int hwndOwner, int nFolder, int hToken, int dwFlags, [In, Out] System.Text.StringBuilder pszPath);

        #endregion Private and public global variables

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Check WelroMex.exe is running
            Process[] pAllProcesses = Process.GetProcessesByName("WelroMex");
            // GetProcessesByName includes this process, so a count above one means another copy is
            // already running; this one then exits with code 1 before reading anything.
            if (pAllProcesses.Length > 1)
            {
                Environment.Exit(1);
            }

            // Check is any key for parameter
            if (!Init())
            {
                // Init fails only before it assigns UIMode, so the mode is still Access_Settings
                // here and RaiseFinishingEvent sets the named event before the exit.
                RaiseFinishingEvent();
                Environment.Exit(1);
            }

            // No Common.WriteLog here!!!
            ReadSettings();

            // Both sending modes share the rest of the flow; they differ only in how the registry
            // keys and the attachment are found.
            if (UIMode == UIModes.Sending_Mail || UIMode == UIModes.Sending_Mail_BrowserPlugin)
            {
                // MAPI?
                if (SenderClient == SenderClients.MAPI && !MAPIAvailable())
                {
                    // Send with SMTP
                    SenderClient = SenderClients.SMTP;

                    // Send mail silently
                    if (SendMailSilently)
                    {
                        // In silent mode there is no prompt: the switch to SMTP is only logged,
                        // and a missing SMTP server setting ends the run after the job key is
                        // removed.
                        Common.WriteLog("Couldn't initialize MAPI! Sending with SMTP.");
                        if (!CheckSMTPSettings(true))
                        {
                            Common.WriteLog("Couldn't send with SMTP! SMTP settings needed to be set first.");
                            RemoveRegistryKey();
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        bool bShow = false;
                        string sMsg = "Couldn't initialize MAPI! Do you want to send e-mail with SMTP?";

                        // Loops until a usable SMTP server is stored or the user answers No.
                        while (!bShow)
                        {
                            DialogResult dr = System.Windows.Forms.MessageBox.Show(sMsg, "E-mail sending utility", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (dr == DialogResult.Yes)
                            {
                                // CheckSMTPSettings(true) shows its own warning when the server
                                // setting is empty, before the settings form opens.
                                if (CheckSMTPSettings(true))
                                {
                                    bShow = true;
                                }
                                else
                                {
                                    // Show settings form
                                    Application.Run(new frmSettings());

                                    // Passes false so the warning isn't repeated right after the
                                    // form closes; a passing check ends the loop, otherwise the
                                    // shorter question is asked again.
                                    if (CheckSMTPSettings(false))
                                    {
                                        bShow = true;
                                    }

                                    sMsg = "Do you want to send e-mail with SMTP?";
                                }
                            }
                            else
                            {
                                // Answering No ends the run with exit code 0 after the job key is
                                // removed; InitMail hasn't run yet, so no ZIP exists to delete.
                                Common.WriteLog("E-mail has not been sent!");
                                MessageBox.Show("E-mail has not been sent!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                RemoveRegistryKey();
                                Environment.Exit(0);
                            }
                        }
                    }
                }

                // Init mail
                InitMail();

                // MAPI?
                if (SenderClient == SenderClients.MAPI)
                {
                    // Send e-mail with MAPI
                    SendEmailWithMAPI();
                }

                // SMTP?
                if (SenderClient == SenderClients.SMTP)
                {
                    // Silently
                    if (SendMailSilently)
                    {
                        // Set before SendEmail, so a completion handled during that call, which
                        // clears the flag, isn't overwritten afterwards and the loop can end. If
                        // SendEmail returns false, no event is expected and the wait is skipped.
                        SendingInProgress = true;
                        // SMTP sending finishes through the EMailSent event. The loop below pumps
                        // messages until EMailSendingCompleted clears SendingInProgress.
                        if (SendEmail())
                        {
                            WaitForEndOfSending();
                        }
                    }
                    else
                    {
                        // Show frmSendEmail
                        Application.Run(new frmSendEmail());
                    }
                }

                // Runs after both MAPI and SMTP sends; RemoveRegistryKey acts only in
                // single-argument mode.
                RemoveRegistryKey();
                DeleteZIPFile();
            }

            // The two UIMode checks exclude each other, so the settings form opens only in
            // settings mode and never after a send.
            if (UIMode == UIModes.Access_Settings)
            {
                // Show settings form
                Application.Run(new frmSettings());
            }
        }

        /// <summary>
        /// Index 0 of GetCommandLineArgs is the program path, so a length of 2 means one user
        /// argument: one argument is a send job, two open the settings, and three are the browser
        /// plugin, with the file or URL in the third. Any other count shows an error and returns
        /// false without assigning UIMode.
        /// </summary>
        static bool Init()
        {
            if (Environment.GetCommandLineArgs().Length == 2)
            {
                UIMode = UIModes.Sending_Mail;
            }
            else if (Environment.GetCommandLineArgs().Length == 3)
            {
                UIMode = UIModes.Access_Settings;
            }
            else if (Environment.GetCommandLineArgs().Length == 4)
            {
                UIMode = UIModes.Sending_Mail_BrowserPlugin;
            }
            else
            {
                MessageBox.Show("Bad parameters in command line: " + Environment.CommandLine, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            RegistryHandler rh = new RegistryHandler();
            // In every mode the first argument names a registry key.
            rh.KeyName = Environment.GetCommandLineArgs()[1];
            rh.CheckKeyExists();
            rh = null;

            return true;
        }

        /// <summary>
        /// Points the handler at the settings subkey for the mode and reads the sender client, the
        /// silent flag and the logging settings. In single-argument mode the job key first supplies
        /// the attachment count and a Settings value naming the parent key, and RegistryNames[1] is
        /// appended to that; in the other modes the first argument is the parent key itself. The
        /// last three settings are read from whichever key was selected.
        /// </summary>
        public static void ReadSettings()
        {
            RegistryHandler rh = new RegistryHandler();

            if (UIMode == UIModes.Sending_Mail)
            {
                rh.KeyName = Environment.GetCommandLineArgs()[1];
                // Convert.ToInt16 throws a FormatException for non-numeric text, which stops the
                // program before any sending.
                FileCount = Convert.ToInt16(rh.GetValue(RegistryHandler.RegistryNameIDs.AttachmentCount));

                rh.KeyName = rh.GetValue(RegistryHandler.RegistryNameIDs.Settings) + "\\" + RegistryHandler.RegistryNames[1];

                // Sender client
                if (Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SenderClient)) == 0)
                {
                    SenderClient = SenderClients.MAPI;
                }
                if (Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SenderClient)) == 1)
                {
                    SenderClient = SenderClients.SMTP;
                }
            }

            if (UIMode == UIModes.Sending_Mail_BrowserPlugin)
            {
                FileCount = 1;

                rh.KeyName = Environment.GetCommandLineArgs()[1] + "\\" + RegistryHandler.RegistryNames[1];

                // Sender client
                if (Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SenderClient)) == 0)
                {
                    SenderClient = SenderClients.MAPI;
                }
                if (Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SenderClient)) == 1)
                {
                    SenderClient = SenderClients.SMTP;
                }
            }

            if (UIMode == UIModes.Access_Settings)
            {
                rh.KeyName = Environment.GetCommandLineArgs()[1] + "\\" + RegistryHandler.RegistryNames[1];
            }

            // Only the exact text "Yes" turns these flags on; any other value, including "yes",
            // leaves them false.
            SendMailSilently = (rh.GetValue(RegistryHandler.RegistryNameIDs.EmailSendSilently) == "Yes");

            // Logging?
            WriteLogs = (rh.GetValue(RegistryHandler.RegistryNameIDs.LoggingEnabled) == "Yes");

            // Logging directory
            LoggingDir = rh.GetValue(RegistryHandler.RegistryNameIDs.LoggingDirectory);

            rh = null;
        }

        /// <summary>
        /// Gathers the attachments from the job key, then points the same handler at the settings
        /// subkey and fills the sender, recipients, subject and body. Silent mode reads the
        /// configured Email values. Interactive mode reads the LastEmail values that SendEmail
        /// stores, so it starts from the previous interactive send.
        /// </summary>
        static void InitMail()
        {

            RegistryHandler rhRegistryHandler = new RegistryHandler();
            rhRegistryHandler.KeyName = Environment.GetCommandLineArgs()[1];

            // Must run while KeyName is still the first argument's key, because InitAttachments
            // reads the file format and the attachment paths from it.
            InitAttachments(rhRegistryHandler);

            if (UIMode == UIModes.Sending_Mail_BrowserPlugin)
            {
                rhRegistryHandler.KeyName = Environment.GetCommandLineArgs()[1] + "\\" + RegistryHandler.RegistryNames[1];
            }
            else
            {
                // GetValue runs before KeyName changes, so it still reads the Settings value from
                // the job key.
                rhRegistryHandler.KeyName = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.Settings) + "\\" + RegistryHandler.RegistryNames[1];
            }

            if (SendMailSilently)
            {
                // Silently
                sSender = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.EmailSender);
                sTOs = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.EmailTo);
                sCCs = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.EmailCc);
                sBCCs = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.EmailBcc);
                sSubject = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.EmailSubject);
                sBody = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.EmailBody);
            }
            else
            {
                // Show frmSendEmail
                sSender = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.LastEmailSender);
                sTOs = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.LastEmailTo);
                sCCs = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.LastEmailCc);
                sBCCs = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.LastEmailBcc);
                sSubject = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.LastEmailSubject);
                sBody = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.LastEmailBody);
            }
        }

        /// <summary>
        /// The MAPI object stays in Mapi even when initialization fails; Main then switches to SMTP
        /// and SendEmailWithMAPI isn't reached.
        /// </summary>
        static bool MAPIAvailable()
        {
            Mapi = new MAPI();
            return Mapi.InitMapi();
        }

        /// <summary>
        /// Builds Attachments, MissingFiles and MissingFilesFromZIP for FileCount files, and in ZIP
        /// mode writes a temporary ZIP holding each file with its companions. For each file it
        /// takes the path (downloading it first when the browser plugin passes an http address) and
        /// splits it into FilePath and a name. It then adds the file to the ZIP, or lists it for
        /// separate attachment with its .xml or image companion. Missing files are recorded rather
        /// than stopping the loop, and one warning box is shown at the end.
        /// </summary>
        static void InitAttachments(RegistryHandler rhRegistryHandler)
        {
            Attachments.Clear();

            // The compressor loads 7z.dll from the executable's folder; its path is set before the
            // compressor is created.
            SevenZip.SevenZipBase.SetLibraryPath(Application.StartupPath + "\\" + "7z.dll");
            SevenZip.SevenZipCompressor szc = new SevenZip.SevenZipCompressor();
            szc.ArchiveFormat = SevenZip.OutArchiveFormat.Zip;

            // Get settings

            FileFormat = Convert.ToInt16(rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.FileFormat));
            // For example, FileFormat 37 with one file, or any format with four files, makes a
            // ZIP; format 33 with two files attaches them separately.
            ZIPAttachment = (FileFormat == FFR_HTML || FileCount > 3);
            string sZIPFileName = "";
            string sZIPFileNameWithPath = "";

            // Get log filenames
            MissingFiles = "";
            MissingFilesFromZIP = "";

            for (int i = 1; i <= FileCount; i++)
            {
                string sCurrentFileName;
                // FileCount is 1 in this mode, so the loop runs once, with the third argument as
                // the source.
                if (UIMode == UIModes.Sending_Mail_BrowserPlugin)
                {
                    // Cut filename from first argument
                    sCurrentFileName = Environment.GetCommandLineArgs()[3];
                    int iURLSep = sCurrentFileName.LastIndexOf("\\");
                    if (iURLSep == -1)
                    {
                        iURLSep = sCurrentFileName.LastIndexOf("/");
                    }
                    // The downloaded file keeps the part of the address after the last backslash,
                    // or after the last slash if there is no backslash. When neither exists,
                    // iURLSep is -1 and the whole string is used.
                    string sURLFileName = sCurrentFileName.Substring(iURLSep + 1, sCurrentFileName.Length - 1 - iURLSep);

                    // Save file to local drive
                    if (sCurrentFileName.Substring(0, 4) == "http")
                    {
                        // 260 characters is the Windows MAX_PATH size that SHGetFolderPath expects
                        // for its output buffer.
                        System.Text.StringBuilder sbSHPath = new System.Text.StringBuilder(260);
                        // The downloaded file goes into the application data folder.
                        long l = SHGetFolderPath(0, CSIDL_APPDATA, 0, 0, sbSHPath);

                        // On these return values the method shows an error and returns early,
                        // leaving Attachments empty and the ZIP name fields unset.
                        if (l == 1 || l == 2147500037L)
                        {
                            MessageBox.Show("Cannot read user app data directory", "Error");
                            return;
                        }
                        String sDestinationFileName = sbSHPath.ToString() + "\\" + sURLFileName;
                        // SaveFileFromURL rethrows download errors, and they aren't caught here,
                        // so a failed download ends InitAttachments.
                        SaveFileFromURL(sCurrentFileName, sDestinationFileName, 15);
                        // From here on, the downloaded local copy is handled like any other
                        // attachment path.
                        sCurrentFileName = sDestinationFileName;
                    }
                }
                else
                {
                    rhRegistryHandler.AttachmentIndex = i;
                    sCurrentFileName = rhRegistryHandler.GetValue(RegistryHandler.RegistryNameIDs.Attachment);
                }
                // Splits at the last backslash, so the path must contain one: C:\Out\Report.pdf
                // gives FilePath "C:\Out" and sFileName "Report.pdf", and dropping the last four
                // characters gives sMainFileName "Report".
                int iSep = sCurrentFileName.LastIndexOf("\\");
                FilePath = sCurrentFileName.Substring(0, iSep);
                string sFileName = sCurrentFileName.Substring(iSep + 1, sCurrentFileName.Length - (iSep + 1));
                string sMainFileName = sFileName.Substring(0, sFileName.Length - 4);

                if (ZIPAttachment)
                {
                    // Create ZIP file name

                    if (sMainFileName.LastIndexOf(")") == sMainFileName.Length - 1)
                    {
                        if (FileCount == 1)
                        {
                            sZIPFileName = sMainFileName + ".zip";
                        }
                        else
                        {
                            iSep = sMainFileName.LastIndexOf("(");
                            string sCounter = sMainFileName.Substring(iSep, sMainFileName.Length - iSep);
                            // For several files, the seven characters before "(" are dropped and
                            // the counter is kept after a space: "ABCDEFGHIJ(2)" has "(" at index
                            // 10 and gives "ABC (2).zip".
                            sZIPFileName = sMainFileName.Substring(0, iSep - 7) + " " + sCounter + ".zip";
                        }
                    }
                    else
                    {
                        if (FileCount == 1)
                        {
                            sZIPFileName = sMainFileName + ".zip";
                        }
                        else
                        {
                            // For several files without a counter, the last six characters are
                            // dropped, so "ABCDEFGHIJ" gives "ABCD.zip"; each pass recomputes the
                            // name, and the last one is kept.
                            sZIPFileName = sMainFileName.Substring(0, sMainFileName.Length - 6) + ".zip";
                        }
                    }

                    // Zip file
                    sZIPFileNameWithPath = Path.GetTempPath() + sZIPFileName;
                    if (szc == null)
                    {
                        szc = new SevenZip.SevenZipCompressor();
                        szc.ArchiveFormat = SevenZip.OutArchiveFormat.Zip;
                    }

                    // The first successful CompressFiles creates the archive in the temp folder;
                    // switching CompressionMode to Append makes later calls add to it instead of
                    // replacing it. A missing file is logged and listed, and the loop goes on.
                    if (Common.CheckFileExists(sCurrentFileName))
                    {
                        szc.CompressFiles(sZIPFileNameWithPath, sCurrentFileName);
                        szc.CompressionMode = SevenZip.CompressionMode.Append;
                    }
                    else
                    {
                        Common.WriteLog("File not found for zipping: '" + sCurrentFileName + "'");
                        MissingFilesFromZIP += string.Format("'{0}'\r\n", sCurrentFileName);
                    }

                    // XML formats bring the .xml companion of the first file, HTML image formats each
                    // page's image, named as for single attachments below
                    string sCompanionFile = "";
                    // For XML formats only the first pass adds the .xml file, named from the file
                    // name minus its last ten characters; the two format ranges don't overlap, so
                    // at most one companion is chosen.
                    if (i == 1 && FFR_XML_GIF <= FileFormat && FileFormat <= FFR_XML_PDF)
                    {
                        sCompanionFile = sFileName.Substring(0, sFileName.Length - 10) + ".xml";
                    }
                    if (FFR_HTML_GIF <= FileFormat && FileFormat <= FFR_HTML_BMP)
                    {
                        // The extension is picked by its offset from FFR_HTML_GIF: FileFormat 27
                        // gives index 1 and "Report.png".
                        sCompanionFile = sMainFileName + new string[] { ".gif", ".png", ".jpg", ".bmp" }[FileFormat - FFR_HTML_GIF];
                    }
                    // A missing companion is only listed, not logged.
                    if (sCompanionFile != "")
                    {
                        if (Common.CheckFileExists(FilePath + "\\" + sCompanionFile))
                        {
                            szc.CompressFiles(sZIPFileNameWithPath, FilePath + "\\" + sCompanionFile);
                            szc.CompressionMode = SevenZip.CompressionMode.Append;
                        }
                        else
                        {
                            MissingFilesFromZIP += string.Format("'{0}'\r\n", FilePath + "\\" + sCompanionFile);
                        }
                    }

                    // The plain HTML format also packs the stylesheet, the "_items" folder and the
                    // web fonts named in the .htm and .css files, each only if it exists.
                    if (FileFormat == FFR_HTML)
                    {
                        string sMainFileNameHTM = sMainFileName + ".htm";
                        string sMainFileNameCSS = sMainFileName + ".css";
                        string sMainFileNameDIR = sMainFileName + "_items";

                        if (Common.CheckFileExists(FilePath + "\\" + sMainFileNameCSS))
                        {
                            szc.CompressFiles(sZIPFileNameWithPath, FilePath + "\\" + sMainFileNameCSS);
                        }
                        if (Common.CheckFolderIsNotEmpty(FilePath + "\\" + sMainFileNameDIR))
                        {
                            // PreserveDirectoryRoot keeps the "_items" folder name as the root of
                            // its entries inside the ZIP; it is reset afterwards for the later
                            // single-file additions.
                            szc.PreserveDirectoryRoot = true;
                            szc.CompressDirectory(FilePath + "\\" + sMainFileNameDIR, sZIPFileNameWithPath);
                            szc.PreserveDirectoryRoot = false;
                        }

                        // The existence check comes first because GetFontFiles returns null for a
                        // missing file, and foreach can't iterate null. The font names come
                        // without an extension, and each may exist as .ttf, .eot, both or neither.
                        if (Common.CheckFileExists(FilePath + "\\" + sMainFileNameHTM))
                        {
                            string[] arrFontFiles = GetFontFiles(FilePath + "\\" + sMainFileNameHTM);
                            foreach (string sFontFile in arrFontFiles)
                            {
                                if (Common.CheckFileExists(FilePath + "\\" + sFontFile + ".ttf"))
                                {
                                    szc.CompressFiles(sZIPFileNameWithPath, FilePath + "\\" + sFontFile + ".ttf");
                                }
                                if (Common.CheckFileExists(FilePath + "\\" + sFontFile + ".eot"))
                                {
                                    szc.CompressFiles(sZIPFileNameWithPath, FilePath + "\\" + sFontFile + ".eot");
                                }
                            }
                        }

                        if (Common.CheckFileExists(FilePath + "\\" + sMainFileNameCSS))
                        {
                            string[] arrFontFiles = GetFontFiles(FilePath + "\\" + sMainFileNameCSS);
                            foreach (string sFontFile in arrFontFiles)
                            {
                                if (Common.CheckFileExists(FilePath + "\\" + sFontFile + ".ttf"))
                                {
                                    szc.CompressFiles(sZIPFileNameWithPath, FilePath + "\\" + sFontFile + ".ttf");
                                }
                                if (Common.CheckFileExists(FilePath + "\\" + sFontFile + ".eot"))
                                {
                                    szc.CompressFiles(sZIPFileNameWithPath, FilePath + "\\" + sFontFile + ".eot");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Create XML file name
                    if (FileFormat == FFR_XML_GIF || FileFormat == FFR_XML_PNG || FileFormat == FFR_XML_JPG || FileFormat == FFR_XML_BMP || FileFormat == FFR_XML_PDF)
                    {
                        if (i == 1)
                        {
                            // The last ten characters of the full file name are replaced by
                            // ".xml"; a name shorter than ten characters makes Substring throw.
                            string sXMLFile = sFileName.Substring(0, sFileName.Length - 10) + ".xml";

                            if (sXMLFile != "")
                            {
                                if (Common.CheckFileExists(FilePath + "\\" + sXMLFile))
                                {
                                    Attachments.Add(sXMLFile);
                                }
                                else
                                {
                                    MissingFiles += string.Format("'{0}'\r\n", FilePath + "\\" + sXMLFile);
                                }
                            }
                        }
                    }

                    // The name is added even when the file is missing; the missing path is also
                    // recorded in MissingFiles.
                    Attachments.Add(sFileName);

                    if (!Common.CheckFileExists(sCurrentFileName))
                    {
                        MissingFiles += string.Format("'{0}'\r\n", sCurrentFileName);
                    }

                    // Create image file name
                    string sImageFile = "";
                    // HTML image formats attach the page image named after the main file, for
                    // example "Report.gif" for FFR_HTML_GIF.
                    if (FileFormat == FFR_HTML_GIF)
                    {
                        sImageFile = sMainFileName + ".gif";
                    }
                    if (FileFormat == FFR_HTML_PNG)
                    {
                        sImageFile = sMainFileName + ".png";
                    }
                    if (FileFormat == FFR_HTML_JPG)
                    {
                        sImageFile = sMainFileName + ".jpg";
                    }
                    if (FileFormat == FFR_HTML_BMP)
                    {
                        sImageFile = sMainFileName + ".bmp";
                    }

                    if (sImageFile != "")
                    {
                        if (Common.CheckFileExists(FilePath + "\\" + sImageFile))
                        {
                            Attachments.Add(sImageFile);
                        }
                        else
                        {
                            MissingFiles += string.Format("'{0}'\r\n", FilePath + "\\" + sImageFile);
                        }
                    }
                }
            }

            // Add ZIP into attachment
            if (ZIPAttachment)
            {
                // Only the last computed ZIP name is kept; SendEmail, SendEmailWithMAPI,
                // GetAttachmentString and DeleteZIPFile all use it.
                ZIPFileName = sZIPFileName;
                ZIPFileNameWithPath = sZIPFileNameWithPath;
                Attachments.Add(sZIPFileName);

                // Display warning about files not found for zipping
                if (MissingFilesFromZIP != "")
                {
                    MessageBox.Show("Files not found for zipping:\r\n" + MissingFilesFromZIP, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                // Display warning about files not found for attaching
                if (MissingFiles != "")
                {
                    MessageBox.Show("Files not found for attaching:\r\n" + MissingFiles, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // Clear
            szc = null;
        }

        /// <summary>
        /// Validates the three address lists and the SMTP server setting, builds an EMail from the
        /// settings key and the static fields, and calls SendMail. It returns false on any
        /// validation failure or when SendMail reports an error. On true, the outcome is reported
        /// by EMailSendingCompleted, which is attached to EMailSent here.
        /// </summary>
        public static bool SendEmail()
        {
            // The first list that fails ends the method before any EMail object is created.
            if (!Common.ValidateEmailAddresses(sTOs, true, false))
            {
                return false;
            }
            if (!Common.ValidateEmailAddresses(sCCs, false, false))
            {
                return false;
            }
            if (!Common.ValidateEmailAddresses(sBCCs, false, false))
            {
                return false;
            }

            if (!CheckSMTPSettings(true))
            {
                return false;
            }

            RegistryHandler rh = new RegistryHandler();
            if (UIMode == UIModes.Sending_Mail)
            {
                rh.KeyName = Environment.GetCommandLineArgs()[1];
                rh.KeyName = rh.GetValue(RegistryHandler.RegistryNameIDs.Settings) + "\\" + RegistryHandler.RegistryNames[1];
            }
            if (UIMode == UIModes.Sending_Mail_BrowserPlugin)
            {
                rh.KeyName = Environment.GetCommandLineArgs()[1] + "\\" + RegistryHandler.RegistryNames[1];
            }

            // Create email object
            Email = new EMail();
            // The handler is attached before SendMail so the completion can't arrive unhandled; it
            // clears SendingInProgress, which Main waits on in silent mode.
            Email.EMailSent += new DelegateEMailSent(EMailSendingCompleted);

            // Get SMTP params
            Email.SMTPServer = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPServer);
            Email.SMTPPort = Convert.ToInt32(rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPPort));
            Email.SMTPUserName = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPUserName);

            // The stored password passes through Common.ShuffleChars and then Common.HexToString
            // before it is given to the SMTP client.
            string sPassword = rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPPassword);
            sPassword = Common.ShuffleChars(sPassword);
            Email.SMTPPassword = Common.HexToString(sPassword);

            Email.SMTPEnableSSL = (rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPEnableSSL) == "Yes");

            // Get Email data
            Email.FromAddress = Email.SMTPUserName;
            Email.FromName = sSender;
            Email.PriorityIndex = Priority;

            // Types 0, 1 and 2 send the lists to To, Cc and Bcc.
            AddEmailAddresses(ref Email, 0, sTOs);
            AddEmailAddresses(ref Email, 1, sCCs);
            AddEmailAddresses(ref Email, 2, sBCCs);

            // Add attachment
            string sMissingFiles = "";
            if (ZIPAttachment)
            {
                // In ZIP mode the single archive is attached, and the files that couldn't be
                // zipped make up the missing list.
                if (ZIPFileNameWithPath != "")
                {
                    if (!Email.AddAttachment(ZIPFileNameWithPath))
                    {
                        Common.WriteLog(Email.LastError);
                    }
                }
                sMissingFiles = MissingFilesFromZIP;
            }
            else
            {
                foreach (string sAttachmentOne in Attachments)
                {
                    // Each name is rejoined with FilePath; a failed AddAttachment records the bare
                    // name and logs the EMail error, and the mail still goes out.
                    string sAttachmentFile = FilePath + "\\" + sAttachmentOne;
                    if (sAttachmentOne != "")
                    {
                        if (!Email.AddAttachment(sAttachmentFile))
                        {
                            sMissingFiles += string.Format("'{0}'\r\n", sAttachmentOne);
                            Common.WriteLog(Email.LastError);
                        }
                    }
                }
            }
            if (sMissingFiles != "")
            {
                // With one missing file, the body gets three line breaks, a row of asterisks,
                // "Missing files from attachment:", the quoted name on its own line, and another
                // row of asterisks.
                sMissingFiles = string.Format("\r\n\r\n\r\n{0}\r\nMissing files from attachment:\r\n{1}{2}", "******************************", sMissingFiles, "******************************");
            }

            Email.Subject = sSubject;
            Email.Body = sBody + sMissingFiles;

            // Save email data
            if (!SendMailSilently)
            {
                // Saved only for interactive sends, and before SendMail, so the values are kept
                // even if sending fails; the body is stored without the missing-files note.
                rh.SetValue(RegistryHandler.RegistryNameIDs.LastEmailSender, sSender);
                rh.SetValue(RegistryHandler.RegistryNameIDs.LastEmailTo, sTOs);
                rh.SetValue(RegistryHandler.RegistryNameIDs.LastEmailCc, sCCs);
                rh.SetValue(RegistryHandler.RegistryNameIDs.LastEmailBcc, sBCCs);
                rh.SetValue(RegistryHandler.RegistryNameIDs.LastEmailSubject, sSubject);
                rh.SetValue(RegistryHandler.RegistryNameIDs.LastEmailBody, sBody);
            }
            rh = null;

            // Send mail
            {
                // A false result means SendMail failed at once: the error is logged with the
                // attachment list and shown unless silent, and no completion event is awaited.
                if (!Email.SendMail())
                {
                    string sMsg = string.Format("E-mail sending error: '{0}'", Email.LastError);
                    string sMsgLog = string.Format("E-mail sending error: '{0}' while sending: {1}", Email.LastError, GetAttachmentString());
                    Common.WriteLog(sMsgLog);
                    if (!SendMailSilently)
                    {
                        MessageBox.Show(sMsg, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reports whether an SMTP server name is stored under the mode's settings key; an empty
        /// value counts as missing. The warning box needs both a non-silent run and bShowMessage,
        /// so Main can re-check quietly after the settings form.
        /// </summary>
        public static bool CheckSMTPSettings(bool bShowMessage)
        {
            RegistryHandler rh = new RegistryHandler();
            if (UIMode == UIModes.Sending_Mail)
            {
                rh.KeyName = Environment.GetCommandLineArgs()[1];
                rh.KeyName = rh.GetValue(RegistryHandler.RegistryNameIDs.Settings) + "\\" + RegistryHandler.RegistryNames[1];
            }
            if (UIMode == UIModes.Sending_Mail_BrowserPlugin)
            {
                rh.KeyName = Environment.GetCommandLineArgs()[1] + "\\" + RegistryHandler.RegistryNames[1];
            }

            if (rh.GetValue(RegistryHandler.RegistryNameIDs.SMTPServer) == "")
            {
                if (!SendMailSilently)
                {
                    if (bShowMessage)
                    {
                        MessageBox.Show("Please set SMTP settings first!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                rh = null;
                return false;
            }

            rh = null;
            return true;
        }

        /// <summary>
        /// Turns the completion arguments into one message: cancelled, sent with or without
        /// attachments, or failed. The message is always logged and shown only in interactive runs.
        /// SendingInProgress is cleared last, so WaitForEndOfSending returns only after the
        /// reporting is done.
        /// </summary>
        public static void EMailSendingCompleted(object sender, EMailSendingEventArgs e)
        {
            // Display info
            string sAttachment = GetAttachmentString();

            string sMsg;
            string sMsgLog;

            bool bWasCancelled = e.GetEventArgs.Cancelled;
            // A cancelled send is reported as cancelled whether or not Error is also set.
            SendingOK = (e.GetEventArgs.Error == null && !bWasCancelled);

            // Sending was cancelled
            if (bWasCancelled)
            {
                sMsg = "E-mail sending cancelled.";
                sMsgLog = sMsg;
            }
            else
            {
                // Sending succesfull
                if (SendingOK)
                {
                    if (sAttachment == "")
                    {
                        sMsg = string.Format("E-mail has been sent to '{0}' with no attachment.", sTOs);
                        sMsgLog = sMsg;
                    }
                    else
                    {
                        sMsg = string.Format("E-mail has been sent to '{0}'.", sTOs);
                        sMsgLog = string.Format("{0} with attachment: {1}", sMsg, sAttachment);
                    }
                }
                else
                {
                    // Cut error message before "The server response was:"
                    string sError = e.GetEventArgs.Error.Message;
                    int iPos = sError.IndexOf("The server response was:");
                    // A match at index 0 leaves the text whole, since cutting there would leave it
                    // empty; "Mailbox unavailable. The server response was: ..." becomes "Mailbox
                    // unavailable. ".
                    if (iPos > 0)
                    {
                        sError = sError.Substring(0, iPos);
                    }

                    // Sending error
                    sMsg = string.Format("E-mail sending error to '{0}': '{1}'", sTOs, sError);
                    sMsgLog = string.Format("{0} while sending: '{1}'", sMsg, sAttachment);
                }
            }

            Common.WriteLog(sMsgLog);
            if (!SendMailSilently)
            {
                MessageBox.Show(sMsg, "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            SendingInProgress = false;
        }

        /// <summary>
        /// Pumps Windows messages so queued callbacks such as the EMailSent handler can run while
        /// Main waits here. The do-while runs DoEvents at least once and spins without pause until
        /// SendingInProgress is false, keeping a silent run alive when no form is running.
        /// </summary>
        public static void WaitForEndOfSending()
        {
            do
            {
                System.Windows.Forms.Application.DoEvents();
            } while (SendingInProgress);
        }

        /// <summary>
        /// Returns the quoted names of the attachments that exist on disk: the ZIP name alone in
        /// ZIP mode, otherwise each name, joined by ", ". If a.pdf and a.xml exist, the result is
        /// "'a.pdf', 'a.xml'"; an empty string means none were found, and the callers then report
        /// "no attachment".
        /// </summary>
        public static string GetAttachmentString()
        {
            string sAttachment = "";
            if (ZIPAttachment)
            {
                if (ZIPFileNameWithPath != "")
                {
                    if (Common.CheckFileExists(ZIPFileNameWithPath))
                    {
                        sAttachment = sAttachment + "'" + ZIPFileName + "'";
                    }
                }
            }
            else
            {
                foreach (string sAttachmentOne in Attachments)
                {
                    if (sAttachmentOne != "")
                    {
                        if (Common.CheckFileExists(FilePath + "\\" + sAttachmentOne))
                        {
                            sAttachment = sAttachment + "'" + sAttachmentOne + "', ";
                        }
                    }
                }

                if (sAttachment != "")
                {
                    // Drops the trailing ", " left by the last entry.
                    sAttachment = sAttachment.Substring(0, sAttachment.Length - 2);
                }

            }
            return sAttachment;
        }

        /// <summary>
        /// Scans a text file line by line for `font-family: "Webfont` and collects each distinct
        /// font name. It returns null for a missing file and an empty array when nothing matches;
        /// the callers add .ttf and .eot to each name.
        /// </summary>
        public static string[] GetFontFiles(string sFileName)
        {
            if (!Common.CheckFileExists(sFileName))
            {
                return null;
            }

            ArrayList arr = new ArrayList();

            // Load file with auto detection
            StreamReader sr = new StreamReader(sFileName, true);

            string sOneLine;
            while ((sOneLine = sr.ReadLine()) != null)
            {
                int iPosStart = sOneLine.IndexOf("font-family: \"Webfont");
                if (iPosStart != -1)
                {
                    // The name starts 14 characters after the match, the length of `font-family:
                    // "`, and the last two characters of the line are dropped: `font-family:
                    // "Webfont1";` gives "Webfont1", so the declaration has to end its line with
                    // `";`.
                    string sFontFile = sOneLine.Substring(iPosStart + 14, sOneLine.Length - (iPosStart + 14 + 2));
                    // ArrayList.Contains compares strings by value, so each name is kept only
                    // once.
                    if (!arr.Contains(sFontFile))
                    {
                        arr.Add(sFontFile);
                    }
                }
            }

            sr.Close();

            return (string[])arr.ToArray(typeof(string));
        }

        /// <summary>
        /// Deletes the per-job registry key named by the first argument once sending has finished
        /// or been abandoned; Main calls it on each sending path that ends normally.
        /// </summary>
        public static void RemoveRegistryKey()
        {
            // In browser-plugin mode the first argument is the settings key itself.
            if (UIMode != UIModes.Sending_Mail)
            {
                return;
            }

            RegistryHandler rh = new RegistryHandler();
            rh.KeyName = Environment.GetCommandLineArgs()[1];
            rh.DeleteKey();
            rh = null;
        }

        /// <summary>
        /// Called after every send; in non-ZIP runs ZIPFileNameWithPath is never assigned and is
        /// still null when passed here.
        /// </summary>
        public static void DeleteZIPFile()
        {
            Common.DeleteFile(ZIPFileNameWithPath);
        }

        /// <summary>
        /// Sends through the default mail client with MAPI: addresses and attachments are added to
        /// Mapi, then the message goes out directly in silent mode, or through the client's dialog
        /// otherwise. A result of 0 counts as success. The outcome is only logged, not shown, and
        /// Mapi is terminated and cleared afterwards.
        /// </summary>
        public static void SendEmailWithMAPI()
        {
            // Null only if MAPIAvailable didn't run, or if a previous send cleared it.
            if (Mapi == null)
            {
                Mapi = new MAPI();
            }

            AddEmailAddresses(ref Mapi, 0, sTOs);
            AddEmailAddresses(ref Mapi, 1, sCCs);
            AddEmailAddresses(ref Mapi, 2, sBCCs);

            // Adding attachment
            string sMissingFiles = "";
            if (ZIPAttachment)
            {
                if (ZIPFileNameWithPath != "")
                {
                    // Only ZIP mode puts a missing-files note into the body here; the
                    // separate-file branch adds each name without collecting failures.
                    Mapi.AddAttachment(ZIPFileNameWithPath);
                }
                sMissingFiles = MissingFilesFromZIP;
            }
            else
            {
                foreach (string sAttachmentOne in Attachments)
                {
                    string sAttachmentFile = FilePath + "\\" + sAttachmentOne;
                    if (sAttachmentOne != "")
                    {
                        Mapi.AddAttachment(sAttachmentFile);
                    }
                }
            }
            if (sMissingFiles != "")
            {
                sMissingFiles = string.Format("\r\n\r\n\r\n{0}\r\nMissing files from attachment:\r\n{1}{2}", "******************************", sMissingFiles, "******************************");
            }

            // Send email
            int iResult;
            if (SendMailSilently)
            {
                // Silently
                iResult = Mapi.SendMailDirect(sSubject, sBody + sMissingFiles);
            }
            else
            {
                // Show MAPI dialog
                iResult = Mapi.SendMailPopup(sSubject, sBody + sMissingFiles);
            }

            // Display info
            string sAttachment = GetAttachmentString();
            {
                string sMsg;
                string sMsgLog;

                // Zero is treated as success; any other result is logged with the text from
                // Mapi.GetLastError.
                if (iResult == 0)
                {
                    if (sAttachment == "")
                    {
                        sMsg = string.Format("E-mail has been sent with default e-mail client to '{0}' with no attachment.", sTOs);
                        sMsgLog = sMsg;
                    }
                    else
                    {
                        sMsg = string.Format("E-mail has been sent with default e-mail client to '{0}'", sTOs);
                        sMsgLog = string.Format("{0} with attachment: {1}", sMsg, sAttachment);
                    }
                }
                else
                {
                    // Sending error
                    sMsg = string.Format("E-mail sending error with default e-mail client to '{0}': '{1}'", sTOs, Mapi.GetLastError());
                    sMsgLog = string.Format("{0} while sending: '{1}'", sMsg, sAttachment);
                }
                Common.WriteLog(sMsgLog);

                // Mapi is terminated and cleared after either outcome, so a later MAPI send starts
                // from a new object.
                Mapi.TermMapi();
                Mapi = null;
            }
        }

        /// <summary>
        /// Splits a semicolon list, trims each entry, skips blank ones, and adds each remaining
        /// entry as To (0), Cc (1) or Bcc (2); any other iType adds nothing. For example, " a; ;b"
        /// adds "a" and "b".
        /// </summary>
        public static void AddEmailAddresses(ref MAPI mMapi, int iType, string sEmailsString)
        {
            string[] aEmails = sEmailsString.Split(new string[] { ";" }, StringSplitOptions.None);
            for (int i = 0; i < aEmails.Length; i++)
            {
                if (aEmails[i].Trim().Length > 0)
                {
                    if (iType == 0)
                    {
                        mMapi.AddTo(aEmails[i].Trim());
                    }

                    if (iType == 1)
                    {
                        mMapi.AddCc(aEmails[i].Trim());
                    }

                    if (iType == 2)
                    {
                        mMapi.AddBcc(aEmails[i].Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same splitting rules as the MAPI overload, applied to an EMail; the two need to
        /// match so that SMTP and MAPI get the same recipients.
        /// </summary>
        public static void AddEmailAddresses(ref EMail eEmail, int iType, string sEmailsString)
        {
            string[] aEmails = sEmailsString.Split(new string[] { ";" }, StringSplitOptions.None);
            for (int i = 0; i < aEmails.Length; i++)
            {
                if (aEmails[i].Trim().Length > 0)
                {
                    if (iType == 0)
                    {
                        eEmail.AddTo(aEmails[i].Trim());
                    }

                    if (iType == 1)
                    {
                        eEmail.AddCc(aEmails[i].Trim());
                    }

                    if (iType == 2)
                    {
                        eEmail.AddBcc(aEmails[i].Trim());
                    }
                }
            }
        }

        /// <summary>
        /// In settings mode, signals a named global wait handle that must already exist; if it
        /// can't be opened, the exception is swallowed and nothing happens.
        /// </summary>
        public static void RaiseFinishingEvent()
        {
            if (UIMode == UIModes.Access_Settings)
            {
                // Raise named event
                try
                {
                    // The Global\ prefix puts the name in the global namespace, so it is visible
                    // across sessions.
                    EventWaitHandle ewhEventSave = EventWaitHandle.OpenExisting("Global\\PrinterManagerEmailSenderFinish");
                    ewhEventSave.Set();
                    // Close releases only this handle; the event stays available to its other
                    // holders.
                    ewhEventSave.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Downloads url into destinationFileName in 4 KB chunks, overwriting any existing file.
        /// timeoutInSeconds is converted to milliseconds, so 15 gives 15000. It returns true
        /// whenever no exception occurs, including a non-OK status, where nothing is written.
        /// Failures inside the try are rethrown with an "Error saving file from URL:" prefix and
        /// the original as the inner exception.
        /// </summary>
        public static bool SaveFileFromURL(string url, string destinationFileName, int timeoutInSeconds)
        {
            // HttpWebRequest.Create is outside the try, so a malformed address raises its own
            // exception without the wrapper.
            var webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            webRequest.Timeout = timeoutInSeconds * 1000;
            try
            {
                // GetResponse throws a WebException for error status codes, so most failures reach
                // the catch below.
                var webResponse = (HttpWebResponse)webRequest.GetResponse();
                if (HttpStatusCode.OK == webResponse.StatusCode)
                {
                    using (var responseStream = webResponse.GetResponseStream())
                    using (var fileStream = new FileStream(destinationFileName, FileMode.Create, FileAccess.Write))
                    {
                        // Allocate 4kb buffer
                        const int bufferSize = 4096;
                        var buffer = new byte[bufferSize];
                        int n;
                        // Read returns 0 at the end of the stream, which ends the copy; n can be
                        // smaller than the buffer, so only n bytes are written.
                        while (0 < (n = responseStream.Read(buffer, 0, buffer.Length)))
                        {
                            fileStream.Write(buffer, 0, n);
                        }
                    }
                }
                webResponse.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Error saving file from URL:" + ex.Message, ex);
            }
            return true;
        }

    }
}
