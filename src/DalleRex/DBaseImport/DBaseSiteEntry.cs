/*
 * Holds one site's state for import: its name, the ID used to build its table file name, whether
 * it is selected, the date range seen and a record count.
 */
using System;

namespace DalleRex.DBaseImport
{
    public class DBaseSiteEntry
    {
        private string m_strSiteName;
        private string m_strFileID;
        private bool m_bolSelected;
        private DateTime m_dtMin;
        private DateTime m_dtMax;
        private int m_intRecordCount;

        public DBaseSiteEntry(string a_strSiteName, string a_strFileID)
        {
            m_strSiteName = a_strSiteName;
            m_strFileID = a_strFileID;
            m_bolSelected = false;
            // Min starts at the largest date and Max at the smallest, so any real date compares
            // below Min and above Max.
            m_dtMin = DateTime.MaxValue;
            m_dtMax = DateTime.MinValue;
            m_intRecordCount = 0;
        }

        public string SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        public string FileID
        {
            get { return m_strFileID; }
            set { m_strFileID = value; }
        }

        public bool Selected
        {
            get { return m_bolSelected; }
            set { m_bolSelected = value; }
        }

        public DateTime Min
        {
            get { return m_dtMin; }
            set { m_dtMin = value; }
        }

        public DateTime Max
        {
            get { return m_dtMax; }
            set { m_dtMax = value; }
        }

        public int RecordCount
        {
            get { return m_intRecordCount; }
            set { m_intRecordCount = value; }
        }

        /// <summary>
        /// Private, so code outside the class must supply a site name and a file ID.
        /// </summary>
        private DBaseSiteEntry()
        {
        }

        /// <summary>
        /// True gives "P" + FileID + ".dbf" and false gives "D" + FileID + ".dbf"; e.g. FileID 0042
        /// yields P0042.dbf or D0042.dbf.
        /// </summary>
        public string MakeFileName(bool a_bolWisdomFile)
        {
            if (a_bolWisdomFile)
            {
                return ("P" + m_strFileID + ".dbf");
            }
            else
            {
                return ("D" + m_strFileID + ".dbf");
            }
        }

    }

}
