using System;
using System.Runtime.InteropServices;
using winbiowrapper;

namespace winbioclasses
{
    /// <summary>
    /// P/Invoke declarations for Winbio.dll. Every function returns an HRESULT as uint, where 0 is
    /// success, and failure codes have the high bit set.
    /// </summary>
    class WinBioAPIS
    {
        /// <summary>
        /// Opens a biometric session.Session is closed using winbio close session
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioOpenSession(Types.WINBIO_BIOMETRIC_TYPE Factor,
                                                               Types.WINBIO_POOL_TYPE PoolType,
                                                               Types.WINBIO_SESSION_FLAGS Flags,
                                                               IntPtr UnitArray,
                                                               int UnitCount,
                                                               IntPtr DatabaseId,
                                                               ref IntPtr SessionHandle);

        /// <summary>
        /// Call to get a unit id of a biometric sensor
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioLocateSensor(IntPtr SessionHandle, ref uint UnitId);


        /// <summary>
        /// Waits for the pending operations of the session to complete.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioWait(IntPtr SessionHandle);

        /// <summary>
        /// Closed biometric session
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioCloseSession(IntPtr SessionHandle);

        /// <summary>
        /// Call to WinBioIdentifyWithCallback allows to match the information coming from the sensor with thos collected in the database
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioIdentifyWithCallback(IntPtr SessionHandle, WINBIO_IDENTIFY_CALLBACK IdentifyCallback, IntPtr IdentifyCallbackContext);

        /// <summary>
        /// Call to WinBioVerifyWithCallback verifies whether any sample received is the same as the one stores in the database
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioVerifyWithCallback(IntPtr SessionHandle, ref Types.WINBIO_IDENTITY Identity, Types.WINBIO_BIOMETRIC_SUBTYPE SubFactor, WINBIO_VERIFY_CALLBACK VarifyCallback, IntPtr VerifyCallbackContext);


        /// <summary>
        /// Begins the enrollment process. In this time the user needs to swipe the finger using the sensor
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnrollBegin(IntPtr SessionHandle, Types.WINBIO_BIOMETRIC_SUBTYPE SubFactor, uint UnitId);

        /// <summary>
        /// Enrollment Capture call to capture one sample. This function needs to be called several times so that significant swipes are made by the user for enrollment. 
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnrollCapture(IntPtr SessionHandle, ref Types.WINBIO_REJECT_DETAIL RejectDetail);

        /// <summary>
        /// Commits the enrollment data to the database. From this point onwards winbio verify and identify functions for this finger confirm that the user is a valid user and who he is.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnrollCommit(IntPtr SessionHandle, ref Types.WINBIO_IDENTITY Identity, ref bool IsNewTemplate);

        /// <summary>
        /// Common identify call to see if the user swipe information identitifes the user on the finger print database. User session must be 
        /// open before calling identify functions.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioIdentify(IntPtr SessionHandle, ref uint UnitId, ref Types.WINBIO_IDENTITY Identity, ref Types.WINBIO_BIOMETRIC_SUBTYPE SubFactor, ref Types.WINBIO_REJECT_DETAIL RejectDetail);

        /// <summary>
        /// Common call to verify if the user swipe information identitifes the user on the finger print database. User session must be 
        /// open before calling Verify functions.
        /// Difference between verify and identify is that in verify you have the identity of the use from before.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioVerify(IntPtr SessionHandle, ref Types.WINBIO_IDENTITY Identity, Types.WINBIO_BIOMETRIC_SUBTYPE SubFactor, ref uint UnitId, ref bool Match, ref Types.WINBIO_REJECT_DETAIL RejectDetail);

        /// <summary>
        /// Common call for erasing the templates from the database.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioDeleteTemplate(IntPtr SessionHandle, uint UnitId, ref Types.WINBIO_IDENTITY Identity, Types.WINBIO_BIOMETRIC_SUBTYPE SubFactor);

        /// <summary>
        /// Removes all the biometric credentials. 
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioRemoveAllCredentials();

        /// <summary>
        /// Sets the biometric credentials for the user. 
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioSetCredential(Types.WINBIO_CREDENTIAL_TYPE Type, string Credential, Int32 CredentialSize, Types.WINBIO_CREDENTIAL_FORMAT Format);

        /// <summary>
        /// Gets the credential state of the identity.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioGetCredentialState(Types.WINBIO_IDENTITY Identity, Types.WINBIO_CREDENTIAL_TYPE Type, ref Types.WINBIO_CREDENTIAL_STATE CredentialState);

        /// <summary>
        /// Frees the allocated native memory allocated by  winbio functions.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioFree(IntPtr Address);

        /// <summary>
        /// Enumerates the winbio enrollments.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnumEnrollments(IntPtr SessionHandle, uint UnitId, ref Types.WINBIO_IDENTITY Identity, ref IntPtr SubFactorArray, ref IntPtr SubFactorCount);

        /// <summary>
        /// Return unit schema information about biometric unit and number of such biometric units in the system.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnumBiometricUnits(Types.WINBIO_BIOMETRIC_TYPE Factor, ref IntPtr unitSchema, ref IntPtr unitCount);

        /// <summary>
        /// Cancels the ongoing operation.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioCancel(IntPtr SessionHandle);

        /// <summary>
        /// Enumerates the biometric database.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioEnumDatabases(Types.WINBIO_BIOMETRIC_TYPE Factor, ref IntPtr storageSchema, ref IntPtr storagetCount);

        /// <summary>
        /// Logs on the identified user in the session.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioLogonIdentifiedUser(IntPtr SessionHandle);

        /// <summary>
        /// Registers a callback for event monitoring.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioRegisterEventMonitor(IntPtr SessionHandle, Types.WINBIO_EVENT_TYPE EventMask, WINBIO_EVENT_CALLBACK EventCallback, [Optional] IntPtr EventCallbackContext);

        /// <summary>
        /// Removes the registered event monitoring.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioUnregisterEventMonitor(IntPtr SessionHandle);

        /// <summary>
        /// Locks the unit.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioLockUnit(IntPtr SessionHandle, uint UnitId);

        /// <summary>
        /// Unlocks the unit.
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioUnlockUnit(IntPtr SessionHandle, uint UnitId);

        /// <summary>
        /// Controls the unit
        /// </summary>
        [DllImport("Winbio.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WinBioControlUnit(IntPtr SessionHandle, uint UnitId, winbiowrapper.Types.WINBIO_COMPONENT Component, uint ControlCode, IntPtr SendBuffer, Int32 SendBufferSize, IntPtr ReceiveBuffer, Int32 ReceiveBufferSize, ref IntPtr ReceiveDataSize, ref uint OperationStatus);

        /// <summary>
        /// The winbio callback for the event being received
        /// </summary>
        public delegate void WINBIO_EVENT_CALLBACK(IntPtr EventCallbackContext, Int32 OperationStatus, IntPtr Event);

        /// <summary>
        /// The winbio callback for the identification being completed.
        /// </summary>
        public delegate void WINBIO_IDENTIFY_CALLBACK(IntPtr IdentifyCallbackContext, Int32 OperationStatus, uint UnitId, ref Types.WINBIO_IDENTITY Identity, Types.WINBIO_BIOMETRIC_SUBTYPE SubFactor, Types.WINBIO_REJECT_DETAIL RejectDetail);

        /// <summary>
        /// Winbio callback for locating a sensor.
        /// </summary>
        public delegate void WINBIO_LOCATE_SENSOR_CALLBACK(IntPtr LocateCallbackContext, Int32 OperationStatus, uint UnitId);

        /// <summary>
        /// Winbio callback for verification.
        /// </summary>
        public delegate void WINBIO_VERIFY_CALLBACK(IntPtr VerifyCallbackContext, Int32 OperationStatus, uint UnitId, [MarshalAs(UnmanagedType.U1)] bool match, Types.WINBIO_REJECT_DETAIL RejectDetail);

    }
}
