using System;
using System.Runtime.InteropServices;

namespace winbiowrapper
{
    /// <summary>
    /// Winbio and token types in their Windows SDK layout, nested so that callers can reach them
    /// as Types.X or through using static winbiowrapper.Types.
    /// </summary>
    public static class Types
    {
        public enum WINBIO_BIOMETRIC_TYPE : uint
        {
            WINBIO_TYPE_FINGERPRINT = 0x00000008
        }

        public enum WINBIO_POOL_TYPE : uint
        {
            WINBIO_POOL_SYSTEM = 1
        }

        public enum WINBIO_SESSION_FLAGS : uint
        {
            WINBIO_FLAG_DEFAULT = 0
        }

        public enum WINBIO_EVENT_TYPE : uint
        {
            WINBIO_EVENT_FP_UNCLAIMED_IDENTIFY = 2
        }

        public enum WINBIO_REJECT_DETAIL : uint
        {
        }

        /// <summary>
        /// An HRESULT returned by a Winbio call.
        /// </summary>
        public enum WINBIO_ERRORS : int
        {
        }

        public enum WINBIO_BIOMETRIC_SUBTYPE : byte
        {
            WINBIO_SUBTYPE_NO_INFORMATION = 0,
            WINBIO_ANSI_381_POS_RH_THUMB = 1,
            WINBIO_ANSI_381_POS_RH_INDEX_FINGER = 2,
            WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER = 3,
            WINBIO_ANSI_381_POS_RH_RING_FINGER = 4,
            WINBIO_ANSI_381_POS_RH_LITTLE_FINGER = 5,
            WINBIO_ANSI_381_POS_LH_THUMB = 6,
            WINBIO_ANSI_381_POS_LH_INDEX_FINGER = 7,
            WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER = 8,
            WINBIO_ANSI_381_POS_LH_RING_FINGER = 9,
            WINBIO_ANSI_381_POS_LH_LITTLE_FINGER = 10
        }

        public enum WINBIO_IDENTITY_TYPE : uint
        {
            WINBIO_ID_TYPE_SID = 3
        }

        public enum WINBIO_COMPONENT : uint
        {
            WINBIO_COMPONENT_SENSOR = 1
        }

        public enum WINBIO_CREDENTIAL_TYPE : uint
        {
        }

        public enum WINBIO_CREDENTIAL_FORMAT : uint
        {
        }

        public enum WINBIO_CREDENTIAL_STATE : uint
        {
        }

        /// <summary>
        /// The finger that a swipe or an enrollment used.
        /// </summary>
        public enum FingerPos
        {
            NO_FINGER,
            FINGER_UNKOWN,
            RH_THUMB,
            RH_INDEX,
            RH_MIDDLE,
            RH_RING,
            RH_LITTLE,
            LH_THUMB,
            LH_INDEX,
            LH_MIDDLE,
            LH_RING,
            LH_LITTLE
        }

        public unsafe struct WINBIO_ACCOUNT_SID
        {
            public uint Size;
            public fixed byte Data[68];
        }

        /// <summary>
        /// 76 bytes: the type, then a union of the template GUID and the account SID.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct WINBIO_IDENTITY
        {
            [FieldOffset(0)]
            public WINBIO_IDENTITY_TYPE Type;
            [FieldOffset(4)]
            public Guid TemplateGuid;
            [FieldOffset(4)]
            public WINBIO_ACCOUNT_SID AccountSid;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINBIO_UNCLAIMED_IDENTIFY
        {
            public uint UnitId;
            public WINBIO_IDENTITY Identity;
            public WINBIO_BIOMETRIC_SUBTYPE SubFactor;
            public WINBIO_REJECT_DETAIL RejectDetail;
        }

        /// <summary>
        /// 92 bytes: the event type, then the parameters of an unclaimed-identify event.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct WINBIO_EVENT
        {
            [FieldOffset(0)]
            public WINBIO_EVENT_TYPE Type;
            [FieldOffset(4)]
            public WINBIO_UNCLAIMED_IDENTIFY UnclaimedIdentity;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINBIO_VERSION
        {
            public uint MajorVersion;
            public uint MinorVersion;
        }

        /// <summary>
        /// 2588 bytes, the stride of the array that WinBioEnumBiometricUnits returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINBIO_UNIT_SCHEMA
        {
            public uint UnitId;
            public WINBIO_POOL_TYPE PoolType;
            public WINBIO_BIOMETRIC_TYPE BiometricFactor;
            public uint SensorSubType;
            public uint Capabilities;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DeviceInstanceId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Manufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string SerialNumber;
            public WINBIO_VERSION FirmwareVersion;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct _SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public uint Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct _TOKEN_USER
        {
            public _SID_AND_ATTRIBUTES User;
        }
    }
}
