/*
 * Wraps the enums for what a logging function measures, what kind of reading it logs and its data
 * units in classes that each convert implicitly from their enum and give the member's name from
 * ToString. LoggingFunctionType can also parse that name back into its enum, and ReadingsType
 * converts back to its enum implicitly.
 */
using System;

namespace DalleRex.CommonData
{
    public enum LoggingFunctionEnum
    {
        /// <summary>
        /// ErrorValue is the first member and so the value of a zero or default
        /// LoggingFunctionEnum.
        /// </summary>
        ErrorValue,
        MeasuredFlowTotal,
        MeasuredFlowInstant,
        MeasuredVolume
    }

    public enum ReadingsTypeEnum
    {
        ErrorReadingsValue,
        ReadingsTotaliser,
        ReadingsInstant,
        ReadingsHigh,
        ReadingsLow
    }

    public enum DataUnitsEnum
    {
        ErrorValue,
        MeasuredVolumeValue,
        MeasuredFlowValue,
        MeasuredDepthValue,
        MeasuredFlowTotalValue
    }

    /// <summary>
    /// What a logging function measures.
    /// </summary>
    public class LoggingFunctionType
    {
        private LoggingFunctionEnum m_enuType;

        public LoggingFunctionType(LoggingFunctionEnum a_enuType)
        {
            m_enuType = a_enuType;
        }

        /// <summary>
        /// Each conversion builds a new object and Equals is not overridden, so two
        /// LoggingFunctionType values made from the same member compare unequal.
        /// </summary>
        public static implicit operator LoggingFunctionType(LoggingFunctionEnum a_enuType)
        {
            return new LoggingFunctionType(a_enuType);
        }

        public override string ToString()
        {
            return m_enuType.ToString();
        }

        /// <summary>
        /// Gives the type whose text this is; any other text throws ArgumentException.
        /// </summary>
        public static LoggingFunctionEnum Parse(string a_strType)
        {
            // Compares with the exact, case-sensitive member name: "MeasuredVolume" gives
            // MeasuredVolume, while "measuredvolume" or a name with spaces around it throws.
            foreach (LoggingFunctionEnum enuType in Enum.GetValues(typeof(LoggingFunctionEnum)))
            {
                if (enuType.ToString() == a_strType)
                {
                    return enuType;
                }
            }
            throw new ArgumentException("Not a logging function type: " + a_strType);
        }
    }

    /// <summary>
    /// What kind of reading a logged value is.
    /// </summary>
    public class ReadingsType
    {
        /// <summary>
        /// Stays ErrorReadingsValue for a ReadingsType made with its constructor; only the implicit
        /// conversion from the enum sets another value.
        /// </summary>
        private ReadingsTypeEnum m_enuType = ReadingsTypeEnum.ErrorReadingsValue;

        public ReadingsType()
        {
        }

        public static implicit operator ReadingsType(ReadingsTypeEnum a_enuType)
        {
            ReadingsType objType = new ReadingsType();
            objType.m_enuType = a_enuType;
            return objType;
        }

        /// <summary>
        /// A null ReadingsType throws NullReferenceException here.
        /// </summary>
        public static implicit operator ReadingsTypeEnum(ReadingsType a_objType)
        {
            return a_objType.m_enuType;
        }

        public override string ToString()
        {
            return m_enuType.ToString();
        }
    }

    /// <summary>
    /// The units of the logged values.
    /// </summary>
    public class DataUnitsType
    {
        private DataUnitsEnum m_enuUnits = DataUnitsEnum.ErrorValue;

        public DataUnitsType()
        {
        }

        public static implicit operator DataUnitsType(DataUnitsEnum a_enuUnits)
        {
            DataUnitsType objUnits = new DataUnitsType();
            objUnits.m_enuUnits = a_enuUnits;
            return objUnits;
        }

        public override string ToString()
        {
            return m_enuUnits.ToString();
        }
    }
}
