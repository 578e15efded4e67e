// Stand-in for System.Data.OleDb with the Visual FoxPro provider, which Mono does not have: it
// reads the dBase tables (.dbf) of the folder named as Data Source itself. Only the members that
// the table readers call.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private string m_strFolder = "";

        /// <summary>
        /// Only the Data Source entry of the connection string is kept and every other entry is
        /// ignored in this stub, whereas OleDbConnection uses the Provider entry to pick its
        /// provider.
        /// </summary>
        public OleDbConnection(string a_strConnectionString)
        {
            foreach (string strPart in a_strConnectionString.Split(';'))
            {
                string[] strPair = strPart.Split(new char[] { '=' }, 2);
                if (strPair.Length == 2 && strPair[0].Trim().ToLower() == "data source")
                {
                    m_strFolder = strPair[1].Trim();
                }
            }
        }

        public string Database
        {
            get { return m_strFolder; }
        }

        /// <summary>
        /// Only checks that the folder exists, where OleDbConnection.Open opens a session with the
        /// provider.
        /// </summary>
        public void Open()
        {
            if (!Directory.Exists(m_strFolder))
            {
                throw new InvalidOperationException("No such database folder: " + m_strFolder);
            }
        }

        public void ChangeDatabase(string a_strDatabase)
        {
            m_strFolder = a_strDatabase;
        }
    }

    public class OleDbCommand
    {
        private string m_strSQL;
        private OleDbConnection m_objConnection;

        public OleDbCommand(string a_strSQL, OleDbConnection a_objConnection)
        {
            m_strSQL = a_strSQL;
            m_objConnection = a_objConnection;
        }

        /// <summary>
        /// Runs "SELECT * FROM table", the one query that the readers make.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            // Command text other than SELECT * FROM followed by a file name throws
            // NotSupportedException in this stub, where OleDbCommand hands any text to the
            // provider; the table name is read straight as a file name in the folder.
            const string strSelect = "SELECT * FROM ";
            if (!m_strSQL.StartsWith(strSelect, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(m_strSQL);
            }
            string strTable = m_strSQL.Substring(strSelect.Length).Trim();
            return new OleDbDataReader(
                File.ReadAllBytes(Path.Combine(m_objConnection.Database, strTable)));
        }
    }

    /// <summary>
    /// Reads the header, field descriptors and records of a .dbf table, passing over deleted rows.
    /// </summary>
    public class OleDbDataReader
    {
        private byte[] m_bytTable;
        private int m_intRecordCount;
        private int m_intHeaderLength;
        private int m_intRecordLength;
        private ArrayList m_arlNames = new ArrayList();
        private ArrayList m_arlTypes = new ArrayList();
        private ArrayList m_arlLengths = new ArrayList();
        private int m_intRecord = -1;
        private object[] m_objValues;
        private bool m_bolClosed = false;

        public OleDbDataReader(byte[] a_bytTable)
        {
            m_bytTable = a_bytTable;
            m_intRecordCount = BitConverter.ToInt32(a_bytTable, 4);
            m_intHeaderLength = BitConverter.ToInt16(a_bytTable, 8);
            m_intRecordLength = BitConverter.ToInt16(a_bytTable, 10);

            // Field descriptors of 32 bytes follow the 32-byte header, up to the 0x0D terminator.
            for (int intPos = 32; intPos < m_intHeaderLength && a_bytTable[intPos] != 0x0D; intPos += 32)
            {
                string strName = Encoding.ASCII.GetString(a_bytTable, intPos, 11).Split('\0')[0].Trim();
                m_arlNames.Add(strName.Length == 0 ? "NoName" : strName);
                m_arlTypes.Add((char)a_bytTable[intPos + 11]);
                m_arlLengths.Add((int)a_bytTable[intPos + 16]);
            }
        }

        public int FieldCount
        {
            get { return m_arlNames.Count; }
        }

        public bool IsClosed
        {
            get { return m_bolClosed; }
        }

        public bool Read()
        {
            if (m_bolClosed)
            {
                throw new InvalidOperationException("The reader is closed.");
            }
            while (++m_intRecord < m_intRecordCount)
            {
                int intPos = m_intHeaderLength + m_intRecord * m_intRecordLength;
                if (m_bytTable[intPos] == '*')
                {
                    // deleted row
                    continue;
                }
                m_objValues = new object[FieldCount];
                intPos++;
                for (int ii = 0; ii < FieldCount; ii++)
                {
                    m_objValues[ii] = ReadField((char)m_arlTypes[ii], intPos, (int)m_arlLengths[ii]);
                    intPos += (int)m_arlLengths[ii];
                }
                return true;
            }
            return false;
        }

        private object ReadField(char a_chrType, int a_intPos, int a_intLength)
        {
            switch (a_chrType)
            {
                case 'I':
                    return BitConverter.ToInt32(m_bytTable, a_intPos);
                case 'B':
                    return BitConverter.ToDouble(m_bytTable, a_intPos);
                case 'N':
                case 'F':
                    string strNumber = Encoding.ASCII.GetString(m_bytTable, a_intPos, a_intLength).Trim();
                    if (strNumber.Length == 0)
                    {
                        return DBNull.Value;
                    }
                    return Decimal.Parse(strNumber, NumberStyles.Float, CultureInfo.InvariantCulture);
                // Every field type other than I, B, N and F comes back as text in this stub, where
                // the provider gives types such as dates and logicals their own .NET types.
                default:
                    return Encoding.Default.GetString(m_bytTable, a_intPos, a_intLength);
            }
        }

        public void Close()
        {
            m_bolClosed = true;
        }

        public string GetName(int a_intIndex)
        {
            return (string)m_arlNames[a_intIndex];
        }

        public Type GetFieldType(int a_intIndex)
        {
            switch ((char)m_arlTypes[a_intIndex])
            {
                case 'I':
                    return typeof(Int32);
                case 'B':
                    return typeof(Double);
                case 'N':
                case 'F':
                    return typeof(Decimal);
                default:
                    return typeof(String);
            }
        }

        public bool IsDBNull(int a_intIndex)
        {
            return m_objValues[a_intIndex] == DBNull.Value;
        }

        public string GetString(int a_intIndex)
        {
            return (string)m_objValues[a_intIndex];
        }

        public double GetDouble(int a_intIndex)
        {
            return (double)m_objValues[a_intIndex];
        }

        public float GetFloat(int a_intIndex)
        {
            return (float)m_objValues[a_intIndex];
        }

        public short GetInt16(int a_intIndex)
        {
            return (short)m_objValues[a_intIndex];
        }

        public int GetInt32(int a_intIndex)
        {
            return (int)m_objValues[a_intIndex];
        }

        public long GetInt64(int a_intIndex)
        {
            return (long)m_objValues[a_intIndex];
        }

        public decimal GetDecimal(int a_intIndex)
        {
            return (decimal)m_objValues[a_intIndex];
        }
    }
}
