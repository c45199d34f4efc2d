// Stand-in for the CredentialManagement package, which no registry here serves: a generic
// credential in Windows Credential Manager, read and written through advapi32. Works on Windows
// only; elsewhere each call throws DllNotFoundException.
using System;
using System.Runtime.InteropServices;

namespace CredentialManagement
{
    /// <summary>
    /// This stub defines only LocalComputer; the CredentialManagement package's PersistanceType
    /// also has Session and Enterprise.
    /// </summary>
    public enum PersistanceType
    {
        LocalComputer = 2 // CRED_PERSIST_LOCAL_MACHINE
    }

    public class Credential
    {
        private const int CRED_TYPE_GENERIC = 1;

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; }

        public bool Save()
        {
            IntPtr blob = Marshal.StringToCoTaskMemUni(Password);
            try
            {
                var credential = new CREDENTIAL
                {
                    Type = CRED_TYPE_GENERIC,
                    TargetName = Target,
                    CredentialBlobSize = Password.Length * 2,
                    CredentialBlob = blob,
                    Persist = (int)PersistanceType,
                    UserName = Username
                };
                return CredWriteW(ref credential, 0);
            }
            finally
            {
                Marshal.FreeCoTaskMem(blob);
            }
        }

        public bool Load()
        {
            if (!CredReadW(Target, CRED_TYPE_GENERIC, 0, out IntPtr pointer))
            {
                return false;
            }

            try
            {
                var credential = (CREDENTIAL)Marshal.PtrToStructure(pointer, typeof(CREDENTIAL));
                Username = credential.UserName;
                Password = credential.CredentialBlobSize > 0 ? Marshal.PtrToStringUni(credential.CredentialBlob, credential.CredentialBlobSize / 2) : string.Empty;
                return true;
            }
            finally
            {
                CredFree(pointer);
            }
        }

        public bool Delete()
        {
            return CredDeleteW(Target, CRED_TYPE_GENERIC, 0);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool CredWriteW(ref CREDENTIAL credential, int flags);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool CredReadW(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", ExactSpelling = true)]
        private static extern void CredFree(IntPtr buffer);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        private static extern bool CredDeleteW(string target, int type, int flags);
    }
}
