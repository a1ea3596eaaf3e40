/*
 * Static helpers for a Windows Forms program: file and folder checks, daily log writing, a folder
 * picker, semicolon-separated e-mail validation and simple string-to-hex and character-pair
 * transforms. DeleteFile reports failures through WriteLog, which writes only when
 * Program.WriteLogs is set, into Program.LoggingDir. ValidateEmailAddresses checks each entry with
 * ValidateEmailAddress and shows its own warning boxes. None of the methods keeps state between
 * calls.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace WelroMex
{
    class Common
    {
        public static bool CheckFileExists(string sFileName)
        {
            return File.Exists(sFileName);
        }

        /// <summary>
        /// Exceptions from the check or the delete are caught and logged, so callers never see
        /// them.
        /// </summary>
        public static void DeleteFile(string sFileName)
        {
            try
            {
                if (CheckFileExists(sFileName))
                {
                    File.Delete(sFileName);
                }
            }
            catch
            {
                WriteLog("Can't delete file: " + sFileName);
            }
        }

        /// <summary>
        /// Counts only files directly inside the folder, not subfolders; a missing folder gives
        /// false.
        /// </summary>
        public static bool CheckFolderIsNotEmpty(string sFolderName)
        {
            DirectoryInfo Directory;
            Directory = new DirectoryInfo(sFolderName);
            if (!Directory.Exists)
            {
                return false;
            }
            else
            {
                return (Directory.GetFiles().GetLength(0) != 0);
            }
        }

        public static void WriteLog(string sLog)
        {
            if (!Program.WriteLogs)
            {
                return;
            }

            StreamWriter oLog;
            // Prefixing "0" and keeping the last two characters pads to two digits: month 3 gives
            // "03", month 12 gives "012" and then "12".
            string sMonth = "0" + DateTime.Now.Month.ToString();
            string sDay = "0" + DateTime.Now.Day.ToString();
            string sYear = DateTime.Now.Year.ToString();
            string sLogDate = String.Format("{0}_{1}_{2}", sMonth.Substring(sMonth.Length - 2, 2),sDay.Substring(sDay.Length - 2, 2), sYear);
            // One file per day, named like 03_07_2024.log, appended to by every call that day.
            string sLogFormat = String.Format("{0}\\{1}.log", Program.LoggingDir, sLogDate);
            string sTimeStamp = DateTime.Now.ToString("T");
            try
            {
                oLog = new StreamWriter(sLogFormat, true);
                oLog.Write("{0} - {1}\r\n", sTimeStamp, sLog);
                oLog.Close();
            }
            catch
            {
                MessageBox.Show("Couldn't write log file.", "Contact Query", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// On Cancel the ref argument keeps its old value.
        /// </summary>
        public static bool BrowseDirectory(ref string sDirectory)
        {
            FolderBrowserDialog oFolderDialog = new FolderBrowserDialog();
         
            if (oFolderDialog.ShowDialog() == DialogResult.Cancel)
            {
                return false;
            }
            sDirectory = oFolderDialog.SelectedPath;
            return true;
        }

        public static bool ValidateEmailAddresses(string sEmail, bool bNeeded, bool bUserNameChecking)
        {
            string sUserMessage = "E-mail address";
            if (bUserNameChecking)
            {
                sUserMessage = "Username";
            }
            bool bValidated = false;
            string[] saEmails = sEmail.Split(new string[1] { ";" }, StringSplitOptions.None);
            for (int i = 0; i < saEmails.Length; i++)
            {
                if (saEmails[i].Trim().Length != 0)
                {
                    if (!ValidateEmailAddress(saEmails[i].Trim()))
                    {
                        MessageBox.Show("Incorrect " + sUserMessage + ": " + saEmails[i], "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    bValidated = true;
                }
            }

            // With bNeeded, at least one non-blank entry must have passed.
            if (bNeeded)
            {
                if (!bValidated)
                {
                    MessageBox.Show(sUserMessage + " needed!", "E-mail sending utility", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        public static bool ValidateEmailAddress(string sEmail)
        {
            // Local part of letters, digits, underscore, hyphen or dot; domain as dotted labels or
            // a bracketed numeric prefix; ending in 2–4 letters or 1–3 digits and an optional
            // closing bracket.
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);
           
            return re.IsMatch(sEmail);
        }

        public static string StringToHex(string sData)
        {
            string sHex = "";
            char[] cArray = sData.ToCharArray();
            int iValue;
            foreach (char c in cArray)
            {
                iValue = Convert.ToInt32(c); //Ascii Value  
                // Each character's code in uppercase hex without padding: "AB" gives "4142".
                sHex += string.Format("{0:X}", iValue);//Hexadecimal Value
            }
            return sHex;
        }


        public static string HexToString(string sData)
        {
            string sString = "";
            // Reads two hex digits per character, so "4142" gives "AB"; an odd last digit is
            // ignored.
            int iLength = (sData.Length / 2);
            for (int i = 0; i <= (iLength - 1); i++)
            {
                string s = sData.Substring(2 * i, 2);
                int n = Convert.ToInt32(s, 16);
                char c = (char)n;
                sString = sString + c;
            }
           
            return sString;
        }

        /// <summary>
        /// Swaps each pair of adjacent characters: "abcd" gives "badc"; for an odd length the last
        /// character is not included.
        /// </summary>
        public static string ShuffleChars(string sData)
        {
            string sRet = "";
            int i;
            for (i = 0; i < sData.Length / 2; i++)
            {
                    sRet=sRet+(sData.Substring(2 * i + 1, 1));
                    sRet=sRet + (sData.Substring(2 *i, 1));
            }
            return sRet;
        }
    }
}
