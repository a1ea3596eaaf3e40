using System;
using Microsoft.Win32;

namespace WelroMex
{
    /// <summary>
    /// Reads and writes the settings and the print job values kept under HKEY_CURRENT_USER.
    /// </summary>
    class RegistryHandler
    {
        #region Enumerations

        // Registry values; RegistryNames holds the name of each, in the same order
        public enum RegistryNameIDs
        {
            AttachmentCount,
            Settings,
            FileFormat,
            Attachment,
            SenderClient,
            SMTPServer,
            SMTPPort,
            SMTPUserName,
            SMTPPassword,
            SMTPEnableSSL,
            EmailSendSilently,
            EmailSender,
            EmailTo,
            EmailCc,
            EmailBcc,
            EmailSubject,
            EmailBody,
            LoggingEnabled,
            LoggingDirectory,
            LastEmailSender,
            LastEmailTo,
            LastEmailCc,
            LastEmailBcc,
            LastEmailSubject,
            LastEmailBody
        };

        #endregion Enumerations

        // RegistryNames[1] is also the name of the settings subkey
        public static string[] RegistryNames = Enum.GetNames(typeof(RegistryNameIDs));

        // Key under HKEY_CURRENT_USER that the next calls work on
        public string KeyName;

        // Number added to the Attachment value name: Attachment1, Attachment2, ...
        public int AttachmentIndex;

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        public void CheckKeyExists()
        {
            Registry.CurrentUser.CreateSubKey(KeyName).Close();
        }

        /// <summary>
        /// Returns the value as text. A missing key or value gives "0" for the numeric values and
        /// "" for the others.
        /// </summary>
        public string GetValue(RegistryNameIDs iNameID)
        {
            string sValue = "";
            if (iNameID == RegistryNameIDs.AttachmentCount || iNameID == RegistryNameIDs.FileFormat || iNameID == RegistryNameIDs.SenderClient)
            {
                sValue = "0";
            }

            RegistryKey rkKey = Registry.CurrentUser.OpenSubKey(KeyName);
            if (rkKey != null)
            {
                object oValue = rkKey.GetValue(GetValueName(iNameID));
                if (oValue != null)
                {
                    sValue = oValue.ToString();
                }
                rkKey.Close();
            }
            return sValue;
        }

        /// <summary>
        /// Stores the text as a string value, creating the key when it is missing.
        /// </summary>
        public void SetValue(RegistryNameIDs iNameID, string sValue)
        {
            RegistryKey rkKey = Registry.CurrentUser.CreateSubKey(KeyName);
            rkKey.SetValue(GetValueName(iNameID), sValue);
            rkKey.Close();
        }

        /// <summary>
        /// Deletes the key with its subkeys. A missing key is not an error.
        /// </summary>
        public void DeleteKey()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
        }

        private string GetValueName(RegistryNameIDs iNameID)
        {
            if (iNameID == RegistryNameIDs.Attachment)
            {
                return RegistryNames[(int)iNameID] + AttachmentIndex.ToString();
            }
            return RegistryNames[(int)iNameID];
        }
    }
}
