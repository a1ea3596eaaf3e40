/*
 * Sends e-mail through Simple MAPI. InitMapi opens a session, AddTo, AddCc, AddBcc and
 * AddAttachment collect descriptors in two lists, and SendMailDirect or SendMailPopup copy those
 * lists into unmanaged arrays for one MAPISendMail call and free them when it returns. The lists
 * outlive a send, so a later send goes to the same recipients and files until TermMapi logs off
 * and empties them. Each logon and send stores its result code for GetLastError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace WelroMex
{
    /// <summary>
    /// Sends e-mail through the default mail client with Simple MAPI (MAPI32.DLL).
    /// </summary>
    class MAPI
    {
        #region Simple MAPI

        /// <summary>
        /// Field order and types must match the native message layout. Being a class, it is passed
        /// to MAPISendMail as a pointer to a marshalled copy whose ANSI strings exist only for that
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public uint ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            /// <summary>
            /// Left 0 by SendMail; lpOriginator likewise stays IntPtr.Zero.
            /// </summary>
            public uint flFlags;
            public IntPtr lpOriginator;
            /// <summary>
            /// Each count comes from the same list that AllocArray turns into the array beside it,
            /// so the two agree; an empty list gives 0 and IntPtr.Zero.
            /// </summary>
            public uint nRecipCount;
            public IntPtr lpRecips;
            public uint nFileCount;
            public IntPtr lpFiles;
        }

        /// <summary>
        /// Copied by value into the unmanaged recipient array, where its two strings become ANSI
        /// copies that FreeArray releases.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public uint ulReserved;
            public uint ulRecipClass;
            public string lpszName;
            public string lpszAddress;
            public uint ulEIDSize;
            public IntPtr lpEntryID;
        }

        /// <summary>
        /// AddAttachment sets only lpszPathName and nPosition; lpszFileName stays null and the
        /// other fields 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public uint ulReserved;
            public uint flFlags;
            public uint nPosition;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern uint MAPILogon(IntPtr ulUIParam, string lpszProfileName, string lpszPassword, uint flFlags, uint ulReserved, out IntPtr lplhSession);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern uint MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, uint flFlags, uint ulReserved);

        [DllImport("MAPI32.DLL")]
        private static extern uint MAPILogoff(IntPtr lhSession, IntPtr ulUIParam, uint flFlags, uint ulReserved);

        /// <summary>
        /// Bit flags combined with |: SendMailPopup passes MAPI_DIALOG | MAPI_LOGON_UI, 0x8 | 0x1 =
        /// 9, while InitMapi passes MAPI_NEW_SESSION alone.
        /// </summary>
        const uint MAPI_LOGON_UI = 0x00000001;
        const uint MAPI_NEW_SESSION = 0x00000002;
        const uint MAPI_DIALOG = 0x00000008;

        const uint MAPI_TO = 1;
        const uint MAPI_CC = 2;
        const uint MAPI_BCC = 3;

        // Simple MAPI results by number; 7 is not used
        static readonly string[] saErrors = { "SUCCESS_SUCCESS", "MAPI_E_USER_ABORT", "MAPI_E_FAILURE", "MAPI_E_LOGIN_FAILURE",
            "MAPI_E_DISK_FULL", "MAPI_E_INSUFFICIENT_MEMORY", "MAPI_E_ACCESS_DENIED", "MAPI error 7",
            "MAPI_E_TOO_MANY_SESSIONS", "MAPI_E_TOO_MANY_FILES", "MAPI_E_TOO_MANY_RECIPIENTS", "MAPI_E_ATTACHMENT_NOT_FOUND",
            "MAPI_E_ATTACHMENT_OPEN_FAILURE", "MAPI_E_ATTACHMENT_WRITE_FAILURE", "MAPI_E_UNKNOWN_RECIPIENT", "MAPI_E_BAD_RECIPTYPE",
            "MAPI_E_NO_MESSAGES", "MAPI_E_INVALID_MESSAGE", "MAPI_E_TEXT_TOO_LARGE", "MAPI_E_INVALID_SESSION",
            "MAPI_E_TYPE_NOT_SUPPORTED", "MAPI_E_AMBIGUOUS_RECIPIENT", "MAPI_E_MESSAGE_IN_USE", "MAPI_E_NETWORK_FAILURE",
            "MAPI_E_INVALID_EDITFIELDS", "MAPI_E_INVALID_RECIPS", "MAPI_E_NOT_SUPPORTED" };

        #endregion Simple MAPI

        /// <summary>
        /// IntPtr.Zero until a logon succeeds and again after TermMapi; SendMail passes it as it
        /// stands.
        /// </summary>
        IntPtr m_Session = IntPtr.Zero;
        /// <summary>
        /// Result of the last MAPILogon or MAPISendMail call; 0 means success.
        /// </summary>
        uint m_iLastError = 0;
        List<MapiRecipDesc> m_Recipients = new List<MapiRecipDesc>();
        List<MapiFileDesc> m_Attachments = new List<MapiFileDesc>();

        /// <summary>
        /// Logs on to the default profile. False when MAPI32.DLL can't be loaded or the logon fails.
        /// </summary>
        public bool InitMapi()
        {
            // A missing MAPI32.DLL surfaces as DllNotFoundException on the first call, and
            // m_iLastError then keeps its earlier value.
            try
            {
                // No profile, no password and no MAPI_LOGON_UI flag, so no logon dialog is
                // requested here; the handle lands in m_Session.
                m_iLastError = MAPILogon(IntPtr.Zero, null, null, MAPI_NEW_SESSION, 0, out m_Session);
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            return (m_iLastError == 0);
        }

        public void AddTo(string sAddress)
        {
            AddRecipient(MAPI_TO, sAddress);
        }

        public void AddCc(string sAddress)
        {
            AddRecipient(MAPI_CC, sAddress);
        }

        public void AddBcc(string sAddress)
        {
            AddRecipient(MAPI_BCC, sAddress);
        }

        public void AddAttachment(string sFileName)
        {
            MapiFileDesc mfdFile = new MapiFileDesc();
            // No position in the body text
            mfdFile.nPosition = uint.MaxValue;
            mfdFile.lpszPathName = sFileName;
            m_Attachments.Add(mfdFile);
        }

        /// <summary>
        /// Sends without showing anything. Returns the MAPI result, 0 for success.
        /// </summary>
        public int SendMailDirect(string sSubject, string sBody)
        {
            return SendMail(sSubject, sBody, 0);
        }

        /// <summary>
        /// Shows the compose window of the mail client. Returns the MAPI result, 0 for success.
        /// </summary>
        public int SendMailPopup(string sSubject, string sBody)
        {
            return SendMail(sSubject, sBody, MAPI_DIALOG | MAPI_LOGON_UI);
        }

        public string GetLastError()
        {
            // Codes 0 to 26 index saErrors directly, e.g. 11 gives MAPI_E_ATTACHMENT_NOT_FOUND; 27
            // or more falls through to text such as MAPI error 27.
            if (m_iLastError < saErrors.Length)
            {
                return saErrors[m_iLastError];
            }
            return "MAPI error " + m_iLastError.ToString();
        }

        /// <summary>
        /// Logs off and forgets the recipients and attachments.
        /// </summary>
        public void TermMapi()
        {
            // Logoff runs only for an open session, so a repeated TermMapi skips it, yet the lists
            // are cleared every time.
            if (m_Session != IntPtr.Zero)
            {
                MAPILogoff(m_Session, IntPtr.Zero, 0, 0);
                m_Session = IntPtr.Zero;
            }
            m_Recipients.Clear();
            m_Attachments.Clear();
        }

        private void AddRecipient(uint iRecipClass, string sAddress)
        {
            MapiRecipDesc mrdRecipient = new MapiRecipDesc();
            mrdRecipient.ulRecipClass = iRecipClass;
            mrdRecipient.lpszName = sAddress;
            mrdRecipient.lpszAddress = "SMTP:" + sAddress;
            m_Recipients.Add(mrdRecipient);
        }

        private int SendMail(string sSubject, string sBody, uint iFlags)
        {
            MapiMessage mmMessage = new MapiMessage();
            mmMessage.lpszSubject = sSubject;
            mmMessage.lpszNoteText = sBody;
            mmMessage.nRecipCount = (uint)m_Recipients.Count;
            mmMessage.lpRecips = AllocArray(m_Recipients);
            mmMessage.nFileCount = (uint)m_Attachments.Count;
            mmMessage.lpFiles = AllocArray(m_Attachments);

            m_iLastError = MAPISendMail(m_Session, IntPtr.Zero, mmMessage, iFlags, 0);
            // Both arrays are freed whatever the result, with the same lists, so the element count
            // matches what AllocArray wrote.
            FreeArray(mmMessage.lpRecips, m_Recipients);
            FreeArray(mmMessage.lpFiles, m_Attachments);
            return (int)m_iLastError;
        }

        /// <summary>
        /// Copies the structures into one unmanaged array; IntPtr.Zero for none.
        /// </summary>
        private static IntPtr AllocArray<T>(List<T> lItems)
        {
            // An empty list gives IntPtr.Zero, which SendMail pairs with a count of 0.
            if (lItems.Count == 0)
            {
                return IntPtr.Zero;
            }
            // Elements sit back to back: with 3 items the block holds 3 * iSize bytes and item 2
            // starts at pArray + 2 * iSize.
            int iSize = Marshal.SizeOf(typeof(T));
            IntPtr pArray = Marshal.AllocHGlobal(iSize * lItems.Count);
            for (int i = 0; i < lItems.Count; i++)
            {
                // false because the fresh block holds no earlier structure to free; each string
                // field is copied into its own unmanaged ANSI allocation.
                Marshal.StructureToPtr(lItems[i], new IntPtr(pArray.ToInt64() + i * iSize), false);
            }
            return pArray;
        }

        /// <summary>
        /// Frees an array made by AllocArray with the strings of its structures.
        /// </summary>
        private static void FreeArray<T>(IntPtr pArray, List<T> lItems)
        {
            if (pArray == IntPtr.Zero)
            {
                return;
            }
            int iSize = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < lItems.Count; i++)
            {
                // Frees the string copies StructureToPtr made; T and the item count must match
                // AllocArray's, and this must precede FreeHGlobal.
                Marshal.DestroyStructure(new IntPtr(pArray.ToInt64() + i * iSize), typeof(T));
            }
            Marshal.FreeHGlobal(pArray);
        }
    }
}
