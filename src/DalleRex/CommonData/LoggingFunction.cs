using System;
using System.Collections;

namespace DalleRex.CommonData
{
    /// <summary>
    /// Raised for logged data that can't be kept.
    /// </summary>
    public class LoggedDataException : ApplicationException
    {
        public LoggedDataException(string astrMessage) : base(astrMessage) { }
    }

    /// <summary>
    /// A run of readings, one each interval of its logging function from Start on.
    /// </summary>
    public class LoggedDataBlock
    {
        public DateTime Start;
        public ArrayList Readings;
    }

    /// <summary>
    /// One measurement of a site with its logged data, in blocks of evenly spaced readings.
    /// </summary>
    public class LoggingFunction
    {
        // The value of a missing reading, which no real reading takes.
        public const double NO_VALUE = double.MinValue;

        public string SiteName = "";
        public string Name = "";
        public LoggingFunctionType Type = LoggingFunctionEnum.ErrorValue;
        public ReadingsType ReadingsType = new ReadingsType();
        public DataUnitsType DataUnits = new DataUnitsType();
        public TimeSpan DataInterval = TimeSpan.Zero;
        public ArrayList DataBlocks = new ArrayList();

        public void AddLoggedDataBlock(DateTime a_dtStart, ArrayList a_arlReadings, DataUnitsType a_objUnits)
        {
            if (DataInterval <= TimeSpan.Zero)
            {
                throw new LoggedDataException(Name + ": no data interval to place the readings in time");
            }
            LoggedDataBlock objBlock = new LoggedDataBlock();
            objBlock.Start = a_dtStart;
            objBlock.Readings = a_arlReadings;
            DataBlocks.Add(objBlock);
        }
    }
}
