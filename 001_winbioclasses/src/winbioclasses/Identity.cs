using System;
using System.Security.Principal;
using System.Runtime.InteropServices;



namespace winbioclasses
{
    /// <summary>
    /// Readable view of a WINBIO_IDENTITY. The SID string, account name and template GUID are
    /// resolved once, in the constructor.
    /// </summary>
    public class Identity
    {
        private string _SID;
        private string _accountName;
        private string _templateGuid;
        private uint _unitIdUsed;
        private winbiowrapper.Types.FingerPos _enrollment;
        internal bool _logged;
        internal winbiowrapper.Types.WINBIO_IDENTITY _identity;

        /// <summary>
        /// Returns the unit id of the sensors that was used to swipe
        /// </summary>
        public uint UnitIdUsed
        {
            get
            {
                return this._unitIdUsed;
            }

        }

        /// <summary>
        /// Returns the enrollment detections if the person is logged on successfully
        /// </summary>
        public winbiowrapper.Types.FingerPos FingerEnrollment
        {
            get
            {
                return this._enrollment;
            }

        }

        /// <summary>
        /// Returns a true if the person is successfully logged in
        /// </summary>
        public bool LoggedSuccess
        {
            get
            {
                return this._logged;
            }

        }

        /// <summary>
        /// Returns the templateGUID as a string
        /// </summary>
        public string TemplateGUID
        {
            get
            {
                return this._templateGuid;
            }

        }

        /// <summary>
        /// Returns the Account Name as a string that was used to sign in
        /// </summary>
        public string AccountName
        {
            get
            {
                return this._accountName;
            }

        }

        /// <summary>
        /// Returns the SID (Security Principal ) as a string for the user that logs in 
        /// </summary>
        public string SID
        {
            get
            {
                return this._SID;
            }

        }


        /// <summary>
        /// A SID that cannot be read leaves every field at its default, so the string properties
        /// return null and LoggedSuccess is false; an account name that cannot be resolved leaves
        /// only AccountName null. The raw identity is stored first, so it is kept even then.
        /// </summary>
        internal unsafe Identity(winbiowrapper.Types.WINBIO_IDENTITY i, bool l, winbiowrapper.Types.FingerPos e, uint u)
        {
            try
            {
                this._identity = i;
                byte[] _rawsid = PtrByteToByteArray(i.AccountSid.Data, i.AccountSid.Size);
                if (_rawsid != null)
                {
                    this._SID = GetSidString(_rawsid);
                    this._templateGuid = i.TemplateGuid.ToString();
                    this._logged = l;
                    this._enrollment = e;
                    this._unitIdUsed = u;
                    // Translating the SID to an account name can throw, for example when the
                    // account cannot be resolved. It comes last, so then only the account name
                    // stays null.
                    this._accountName = GetAccountNameFromSid(_rawsid);
                }

            }
            catch (Exception x)
            {
                //Consume;
            }
        }

        /// <summary>
        /// Returns the identity of the user who is currently logged on to the system
        /// </summary>
        public static Identity GetCurrentUserIdentity()
        {
            // Unit id 1 and FINGER_UNKOWN are placeholders, because no swipe is involved when
            // reading the current process user.
            return new Identity(Functions.GetCurrentUserWinbioIdentity(), false, winbiowrapper.Types.FingerPos.FINGER_UNKOWN, 1);

        }

        /// <summary>
        /// Returns a byte array from the unsafe pointer
        /// </summary>
        public static unsafe byte[] PtrByteToByteArray(byte* data, uint size)
        {
            // Copies size bytes from native memory. Any exception returns null instead, and
            // callers check for that.
            try
            {
                byte[] _retBuf = new byte[size];
                Marshal.Copy(new IntPtr(data), _retBuf, 0, _retBuf.Length);
                return _retBuf;
            }

            catch (Exception x)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the Security Principal (SID) as a string from an array of bytes
        /// </summary>
        public static string GetSidString(byte[] data)
        {
            SecurityIdentifier _sec = new SecurityIdentifier(data, 0);
            return _sec.Value;
        }

        /// <summary>
        /// Returns the user account name e.g. LocalMachine\Administrator from the SID (Security Principal)
        /// </summary>
        public static string GetAccountNameFromSid(byte[] data)
        {

            SecurityIdentifier _sec = new SecurityIdentifier(data, 0);
            string acctName = _sec.Translate(typeof(NTAccount)).Value;
            return acctName;
        }


        /// <summary>
        /// Returns the SID (Security Principal) from the user account name
        /// </summary>
        public static System.Security.Principal.SecurityIdentifier GetSidFromAccountName(string AccountName)
        {
            NTAccount acc = new NTAccount(AccountName);
            return (SecurityIdentifier)(acc.Translate(typeof(System.Security.Principal.SecurityIdentifier)));
        }


    }
}
