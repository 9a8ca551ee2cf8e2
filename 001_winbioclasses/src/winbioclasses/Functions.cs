/*
 * Helpers around the biometric wrapper types: conversions from finger numbers and from ANSI 381
 * subtypes to wrapper values, reading the current process user's SID into a WINBIO_IDENTITY, and
 * counting fingerprint units. Most failures are swallowed and turned into default results: a blank
 * identity, FINGER_UNKOWN, or whatever count was read. NumberofSensors also records a unit id in
 * the shared static unitid_global as a side effect, which other code can read later.
 */
using System;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using winbiowrapper;


namespace winbioclasses
{
    class Functions
    {
        /// <summary>
        /// Written only by NumberofSensors, with the id of the last enumerated unit. It keeps its
        /// old value when no units are found or enumeration fails.
        /// </summary>
        public static uint unitid_global;

        /// <summary>
        /// The method determines the subfactor from the finger position
        /// </summary>
        public static winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE DetermineSubfactor(int fingernum)
        {
            // Numbers 1 to 5 run through the left hand from little finger to thumb, and 6 to 10
            // through the right hand from thumb to little finger. For example, 7 maps to the right
            // index finger. Any other value, including 0 or a negative number, gives
            // NO_INFORMATION.
            switch (fingernum)
            {
                case 1:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER;
                case 2:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER;
                case 3:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER;
                case 4:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER;
                case 5:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB;
                case 6:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB;
                case 7:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER;
                case 8:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER;
                case 9:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER;
                case 10:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER;
                default:
                    return winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION;
            }
        }



        /// <summary>
        /// Determines the finger position of the finger from the subfactor
        /// </summary>
        public static winbiowrapper.Types.FingerPos DetermineFingerposfromSubfactor(winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE value)
        {
            // Every case, the default included, overwrites this value. So NO_FINGER is never
            // returned, and any subtype outside the ten positions, such as NO_INFORMATION, yields
            // FINGER_UNKOWN.
            winbiowrapper.Types.FingerPos _fingerpos = Types.FingerPos.NO_FINGER;
            switch (value)
            {
                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB:
                    _fingerpos = Types.FingerPos.RH_THUMB;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER:
                    _fingerpos = Types.FingerPos.RH_INDEX;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER:
                    _fingerpos = Types.FingerPos.RH_MIDDLE;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER:
                    _fingerpos = Types.FingerPos.RH_RING;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER:
                    _fingerpos = Types.FingerPos.RH_LITTLE;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB:
                    _fingerpos = Types.FingerPos.LH_THUMB;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER:
                    _fingerpos = Types.FingerPos.LH_INDEX;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER:
                    _fingerpos = Types.FingerPos.LH_MIDDLE;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER:
                    _fingerpos = Types.FingerPos.LH_RING;
                    break;

                case winbiowrapper.Types.WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER:
                    _fingerpos = Types.FingerPos.LH_LITTLE;
                    break;

                default:
                    _fingerpos = winbiowrapper.Types.FingerPos.FINGER_UNKOWN;
                    break;

            }
            return _fingerpos;
        }


        /// <summary>
        /// Returns the WINBIO Identity of the current user , returns a blank if no user is logged in
        /// </summary>
        public static unsafe winbiowrapper.Types.WINBIO_IDENTITY GetCurrentUserWinbioIdentity()
        {
            IntPtr hToken = IntPtr.Zero;
            // Returned unchanged when any step fails, so callers get a default identity whose Type
            // was never set.
            Types.WINBIO_IDENTITY _winbioidentity = new Types.WINBIO_IDENTITY();
            try
            {
                // The token of the current process is opened for read and query, so the user SID
                // can be read from it.
                if (NativeAPIs.OpenProcessToken(NativeAPIs.GetCurrentProcess(), (uint)(TokenAccessLevels.Read | TokenAccessLevels.Query), out hToken))
                {
                    uint dwBufferSize = 0;
                    WindowsIdentity currentUserIdentity = WindowsIdentity.GetCurrent();
                    // The first call passes a null buffer and a size of 0 only to learn the
                    // required size in dwBufferSize. It asks the WindowsIdentity token, while the
                    // real read below uses hToken.
                    NativeAPIs.GetTokenInformation(currentUserIdentity.Token, (uint)NativeAPIs.TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, dwBufferSize, out dwBufferSize);
                    currentUserIdentity.Dispose();
                    // Freed once the SID has been copied out of it.
                    IntPtr pToken = Marshal.AllocHGlobal((int)dwBufferSize);
                    if (NativeAPIs.GetTokenInformation(hToken, (uint)NativeAPIs.TOKEN_INFORMATION_CLASS.TokenUser, pToken, dwBufferSize, out dwBufferSize))
                    {
                        winbiowrapper.Types._TOKEN_USER _token = (Types._TOKEN_USER)Marshal.PtrToStructure(pToken, typeof(Types._TOKEN_USER));
                        // Copies the user SID into the identity's inline SID buffer, with 68 as
                        // the destination length.
                        NativeAPIs.CopySid(68, new IntPtr(_winbioidentity.AccountSid.Data), _token.User.Sid);
                        // Size is taken from the source SID, so the SID string conversion in
                        // Identity reads exactly that many bytes.
                        _winbioidentity.AccountSid.Size = NativeAPIs.GetLengthSid(_token.User.Sid);
                        // Type is set only after a successful copy. A failed token read leaves the
                        // identity blank.
                        _winbioidentity.Type = Types.WINBIO_IDENTITY_TYPE.WINBIO_ID_TYPE_SID;
                    }
                    // The buffer is freed whether or not the second call succeeded.
                    Marshal.FreeHGlobal(pToken);

                }

                if (hToken != IntPtr.Zero)
                {
                    // Closed here on the non-exception path, after the token has been used.
                    NativeAPIs.CloseHandle(hToken);
                }
            }
            catch (Exception x)
            {
                //Consume
            }
            return _winbioidentity;
        }

        /// <summary>
        /// This function determines and returns the number of Biometric sensors
        /// </summary>
        public static int NumberofSensors()
        {
            IntPtr unit_schema = IntPtr.Zero;
            int unit_count = 0;
            // SIZE_T, pointer-sized, as the native call writes the count
            IntPtr unit_count_size = IntPtr.Zero;
            uint hr = 0;

            try
            {
                // On success, unit_schema points to a contiguous native array of
                // WINBIO_UNIT_SCHEMA records, one for each fingerprint unit.
                hr = WinBioAPIS.WinBioEnumBiometricUnits(winbiowrapper.Types.WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, ref unit_schema, ref unit_count_size);
                // The count is read even when hr is not 0, so the method returns whatever the call
                // wrote there, 0 if nothing.
                unit_count = unit_count_size.ToInt32();
                if (hr == 0)
                {
                    if (unit_schema != IntPtr.Zero)
                    {
                        if (unit_count > 0)
                        {
                            BioSensorInfo[] _sens = new BioSensorInfo[unit_count];
                            for (int i = 0; i < unit_count; i++)
                            {
                                // Element i lies i schema sizes past the base address. For
                                // example, the third unit (i = 2) starts two schema sizes past
                                // unit_schema. The address is computed as a 64-bit value so it is
                                // not truncated on 64-bit processes.
                                IntPtr schema_IntPtr = new IntPtr(unit_schema.ToInt64() + (i * Marshal.SizeOf(typeof(Types.WINBIO_UNIT_SCHEMA))));
                                Types.WINBIO_UNIT_SCHEMA _unitschema = (Types.WINBIO_UNIT_SCHEMA)Marshal.PtrToStructure(schema_IntPtr, typeof(Types.WINBIO_UNIT_SCHEMA));
                                _sens[i] = (BioSensorInfo)_unitschema;
                                // Overwritten on each pass, so unitid_global ends as the last
                                // unit's id. For example, with units 3 then 5 it ends at 5.
                                unitid_global = _sens[i]._UnitId;
                            }
                        }

                    }
                }
            }
             catch(Exception ex)
            {
                NativeAPIs.OutputDebugString("Exception caught in SwipeMonitor while retrieve Sensor info: " + ex.Message);
            }
            finally
            {
                // The array is released whenever the call set it, also with a count of 0 or
                // after a parsing error.
                if (unit_schema != IntPtr.Zero)
                {
                    WinBioAPIS.WinBioFree(unit_schema);
                    unit_schema = IntPtr.Zero;
                }
            }

            // The count as reported by the native call, and not the number of records parsed, so
            // it can be non-zero even if parsing threw partway.
            return unit_count;
        }

    }

}
