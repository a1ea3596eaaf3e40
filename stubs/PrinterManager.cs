// Plain stand-in for the printer manager that calls WelroMex; it is not part of this project.
// It writes a print job's registry key under HKEY_CURRENT_USER, starts WelroMex.exe on it,
// waits for it to end and returns its exit code.
//   mono PrinterManager.exe <jobKey> <settingsKey> <fileFormat> <file>...
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace PrinterManager
{
    static class Program
    {
        static int Main(string[] saArgs)
        {
            if (saArgs.Length < 4)
            {
                Console.Error.WriteLine("Usage: PrinterManager.exe <jobKey> <settingsKey> <fileFormat> <file>...");
                return 2;
            }

            RegistryKey rkJob = Registry.CurrentUser.CreateSubKey(saArgs[0]);
            rkJob.SetValue("AttachmentCount", (saArgs.Length - 3).ToString());
            rkJob.SetValue("Settings", saArgs[1]);
            rkJob.SetValue("FileFormat", saArgs[2]);
            for (int i = 3; i < saArgs.Length; i++)
            {
                // WelroMex takes full paths with backslashes, as the printer manager writes them
                rkJob.SetValue("Attachment" + (i - 2).ToString(), Path.GetFullPath(saArgs[i]).Replace('/', '\\'));
            }
            rkJob.Flush();
            rkJob.Close();

            string sWelroMex = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "WelroMex.exe");
            Process pWelroMex = Process.Start(new ProcessStartInfo("mono", "\"" + sWelroMex + "\" \"" + saArgs[0] + "\"") { UseShellExecute = false });
            pWelroMex.WaitForExit();
            return pWelroMex.ExitCode;
        }
    }
}
