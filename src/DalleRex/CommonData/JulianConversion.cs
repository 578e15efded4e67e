using System;

namespace DalleRex.CommonData
{
    /// <summary>
    /// Julian time: whole seconds counted from 1 January 1970 00:00 on the logger's clock, with no
    /// time-zone shift.
    /// </summary>
    public class JulianConversion
    {
        private static readonly DateTime m_dtEpoch = new DateTime(1970, 1, 1, 0, 0, 0);

        public double GetCurrentJulianTime()
        {
            return (DateTime.Now - m_dtEpoch).TotalSeconds;
        }

        public DateTime JulianToDateTime(long a_lngJulianTime)
        {
            return m_dtEpoch.AddSeconds(a_lngJulianTime);
        }
    }
}
