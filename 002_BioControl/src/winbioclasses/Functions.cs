/*
 * Helpers around the WinBio API for a fingerprint sensor: mapping finger numbers and subtypes,
 * reading the current user's SID into a WINBIO_IDENTITY, counting sensor units, and sending an
 * indicator-state control code to a unit. ConfigLED first calls NumberofSensors, which stores the
 * last enumerated unit ID in the shared unitid_global, then locks, controls and unlocks that unit.
 * The IOCTL values are built during type initialization by BIO_CTL_CODE, from the device-type,
 * method and access fields declared above them.
 */
using System;
using System.Runtime.InteropServices;
using BioControl;
using static winbiowrapper.Types;

namespace winbioclasses
{
    class Functions
    {
        /// <summary>
        /// Static fields initialize in textual order, so these three must stay above the IOCTL
        /// fields. If they were moved below, BIO_CTL_CODE would read a FILE_DEVICE_BIOMETRIC of 0,
        /// and BIO_CTL_CODE(9) would give 0x24 instead of 0x440024.
        /// </summary>
        public static uint FILE_DEVICE_BIOMETRIC = 0x0044;
        public static uint METHOD_BUFFERED = 0x00000000;
        public static uint FILE_ANY_ACCESS = 0x00000000;

        /// <summary>
        /// ID of the unit that ConfigLED targets. It is 0 until the first enumeration, and each
        /// NumberofSensors call rewrites it with the last unit enumerated.
        /// </summary>
        public static uint unitid_global = 0;

        /// <summary>
        /// Function numbers of 2048 and above fall in the range Windows leaves for vendor-defined
        /// control codes.
        /// </summary>
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_ENROLLMENT_SWIPE_ACCEPTED = BIO_CTL_CODE(2073);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_ENROLLMENT_SWIPE_REJECTED = BIO_CTL_CODE(2080);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_IDENTIFICATION_SWIPE_ACCEPTED = BIO_CTL_CODE(2081);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_IDENTIFICATION_SWIPE_REJECTED = BIO_CTL_CODE(2082);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_ENABLE = BIO_CTL_CODE(2083);
        public static uint IOCTL_BIOMETRIC_VALIDITY_IS_LED_ENABLE = BIO_CTL_CODE(2084);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_SET_CONFIG = BIO_CTL_CODE(2085);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_GET_CONFIG = BIO_CTL_CODE(2086);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_IDLE = BIO_CTL_CODE(2087);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_READY_TO_SWIPE = BIO_CTL_CODE(2089);
        public static uint IOCTL_BIOMETRIC_VALIDITY_LED_ACTIVATE = BIO_CTL_CODE(2096);

        public static uint IOCTL_BIOMETRIC_GET_INDICATOR = BIO_CTL_CODE(8);// CTL_CODE(FILE_DEVICE_BIOMETRIC, 8, METHOD_BUFFERED, FILE_ANY_ACCESS);
        public static uint IOCTL_BIOMETRIC_SET_INDICATOR = BIO_CTL_CODE(9);// CTL_CODE(FILE_DEVICE_BIOMETRIC, 9, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// The code that ConfigLED sends: 3141 &lt;&lt; 2 is 0x3114, so the full value is 0x443114.
        /// </summary>
        public static uint HP_SET_SENSOR_INDICATOR_STATE = BIO_CTL_CODE(3141);

        // LED Indicator States...
        public static uint HP_SENSOR_LED_STATE_DISABLED = 0x00000000;
        /// <summary>
        /// Indicator states, passed to the control call as its 4-byte input.
        /// </summary>
        public static uint HP_SENSOR_LED_STATE_IDLE = 0x00000001;
        public static uint HP_SENSOR_LED_STATE_ACTIVE = 0x00000002;


        /// <summary>
        /// Maps 1 to 5 to the left hand from little finger to thumb, and 6 to 10 to the right hand
        /// from thumb to little finger; for example, 7 gives the right index finger. Any other
        /// number, including 0, gives no-information.
        /// </summary>
        public static WINBIO_BIOMETRIC_SUBTYPE DetermineSubfactor(int fingernum)
        {
            switch (fingernum)
            {
                case 1:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER;
                case 2:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER;
                case 3:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER;
                case 4:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER;
                case 5:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB;
                case 6:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB;
                case 7:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER;
                case 8:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER;
                case 9:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER;
                case 10:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER;
                default:
                    return WINBIO_BIOMETRIC_SUBTYPE.WINBIO_SUBTYPE_NO_INFORMATION;
            }
        }

        /// <summary>
        /// Maps the ten finger subtypes back to FingerPos. Every other subtype, including
        /// no-information, yields FINGER_UNKOWN, so the NO_FINGER starting value is never returned.
        /// </summary>
        public static FingerPos DetermineFingerposfromSubfactor(WINBIO_BIOMETRIC_SUBTYPE value)
        {

            FingerPos fingerpos = FingerPos.NO_FINGER;

            switch (value)
            {
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_THUMB:
                    fingerpos = FingerPos.RH_THUMB;

                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_INDEX_FINGER:
                    fingerpos = FingerPos.RH_INDEX;

                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER:
                    fingerpos = FingerPos.RH_MIDDLE;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_RING_FINGER:
                    fingerpos = FingerPos.RH_RING;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_RH_LITTLE_FINGER:
                    fingerpos = FingerPos.RH_LITTLE;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_THUMB:
                    fingerpos = FingerPos.LH_THUMB;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_INDEX_FINGER:
                    fingerpos = FingerPos.LH_INDEX;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER:
                    fingerpos = FingerPos.LH_MIDDLE;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_RING_FINGER:
                    fingerpos = FingerPos.LH_RING;
                    break;
                case WINBIO_BIOMETRIC_SUBTYPE.WINBIO_ANSI_381_POS_LH_LITTLE_FINGER:
                    fingerpos = FingerPos.LH_LITTLE;
                    break;
                default:
                    fingerpos = FingerPos.FINGER_UNKOWN;
                    break;
            }
            
            return fingerpos;
        }

        #region User SID
        /// <summary>
        /// Builds a WINBIO_IDENTITY for the user of this process's token. The SID, its size and the
        /// SID type are filled only when both token calls succeed; otherwise the
        /// default-constructed identity is returned, and any exception is only logged.
        /// </summary>
        static public WINBIO_IDENTITY GetCurrentUserWinbioIdentity()
        {
            WINBIO_IDENTITY winbioIdentity = new WINBIO_IDENTITY();
            try
            {
                IntPtr tokenProc = new IntPtr();
                if (NativeAPIs.OpenProcessToken(NativeAPIs.GetCurrentProcess(), (uint)NativeAPIs.TOKEN_ACCESS.TOKEN_READ, out tokenProc) == true)
                {
                    // Getting Buffer size
                    uint tokenInformationLen = 0;
                    // Size query: with a null buffer and a length of 0 the call writes the
                    // required length. The identity used here is disposed right after the
                    // statement.
                    using (System.Security.Principal.WindowsIdentity currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent())
                        NativeAPIs.GetTokenInformation(currentIdentity.Token, (uint)NativeAPIs.TOKEN_INFORMATION_CLASS.TokenUser, IntPtr.Zero, tokenInformationLen, out tokenInformationLen);

                    IntPtr interPtr = Marshal.AllocHGlobal((int)tokenInformationLen);
                    // The second call fills the buffer, this time through the process token opened
                    // above.
                    if (NativeAPIs.GetTokenInformation(tokenProc, (uint)NativeAPIs.TOKEN_INFORMATION_CLASS.TokenUser, interPtr, tokenInformationLen, out tokenInformationLen) == true)
                    {
                        _TOKEN_USER tokyUser = (_TOKEN_USER)Marshal.PtrToStructure(interPtr, typeof(_TOKEN_USER));
                        unsafe
                        {
                            // Copies the SID into the identity's fixed inline buffer with 68 as
                            // the byte limit; unsafe code is needed to take that buffer's address.
                            NativeAPIs.CopySid(68, new IntPtr(winbioIdentity.AccountSid.Data), tokyUser.User.Sid);
                        }
                        // Size records the actual SID length, which can be smaller than the
                        // buffer.
                        winbioIdentity.AccountSid.Size = NativeAPIs.GetLengthSid(tokyUser.User.Sid);
                        winbioIdentity.Type = WINBIO_IDENTITY_TYPE.WINBIO_ID_TYPE_SID;
                    }
                    // Freed whether or not the second call succeeded.
                    Marshal.FreeHGlobal(interPtr);
                }
                if (tokenProc != IntPtr.Zero)
                {
                    NativeAPIs.CloseHandle(tokenProc);
                }              
            }
            catch (Exception ex)
            {  
                NativeAPIs.OutputDebugString("Exception caught in BioControl, get user identity: "+ex.Message);
            }
            return winbioIdentity;
        }
        #endregion
      
        /// <summary>
        /// Sets the sensor indicator to newState. It refreshes unitid_global through
        /// NumberofSensors, locks that unit, sends the indicator-state code with newState as a
        /// 4-byte input buffer and readSize as the output buffer, then unlocks. The unit is
        /// unlocked only when locking returned S_OK, and no status reaches the caller.
        /// </summary>
        public static void ConfigLED(IntPtr hSession, uint newState)
        {
            /* Indicator Control codes*/
            uint unitId = 0;
            // SIZE_T, pointer-sized, as the native call writes the received size
            IntPtr indicatorsSize = IntPtr.Zero;
            uint readSize = 0;
            uint ppPayloadReturned = 0;
            uint newstate = newState;
            
            unsafe
            {
                // Locals of a value type live in this stack frame for the whole synchronous call,
                // so their addresses need no pinning.
                uint* addressNewState = &newstate;
                uint* addressReadsize = &readSize;

                // The return value is not used; the call is made so that unitid_global is
                // refreshed before locking.
                NumberofSensors();

                try
                {
                    unitId = WinBioAPIS.WinBioLockUnit(hSession, unitid_global);
                    if (unitId == WinBioConstants.S_OK)
                    {
                        unitId = WinBioAPIS.WinBioControlUnit(hSession, unitid_global, WINBIO_COMPONENT.WINBIO_COMPONENT_SENSOR,
                                                        HP_SET_SENSOR_INDICATOR_STATE, (IntPtr)addressNewState, Marshal.SizeOf(newState),
                                                        (IntPtr)addressReadsize, Marshal.SizeOf(readSize), ref indicatorsSize, ref ppPayloadReturned);
                        unitId = WinBioAPIS.WinBioUnlockUnit(hSession, unitid_global);
                    } 
                }
                catch (Exception ex)
                {
                    NativeAPIs.OutputDebugString("Exception caught in BioControl, ConfigLED:" + ex.Message);
                }
            } 
		}

        /// <summary>
        /// Enumerates fingerprint units and returns the count written by WinBio. Each schema is
        /// read at units plus i times the marshalled schema size, converted to BioSensorInfo, and
        /// its ID stored in unitid_global. With two units the field ends up holding the second
        /// unit's ID and the method returns 2.
        /// </summary>
        public static int NumberofSensors()
        {
            IntPtr units = IntPtr.Zero;
            int unitCount = 0;
            // SIZE_T, pointer-sized, as the native call writes the count
            IntPtr unitCountSize = IntPtr.Zero;
            uint resulttemp = 0;
            
            try
            {
                resulttemp = WinBioAPIS.WinBioEnumBiometricUnits(WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, ref units, ref unitCountSize);
                // The count is read before the status checks, so it is returned even when the
                // status is not success.
                unitCount = unitCountSize.ToInt32();
                if ((resulttemp == WinBioConstants.ERROR_SUCCESS) && (units != IntPtr.Zero) && (unitCount > 0))
                {
                    BioSensorInfo[] pUnitSchemata = new BioSensorInfo[unitCount];
                    for (int i = 0; i < unitCount; ++i)
                    {
                        IntPtr currentAddress = new IntPtr(units.ToInt64() + (i * Marshal.SizeOf(typeof(WINBIO_UNIT_SCHEMA))));

                        WINBIO_UNIT_SCHEMA winbioUnitSchema = (WINBIO_UNIT_SCHEMA)Marshal.PtrToStructure(currentAddress, typeof(WINBIO_UNIT_SCHEMA));
                        pUnitSchemata[i] = (BioSensorInfo)winbioUnitSchema;

                        unitid_global = pUnitSchemata[i]._UnitId;
                    }
                }
            }
            catch (Exception ex)
            {
                NativeAPIs.OutputDebugString("Exception caught in BioControl, get sensors: " + ex.Message);
            }
            finally
            {
                // The WinBio buffer is freed whenever the call set it, also with a count of 0 or
                // after a parsing error.
                if (units != IntPtr.Zero)
                {
                    WinBioAPIS.WinBioFree(units);
                    units = IntPtr.Zero;
                }
            }
            return unitCount;
        }


		//Builds an IOCTL control code from its device type, function, method and access parts
        public static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
        {
			// Device type sits from bit 16, access at bit 14, function at bit 2 and method at bit
			// 0. For example, BIO_CTL_CODE(9) gives 0x44 << 16 plus 9 << 2, which is 0x440024.
			// Function is not masked, so a value above 4095 would run into the access bits.
			return(DeviceType<<16 | Access<<14 | Function<<2 | Method);
        }

        /// <summary>
        /// Builds a buffered, any-access code for the biometric device type from a function number.
        /// </summary>
        public static uint BIO_CTL_CODE(uint code)
        {
            uint bio_code = Functions.CTL_CODE(Functions.FILE_DEVICE_BIOMETRIC, code, METHOD_BUFFERED, FILE_ANY_ACCESS);
            return bio_code;
        }

    
    }
}
