/*
 * Reads rows from dBase tables through an OLE DB connection and exposes each row's fields as
 * properties. DBaseFile opens the connection when it is built, and its Open runs SELECT * on the
 * table a subclass has named. Each subclass then loads one row per ReadNext call, and its Find
 * methods scan forward from the current row. Every value passes through DBaseFileInfo, which
 * resolves columns by name (supplying names by position when the provider reports "NoName") and
 * returns the value as text for the caller to convert. The reader is shared state: Open must come
 * before ReadNext or Find, Close ends the reader, and Rewind restarts it at the first row.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using DalleRex.CommonData;

namespace DalleRex.DBaseImport
{
    /// <summary>
    /// Exception type for this import area, built from a message alone or from a message with an
    /// inner cause.
    /// </summary>
    class DBaseFileException : ApplicationException
    {
        public DBaseFileException(string strMessage) : base(strMessage)
        {
        }

        public DBaseFileException(string strMessage, Exception innerException) :
            base (strMessage, innerException)
        {
        }
    }

    /// <summary>
    /// Plain holder for one channel's settings and readings; it starts with an empty name, a zero
    /// interval, a start time of tick zero and an empty reading list.
    /// </summary>
    public class ChannelData
    {
        public int ChannelNum;
        public string Name = "";
        public LoggingFunctionType Type;
        public ReadingsType RdgsType = new ReadingsType();
        public DataUnitsType Units = new DataUnitsType();
        public TimeSpan MeasInterval = TimeSpan.FromSeconds(0);
        public DateTime StartTime = new DateTime(0);
        public ArrayList DataReadings = new ArrayList();

        public ChannelData()
        {
        }
    }

    class DBaseFile
    {
        // Member variables
        protected string m_strFileName;
        /// <summary>
        /// Folder holding the tables; it serves both as the OLE DB data source and as the directory
        /// Open checks for the file.
        /// </summary>
        protected string m_strPath;
        /// <summary>
        /// Opened in the constructor; nothing in this class closes it, and Close ends only the
        /// reader.
        /// </summary>
        protected OleDbConnection m_objConnection;
        protected OleDbCommand m_objCommand;
        /// <summary>
        /// Forward-only cursor over the last SELECT; each subclass's ReadNext advances it one row,
        /// so Open must have created it first.
        /// </summary>
        protected OleDbDataReader m_objReader;

        // Constructor
        public DBaseFile(string a_strPath)
        {
            // Empty until a subclass constructor or DBaseDataFile.Open(string) names the table;
            // Open needs it set.
            m_strFileName = "";
            m_strPath = a_strPath;
            m_objConnection = new OleDbConnection(
                        String.Format(
                        "Provider=VFPOLEDB.1;Data Source={0}",
                        m_strPath));

            // The connection opens as soon as the object is built, so a bad path or a missing
            // provider fails here with an exception rather than in Open.
            m_objConnection.Open();
            m_objConnection.ChangeDatabase(m_strPath);
        }

        public bool Open()
        {
            // Joins folder and table name with a backslash, e.g. folder C:\data and _prmcfg.dbf
            // give C:\data\_prmcfg.dbf.
            FileInfo objInfo = new FileInfo(m_strPath + "\\" + m_strFileName);

            if (!objInfo.Exists)
            {
                // No file - fail
                return false;
            }

            // The file name doubles as the table name in the query; whole rows are read, and
            // DBaseFileInfo later finds columns by name.
            String strSQLCommand = "SELECT * FROM " + m_strFileName;

            try
            {
                m_objCommand = new OleDbCommand(strSQLCommand, m_objConnection);
                // Any failure to run the query is reported as false rather than thrown, the same
                // result as a missing file.
                m_objReader = m_objCommand.ExecuteReader();
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// The base version reads nothing; each subclass overrides it to advance one row and copy
        /// that row into its properties, returning false at the end of the table or on a read
        /// error.
        /// </summary>
        public virtual bool ReadNext()
        {
            // Stuff to do is in the child classes
            return false;
        }

        /// <summary>
        /// The base version never matches; the overrides scan forward with ReadNext.
        /// </summary>
        public virtual bool Find(string a_strParam)
        {
            return false;
        }

        public void Close()
        {
            // Ends the reader only; the connection stays open so Open can run a new query on it.
            m_objReader.Close();
        }

        public void Rewind()
        {
            // The check keeps an already closed reader from being closed again; reopening runs the
            // SELECT anew, so the next ReadNext returns the first row.
            if (!m_objReader.IsClosed)
            {
                Close();
            }
            Open();
        }
    }

    class DBaseSiteFile : DBaseFile
    {
        // Member variables
        private string m_strLoggerID;
        private string m_strSiteName;

        // Properties
        public string LoggerID
        {
            get { return m_strLoggerID; }
            set { m_strLoggerID = value; }
        }

        public string SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        // Constructor
        public DBaseSiteFile(string a_strPath) : base(a_strPath)
        {
            // Fixed table name, which also selects the site column list in AssumePrimeWare when
            // headers come back as NoName.
            m_strFileName = "_sitecfg.dbf";
        }

        public override bool ReadNext()
        {

            try
            {
                // False here marks the end of the table; an exception while reading is also turned
                // into false, so callers cannot tell the two cases apart.
                if (!m_objReader.Read()) 
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Field metadata is rebuilt for each row from the live reader.
            DBaseFileInfo objInfo = 
                    new DBaseFileInfo(m_objReader, m_strFileName);
            // Values come back trimmed of trailing spaces, or empty when the column is null or
            // absent.
            m_strLoggerID = objInfo.GetValue("LOGGER_ID");
            m_strSiteName = objInfo.GetValue("SITE_NAME");

            return true;
        }

    }

    class DBaseParamFile : DBaseFile
    {
        // Member variables
        private string m_strLoggerID;
        private string m_strChannelNumber;
        private string m_strChannelDesc;
        private int m_intMeasInterval;
        private string m_strMeasUnits;

        // Properties
        public string LoggerID
        {
            get { return m_strLoggerID; }
            set { m_strLoggerID = value; }
        }

        public string ChannelNumber
        {
            get { return m_strChannelNumber; }
            set { m_strChannelNumber = value; }
        }

        public string ChannelDesc
        {
            get { return m_strChannelDesc; }
            set { m_strChannelDesc = value; }
        }

        public int MeasInterval
        {
            get { return m_intMeasInterval; }
            set { m_intMeasInterval = value; }
        }

        public string MeasUnits
        {
            get { return m_strMeasUnits; }
            set { m_strMeasUnits = value; }
        }

        // Constructor
        public DBaseParamFile(string a_strPath) : base(a_strPath)
        {
            // Fixed table name, which also picks the parameter column list for unnamed headers.
            m_strFileName = "_prmcfg.dbf";
        }

        public override bool ReadNext()
        {

            try
            {
                if (!m_objReader.Read()) 
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            DBaseFileInfo objInfo = 
                    new DBaseFileInfo(m_objReader, m_strFileName);
            m_strLoggerID = objInfo.GetValue("LOGGER_ID");
            m_strChannelNumber = objInfo.GetValue("CH_NUMBER");
            m_strChannelDesc = objInfo.GetValue("CH_DESC");
            
            string strMeasInterval;
            strMeasInterval = objInfo.GetValue("MEAS_INT");
            // MEAS_INT arrives as text, e.g. "60" becomes 60; a null numeric column comes back as
            // "0" and so gives 0.
            m_intMeasInterval = Convert.ToInt32(strMeasInterval);

            m_strMeasUnits = objInfo.GetValue("UNITS_1");

            return true;
        }

        /// <summary>
        /// Scans forward from the current row and stops on the first row whose LOGGER_ID equals the
        /// argument exactly (case-sensitive, after trailing spaces are trimmed), leaving that row's
        /// values in the properties. Rows before the match are consumed, so a second call continues
        /// after it, and Rewind restarts the scan. With no match the reader ends up at the end of
        /// the table and the properties hold the last row read.
        /// </summary>
        public override bool Find(string a_strLoggerID)
        {
            while (ReadNext())
            {
                if (m_strLoggerID == a_strLoggerID)
                {
                    // match!
                    return true;
                }
            }
            // none found
            return false;
        }

    }

    class DBaseDataFile : DBaseFile
    {
        // Member variables
        private DateTime m_dtStart;
        private string m_strChannelNumber;
        private int m_intMeasInterval;
        private int m_intNumReadings;
        /// <summary>
        /// Replaced by a new list on every ReadNext, so a list obtained through Readings keeps the
        /// values of the row it came from.
        /// </summary>
        private ArrayList m_arlReadings;

        // Constructor
        public DBaseDataFile(string a_strPath) : base(a_strPath)
        {
            // Starts empty so Readings is not null before the first row is read.
            m_arlReadings = new ArrayList();
        }

        // Properties
        public DateTime Start
        {
            get { return m_dtStart; }
            set { m_dtStart = value; }
        }

        public string ChannelNumber
        {
            get { return m_strChannelNumber; }
            set { m_strChannelNumber = value; }
        }

        public int MeasInterval
        {
            get { return m_intMeasInterval; }
            set { m_intMeasInterval = value; }
        }

        public int NumReadings
        {
            get { return m_intNumReadings; }
            set { m_intNumReadings = value; }
        }

        public ArrayList Readings
        {
            get { return m_arlReadings; }
            set { m_arlReadings = value; }
        }

        // Methods
        public bool Open(string a_strFileName)
        {
            // Data tables are named per site, so the table name is supplied here rather than in
            // the constructor, and then the shared Open runs the query.
            m_strFileName = a_strFileName;
            return Open();
        }

        public override bool ReadNext()
        {
            JulianConversion objConv = new JulianConversion();
            try
            {
                if (!m_objReader.Read()) 
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            DBaseFileInfo objInfo = 
                    new DBaseFileInfo(m_objReader, m_strFileName);
            m_strChannelNumber = objInfo.GetValue("CH_NUMBER");
            
            string strValue;
            strValue = objInfo.GetValue("TIME"); 
            // TIME holds a whole number that JulianConversion turns into the row's start time; a
            // non-numeric value throws from Convert.ToInt64.
            Int64 lngJulianTime = Convert.ToInt64(strValue);

            m_dtStart = objConv.JulianToDateTime(lngJulianTime);

            strValue = objInfo.GetValue("MEAS_INT");
            m_intMeasInterval = Convert.ToInt32(strValue);

            strValue = objInfo.GetValue("NO_ITEMS");
            // NO_ITEMS sets how many V columns are read; zero leaves Readings empty.
            m_intNumReadings = Convert.ToInt32(strValue);

            m_arlReadings = new ArrayList();

            // Add the readings
            for (int ii = 1; ii <= m_intNumReadings; ii++)
            {
                string strFieldName;
                // Columns are read by name in the order V1, V2 and so on up to NO_ITEMS, each
                // converted to double.
                strFieldName = "V" + ii.ToString();
                strValue = objInfo.GetValue(strFieldName);
                double dblValue = Convert.ToDouble(strValue);
                // Readings equal to -100000 are stored as LoggingFunction.NO_VALUE instead; e.g.
                // NO_ITEMS 3 with V1 to V3 of 1.5, -100000 and 2 gives a list of 1.5, NO_VALUE and
                // 2.0.
                if (dblValue == -100000)
                {
                    dblValue = LoggingFunction.NO_VALUE;
                }
                m_arlReadings.Add(dblValue);
            }

            return true;
        }

        /// <summary>
        /// Same forward scan as the parameter table, matching CH_NUMBER exactly; on a match the
        /// row's start time, interval and readings are already loaded.
        /// </summary>
        public override bool Find(string a_strChannelNum)
        {
            while (ReadNext())
            {
                if (m_strChannelNumber == a_strChannelNum)
                {
                    // match!
                    return true;
                }
            }
            // none found
            return false;
        }

        public bool Find(string a_strChannelNum, int a_intMeasInterval)
        {
            // Each pass calls the one-argument Find, which resumes after the previous match, so
            // this stops on the first row at or after the current position where channel and
            // interval both match. E.g. with rows (ch 1, 60), (ch 2, 60) and (ch 1, 900), a search
            // for ch 1 and 900 passes the first row on the interval test and the second on the
            // channel test, then stops on the third.
            while (Find(a_strChannelNum))
            {
                if (m_intMeasInterval == a_intMeasInterval)
                {
                    // Interval match!
                    return true;
                }
            }
            // none found
            return false;
        }

    }

    /// <summary>
    /// Records one reader's column names and types and keeps that reader, so GetValue always reads
    /// its current row.
    /// </summary>
    class DBaseFileInfo
    {
        // member variables
        private ArrayList m_arlFieldList;
        private OleDbDataReader m_objReader;

        // Constructor
        public DBaseFileInfo(OleDbDataReader a_objReader, string a_strFilename)
        {
            m_arlFieldList = new ArrayList();
            int intFieldCount = a_objReader.FieldCount;

            for (int ii = 0; ii < intFieldCount; ii++)
            {
                DBaseFieldInfo objInfo = new DBaseFieldInfo();
                objInfo.FieldType = a_objReader.GetFieldType(ii);
                objInfo.FieldName = a_objReader.GetName(ii);
                // When the provider reports a column as NoName, AssumePrimeWare supplies its name
                // by position from fixed lists chosen by the table's file name.
                if (objInfo.FieldName == "NoName")
                {
                    objInfo.FieldName = AssumePrimeWare(ii, a_strFilename);
                }
                m_arlFieldList.Add(objInfo);
            }

            m_objReader = a_objReader;
        }

        /// <summary>
        /// Finds a column whose name matches case-insensitively and returns its value as text:
        /// strings trimmed of trailing whitespace, numbers through ToString in the current culture.
        /// Null strings give "", null Double or Single give "0.0", null integer or Decimal columns
        /// give "0", and an exception while reading a number gives "0". If no column of that name
        /// has a handled type, the result is "".
        /// </summary>
        public string GetValue(string a_strFieldName)
        {
            string strReturn = "";

            // Upper-casing both sides makes the lookup case-insensitive, e.g. "meas_int" finds
            // MEAS_INT.
            a_strFieldName = a_strFieldName.ToUpper();

            for (int ii = 0; ii < m_arlFieldList.Count; ii++)
            {
                DBaseFieldInfo objInfo = (DBaseFieldInfo)m_arlFieldList[ii];
                if (objInfo.FieldName.ToUpper() == a_strFieldName)
                {
                    // this is the one
                    if (objInfo.FieldType.FullName == "System.String")
                    {
                        // strings
                        if (m_objReader.IsDBNull(ii))
                        {
                            // deal with null values
                            return strReturn;
                        }

                        return m_objReader.GetString(ii).TrimEnd(null);
                    }
                    else
                    {
                        // numbers
                        try
                        {
                            // Dispatch is on the .NET type name reported for the column; each
                            // branch tests for null first because the typed getters cannot read a
                            // null value.
                            switch (objInfo.FieldType.FullName)
                            {
                                case "System.Double":
                                    if (m_objReader.IsDBNull(ii))
                                    {
                                        return "0.0";
                                    }
                                    return m_objReader.GetDouble(ii).ToString();

                                case "System.Single":
                                    if (m_objReader.IsDBNull(ii))
                                    {
                                        return "0.0";
                                    }
                                    return m_objReader.GetFloat(ii).ToString();

                                case "System.Int16":
                                    if (m_objReader.IsDBNull(ii))
                                    {
                                        return "0";
                                    }
                                    return m_objReader.GetInt16(ii).ToString();

                                case "System.Int32":
                                    if (m_objReader.IsDBNull(ii))
                                    {
                                        return "0";
                                    }
                                    return m_objReader.GetInt32(ii).ToString();

                                case "System.Int64":
                                    if (m_objReader.IsDBNull(ii))
                                    {
                                        return "0";
                                    }
                                    return m_objReader.GetInt64(ii).ToString();
                                case "System.Decimal":
                                    if (m_objReader.IsDBNull(ii))
                                    {
                                        return "0";
                                    }
                                    return m_objReader.GetDecimal(ii).ToString();
                            }
                        }
                        catch 
                        {
                            return "0";
                        }
                    }
                }
            }
            return (strReturn);
        }

        /// <summary>
        /// Maps a column position to a name from the list for the given table: _sitecfg.dbf uses
        /// the site list, _prmcfg.dbf the parameter list, and any other name the data list. The
        /// file name match is exact and case-sensitive, so a differently cased config name falls
        /// through to the data list. The index must lie within the chosen list, which holds 13, 12
        /// or 100 names.
        /// </summary>
        private string AssumePrimeWare(int a_intIndex, string a_strFilename)
        {
            string[] strSiteList = {"LOGGER_ID", "S_GROUP", "SITE_NAME", "OP_NOTES", 
                    "LOGGER_TYP", "COM_INDX", "PHONE_NUM", "OUT_OF_SER", "LAST_COMMS",
                    "SW_VERS", "SER_NO", "SEC_CODE", "PROPERTIES"};

            string[] strParamList = {"LOGGER_ID", "CH_NUMBER", "P_GROUP", "CH_DESC",
                    "MEAS_INT", "UNITS_1", "UNITS_2", "M3", "C3", "M4", "C4", "I_MAXVAL"};

            // Data columns are CH_NUMBER, MEAS_INT, TIME and NO_ITEMS, followed by V1 to V96, so
            // an index n of 4 or more maps to V(n-3); e.g. index 4 is V1 and index 99 is V96.
            string[] strDataList = new string[100];
            strDataList[0] = "CH_NUMBER"; strDataList[1] = "MEAS_INT";
            strDataList[2] = "TIME"; strDataList[3] = "NO_ITEMS";
            strDataList[4] = "V1"; strDataList[5] = "V2";
            strDataList[6] = "V3"; strDataList[7] = "V4";
            strDataList[8] = "V5"; strDataList[9] = "V6";
            strDataList[10] = "V7"; strDataList[11] = "V8";
            strDataList[12] = "V9"; strDataList[13] = "V10";
            strDataList[14] = "V11"; strDataList[15] = "V12";
            strDataList[16] = "V13"; strDataList[17] = "V14";
            strDataList[18] = "V15"; strDataList[19] = "V16";
            strDataList[20] = "V17"; strDataList[21] = "V18";
            strDataList[22] = "V19"; strDataList[23] = "V20";
            strDataList[24] = "V21"; strDataList[25] = "V22";
            strDataList[26] = "V23"; strDataList[27] = "V24";
            strDataList[28] = "V25"; strDataList[29] = "V26";
            strDataList[30] = "V27"; strDataList[31] = "V28";
            strDataList[32] = "V29"; strDataList[33] = "V30";
            strDataList[34] = "V31"; strDataList[35] = "V32";
            strDataList[36] = "V33"; strDataList[37] = "V34";
            strDataList[38] = "V35"; strDataList[39] = "V36";
            strDataList[40] = "V37"; strDataList[41] = "V38";
            strDataList[42] = "V39"; strDataList[43] = "V40";
            strDataList[44] = "V41"; strDataList[45] = "V42";
            strDataList[46] = "V43"; strDataList[47] = "V44";
            strDataList[48] = "V45"; strDataList[49] = "V46";
            strDataList[50] = "V47"; strDataList[51] = "V48";
            strDataList[52] = "V49"; strDataList[53] = "V50";
            strDataList[54] = "V51"; strDataList[55] = "V52";
            strDataList[56] = "V53"; strDataList[57] = "V54";
            strDataList[58] = "V55"; strDataList[59] = "V56";
            strDataList[60] = "V57"; strDataList[61] = "V58";
            strDataList[62] = "V59"; strDataList[63] = "V60";
            strDataList[64] = "V61"; strDataList[65] = "V62";
            strDataList[66] = "V63"; strDataList[67] = "V64";
            strDataList[68] = "V65"; strDataList[69] = "V66";
            strDataList[70] = "V67"; strDataList[71] = "V68";
            strDataList[72] = "V69"; strDataList[73] = "V70";
            strDataList[74] = "V71"; strDataList[75] = "V72";
            strDataList[76] = "V73"; strDataList[77] = "V74";
            strDataList[78] = "V75"; strDataList[79] = "V76";
            strDataList[80] = "V77"; strDataList[81] = "V78";
            strDataList[82] = "V79"; strDataList[83] = "V80";
            strDataList[84] = "V81"; strDataList[85] = "V82";
            strDataList[86] = "V83"; strDataList[87] = "V84";
            strDataList[88] = "V85"; strDataList[89] = "V86";
            strDataList[90] = "V87"; strDataList[91] = "V88";
            strDataList[92] = "V89"; strDataList[93] = "V90";
            strDataList[94] = "V91"; strDataList[95] = "V92";
            strDataList[96] = "V93"; strDataList[97] = "V94";
            strDataList[98] = "V95"; strDataList[99] = "V96";

            if (a_strFilename == "_sitecfg.dbf")
            {
                return (strSiteList[a_intIndex]);
            }
            else if (a_strFilename == "_prmcfg.dbf")
            {
                return (strParamList[a_intIndex]);
            }
            else 
            {
                return (strDataList[a_intIndex]);
            }
        }
          
    }

    /// <summary>
    /// Name and .NET type of one column, as recorded by DBaseFileInfo.
    /// </summary>
    class DBaseFieldInfo
    {
        // member variables
        public Type FieldType;
        public string FieldName;
    }
        
}
