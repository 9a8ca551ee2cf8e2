using System;

namespace winbioclasses
{
    /// <summary>
    /// Sensor details taken from a WINBIO_UNIT_SCHEMA.
    /// </summary>
    public class BioSensorInfo
    {
        internal uint _UnitId;

        public static explicit operator BioSensorInfo(winbiowrapper.Types.WINBIO_UNIT_SCHEMA schema)
        {
            BioSensorInfo info = new BioSensorInfo();
            info._UnitId = schema.UnitId;
            return info;
        }
    }
}
