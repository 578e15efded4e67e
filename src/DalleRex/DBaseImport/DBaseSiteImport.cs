/*
 * Bundles the settings for a site import: the folder path, the start and end of the date range,
 * and the list of sites.
 */
using System;
using System.Collections;

namespace DalleRex.DBaseImport
{
    public class DBaseSiteImport
    {
        private string m_strPath;
        private DateTime m_dtStart;
        private DateTime m_dtEnd;
        private ArrayList m_arlSiteList;


        public string Path
        {
            get { return m_strPath; }
            set { m_strPath = value; }
        }

        public DateTime Start
        {
            get { return m_dtStart; }
            set { m_dtStart = value; }
        }

        public DateTime End
        {
            get { return m_dtEnd; }
            set { m_dtEnd = value; }
        }

        public ArrayList SiteList
        {
            get { return m_arlSiteList; }
            set { m_arlSiteList = value; }
        }

        public DBaseSiteImport()
        {
            m_strPath = "";
            // Both ends default to the current time, giving a zero-length range until they are
            // set.
            m_dtStart = m_dtEnd = DateTime.Now;
            m_arlSiteList = new ArrayList();
        }

        public DBaseSiteImport(string a_strPath, DateTime a_dtStart, DateTime a_dtEnd,
                                ArrayList a_arlSiteList)
        {
            m_strPath = a_strPath;
            m_dtStart = a_dtStart;
            m_dtEnd = a_dtEnd;
            // Keeps the caller's list object rather than a copy, so later changes to that list
            // show here.
            m_arlSiteList = a_arlSiteList;
        }

    }
}
