/*
 * Scans a folder of dBase logger files, lists the sites found there with the time span of their
 * data, and imports the chosen sites over a chosen date range. On load, and after each folder
 * pick, PopulateSiteList reads the site table and calls FindMaxMinTimes per site to fill
 * m_arlSiteList in list box order. Selecting entries marks sites and sets the date pickers to
 * their combined span. Import hands the selection to ImportData, which runs ImportFile per site to
 * collect readings, build logging functions and save them through the host. Long loops report
 * through UpdateProgress, which also carries the abort flag set on close.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.Threading;

using DalleRex.CommonData;
using DalleRex.PlugIn;
using Valmebex.Utilities;

namespace DalleRex.DBaseImport
{
    /// <summary>
    /// Hosted as a plug-in form: the host reads the IPlugInForm members, and saved data goes back
    /// through the host of m_objSourcePlugIn.
    /// </summary>
    public class DBaseImportForm : Form, IPlugInForm
    {
        #region Private Variables

        private Label lblImportFolder;
        private TextBox txtImportFolder;
        private Button btnSelectFolder;
        private Label lblFrom;
        private Label lblTo;
        /// <summary>
        /// Folder that both the scan and the import read from; it starts at the desktop and changes
        /// only through the folder dialog.
        /// </summary>
        private string m_strFolder;
        /// <summary>
        /// Holds DBaseSiteEntry objects in the same order as the lstSites items, so a list box
        /// index is also an index here; each scan rebuilds it.
        /// </summary>
        private ArrayList m_arlSiteList;
        private Button btnCancel;
        private Button btnImport;
        private ListBox lstSites;
        private DateTimePicker dtpStart;
        private DateTimePicker dtpEnd;
        /// <summary>
        /// The StatusBarPanels getter creates the panel and progress bar; PopulateSiteList,
        /// ImportFile and UpdateProgress need the progress bar to exist already.
        /// </summary>
        private PWStatusBarPanel m_objStatusBarPanel = null;
        private PWStatusBarProgressBar m_objStatusBarProgressBar;
        private PWStatusBarProgressBar.PWStatusBarProgressBarProperties m_objPWStatusBarProgressBarProperties;
        private Label label1;
        private Label lblFolder;
        private Label label2;
        /// <summary>
        /// Set when the form starts closing; once it is set, UpdateProgress returns false, which
        /// stops the scan and import loops.
        /// </summary>
        private bool m_bolAborted;
        private TableLayoutPanel tableDates;
        private TableLayoutPanel tableFolder;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Reading types that PermittedType lets through; the constructor adds only
        /// ReadingsInstant, so only channels that decode to that type are scanned or imported.
        /// </summary>
        private ArrayList m_arlPermittedTypes = new ArrayList();

        /// <summary>
        /// Looks up localised messages by key, such as srBuilding; a key that is not found gives
        /// null, which string concatenation shows as empty.
        /// </summary>
        private static ResourceManager resourceManager
                = new ResourceManager("DBaseImport.Language", Assembly.GetExecutingAssembly());

        private IPlugBI m_objSourcePlugIn = null;
        /// <summary>
        /// A list set here is used by UpdateTimes and the import, but lstSites is not rebuilt, so
        /// its order must still match the list box.
        /// </summary>
        public ArrayList SiteList
        {
            get { return m_arlSiteList; }           //Property getter
            set { m_arlSiteList = value; }          //Property setter
        }

        #endregion Private Variables

        /// <summary>
        ///    Initialize the form
        /// </summary>
        public DBaseImportForm(IPlugBI objSourcePlugIn)
        {
            //Make UI culture same as current culture
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            m_objSourcePlugIn = objSourcePlugIn;

            InitializeComponent();
            JulianConversion objJulianConversion = new JulianConversion();

            // Only the default folder is set here; the scan itself waits for Load.
            m_strFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            txtImportFolder.Text = m_strFolder;
            // Both pickers start at the current time, taken through the Julian conversion; the
            // scan on Load later replaces them through UpdateTimes.
            dtpStart.Value = objJulianConversion.JulianToDateTime((long)(objJulianConversion.GetCurrentJulianTime()));
            dtpEnd.Value = objJulianConversion.JulianToDateTime((long)(objJulianConversion.GetCurrentJulianTime()));

            // Add more ReadingsTypeEnum values here to let other channel kinds through
            // PermittedType.
            m_arlPermittedTypes.Add(ReadingsTypeEnum.ReadingsInstant);

            // The scan shows its progress, so it waits until the host has read StatusBarPanels
            // and shows the form.
            this.Load += delegate { PopulateSiteList(); };
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only when disposing is true, following the standard
            // Dispose pattern.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region IPlugInForm Members

        IPlugBI IPlugInForm.SourcePlugIn
        {
            get { return m_objSourcePlugIn; }
        }

        bool IPlugInForm.CloseAfterCreate
        {
            get { return false; }
        }

        PWStatusBarPanel[] IPlugInForm.StatusBarPanels
        {
            get
            {
                // Each read builds a new panel and progress bar, so progress goes to whichever
                // panel was returned last.
                m_objStatusBarPanel = new PWStatusBarPanel();
                using (StatusBar objStatusBar = new StatusBar())
                using (Graphics objGraphics = objStatusBar.CreateGraphics())
                {
                    // The panel is as wide as a fixed sample sentence drawn in the status bar
                    // font, plus 4 pixels; the width is measured on a temporary StatusBar that is
                    // disposed straight away.
                    m_objStatusBarPanel.Width = (int)objGraphics.MeasureString(
                        "A very long string to make the progress bar as wide as possible",
                        objStatusBar.Font).Width + 4;
                }
                m_objStatusBarProgressBar =
                    new PWStatusBarProgressBar(m_objStatusBarPanel, ref m_objPWStatusBarProgressBarProperties);

                return new PWStatusBarPanel[1] { m_objStatusBarPanel };
            }
        }

        /// <summary>
        /// No toolbars or property pages are offered, and ApplyProperties has nothing to apply.
        /// </summary>
        PWToolBar[] IPlugInForm.ToolBars
        {
            get { return null; }
        }

        void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }

        PWTabPage[] IPlugInForm.PropertyPages
        {
            get { return null; }
        }

        #endregion IPlugInForm Members

        #region Private Functions

        #region Windows Form Designer generated code

        /// <summary>
        /// Layout built by the designer: texts, positions and sizes come from the form's resources,
        /// the site list allows multiple selection, btnCancel also answers the Esc key, and Closing
        /// is wired to set the abort flag.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBaseImportForm));
            this.lblImportFolder = new System.Windows.Forms.Label();
            this.txtImportFolder = new System.Windows.Forms.TextBox();
            this.btnSelectFolder = new System.Windows.Forms.Button();
            this.lblFrom = new System.Windows.Forms.Label();
            this.lblTo = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.lstSites = new System.Windows.Forms.ListBox();
            this.dtpStart = new System.Windows.Forms.DateTimePicker();
            this.dtpEnd = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.lblFolder = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tableDates = new System.Windows.Forms.TableLayoutPanel();
            this.tableFolder = new System.Windows.Forms.TableLayoutPanel();
            this.tableDates.SuspendLayout();
            this.tableFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblImportFolder
            // 
            this.lblImportFolder.AccessibleDescription = null;
            this.lblImportFolder.AccessibleName = null;
            resources.ApplyResources(this.lblImportFolder, "lblImportFolder");
            this.lblImportFolder.Font = null;
            this.lblImportFolder.Name = "lblImportFolder";

            // 
            // txtImportFolder
            //
            this.txtImportFolder.AccessibleDescription = null;
            this.txtImportFolder.AccessibleName = null;
            resources.ApplyResources(this.txtImportFolder, "txtImportFolder");
            this.txtImportFolder.BackgroundImage = null;
            this.txtImportFolder.Font = null;
            this.txtImportFolder.Name = "txtImportFolder";
            // 
            // btnSelectFolder
            //
            this.btnSelectFolder.AccessibleDescription = null;
            this.btnSelectFolder.AccessibleName = null;
            resources.ApplyResources(this.btnSelectFolder, "btnSelectFolder");
            this.btnSelectFolder.BackgroundImage = null;
            this.btnSelectFolder.Font = null;
            this.btnSelectFolder.Name = "btnSelectFolder";
            this.btnSelectFolder.Click += new System.EventHandler(this.btnSelectFolder_Click);
            // 
            // lblFrom
            //
            this.lblFrom.AccessibleDescription = null;
            this.lblFrom.AccessibleName = null;
            resources.ApplyResources(this.lblFrom, "lblFrom");
            this.lblFrom.Font = null;
            this.lblFrom.Name = "lblFrom";
            // 
            // lblTo
            //
            this.lblTo.AccessibleDescription = null;
            this.lblTo.AccessibleName = null;
            resources.ApplyResources(this.lblTo, "lblTo");
            this.lblTo.Font = null;
            this.lblTo.Name = "lblTo";
            // 
            // btnCancel
            //
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnImport
            //
            this.btnImport.AccessibleDescription = null;
            this.btnImport.AccessibleName = null;
            resources.ApplyResources(this.btnImport, "btnImport");
            this.btnImport.BackgroundImage = null;
            this.btnImport.Font = null;
            this.btnImport.Name = "btnImport";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // lstSites
            //
            this.lstSites.AccessibleDescription = null;
            this.lstSites.AccessibleName = null;
            resources.ApplyResources(this.lstSites, "lstSites");
            this.lstSites.BackgroundImage = null;
            this.lstSites.Font = null;
            this.lstSites.Name = "lstSites";
            this.lstSites.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstSites.SelectedIndexChanged += new System.EventHandler(this.lstSites_SelectedIndexChanged);
            // 
            // dtpStart
            //
            this.dtpStart.AccessibleDescription = null;
            this.dtpStart.AccessibleName = null;
            resources.ApplyResources(this.dtpStart, "dtpStart");
            this.dtpStart.BackgroundImage = null;
            this.dtpStart.CalendarFont = null;
            this.dtpStart.Font = null;
            this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStart.Name = "dtpStart";

            // 
            // dtpEnd
            //
            this.dtpEnd.AccessibleDescription = null;
            this.dtpEnd.AccessibleName = null;
            resources.ApplyResources(this.dtpEnd, "dtpEnd");
            this.dtpEnd.BackgroundImage = null;
            this.dtpEnd.CalendarFont = null;
            this.dtpEnd.Font = null;
            this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEnd.Name = "dtpEnd";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // lblFolder
            // 
            this.lblFolder.AccessibleDescription = null;
            this.lblFolder.AccessibleName = null;
            resources.ApplyResources(this.lblFolder, "lblFolder");
            this.lblFolder.Font = null;
            this.lblFolder.Name = "lblFolder";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // tableDates
            // 
            this.tableDates.AccessibleDescription = null;
            this.tableDates.AccessibleName = null;
            resources.ApplyResources(this.tableDates, "tableDates");
            this.tableDates.BackgroundImage = null;
            this.tableDates.Controls.Add(this.dtpStart, 1, 0);
            this.tableDates.Controls.Add(this.label2, 0, 1);
            this.tableDates.Controls.Add(this.label1, 0, 0);
            this.tableDates.Controls.Add(this.dtpEnd, 1, 1);
            this.tableDates.Font = null;
            this.tableDates.Name = "tableDates";
            // 
            // tableFolder
            //
            this.tableFolder.AccessibleDescription = null;
            this.tableFolder.AccessibleName = null;
            resources.ApplyResources(this.tableFolder, "tableFolder");
            this.tableFolder.BackgroundImage = null;
            this.tableFolder.Controls.Add(this.btnSelectFolder, 2, 0);
            this.tableFolder.Controls.Add(this.txtImportFolder, 1, 0);
            this.tableFolder.Controls.Add(this.lblFolder, 0, 0);
            this.tableFolder.Font = null;
            this.tableFolder.Name = "tableFolder";
            // 
            // DBaseImportForm
            //
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableFolder);
            this.Controls.Add(this.tableDates);
            this.Controls.Add(this.lstSites);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblTo);
            this.Controls.Add(this.lblFrom);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.lblImportFolder);
            this.Name = "DBaseImportForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DBaseImportForm_Closing);
            this.tableDates.ResumeLayout(false);
            this.tableDates.PerformLayout();
            this.tableFolder.ResumeLayout(false);
            this.tableFolder.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code

        #region Import routines

        /// <summary>
        ///    Reads the sites in the folder.
        /// </summary>
        private bool PopulateSiteList()
        {
            // Returns true only when at least one site was read; it returns false when the site
            // table is missing or cannot be opened, or when the scan is aborted. Each call makes a
            // fresh list, so selections from an earlier folder are dropped.
            m_arlSiteList = new ArrayList();

            // The site table is _sitecfg.dbf inside the chosen folder; without it no sites are
            // listed, and the pickers fall back to the current time.
            FileInfo objSiteFile = new FileInfo(m_strFolder + @"\_sitecfg.dbf");
            if (objSiteFile.Exists)
            {
                long lngSiteFileSize = objSiteFile.Length;

                DBaseSiteFile objSites = new DBaseSiteFile(m_strFolder);
                if (objSites.Open())
                {
                    m_objStatusBarProgressBar.Text = resourceManager.GetString("srBuilding");
                    // Each site adds one progress step, against a maximum of one step per 200
                    // bytes of site file; a 40,000 byte file gives a maximum of 200.
                    m_objStatusBarProgressBar.Maximum = (int)(lngSiteFileSize / 200);
                    m_objStatusBarProgressBar.Value = 0;

                    while (objSites.ReadNext())
                    {
                        string strSiteName = objSites.SiteName;
                        string strSiteID = objSites.LoggerID;
                        DBaseSiteEntry objSiteEntry = new DBaseSiteEntry(strSiteName, strSiteID);
                        // Each site's data file is read in full here to find its time span and
                        // record count; ImportData later uses the count to skip sites with no
                        // records.
                        FindMaxMinTimes(ref objSiteEntry);
                        m_arlSiteList.Add(objSiteEntry);

                        // Closing the form during the scan stops it here and returns false without
                        // filling the list box.
                        if (!UpdateProgress())
                        {
                            objSites.Close();
                            return false;
                        }
                    }

                    objSites.Close();

                    m_objStatusBarProgressBar.Clear();

                    // Populate the sitelist listbox
                    object[] objSiteNames = new object[m_arlSiteList.Count];
                    // The list box is filled in one AddRange after the scan, in m_arlSiteList
                    // order, which UpdateSitesSelected relies on.
                    lstSites.Items.Clear();
                    for (int i = 0; i < m_arlSiteList.Count; i++)
                    {
                        DBaseSiteEntry objSite = (DBaseSiteEntry)m_arlSiteList[i];
                        objSiteNames[i] = objSite.SiteName;
                    }
                    lstSites.Items.AddRange(objSiteNames);
                }
            }

            //Tell user start/end when loading Archive list
            UpdateTimes();

            // An empty list gives false, and the folder button uses that to disable Import.
            return m_arlSiteList.Count > 0;
        }

        /// <summary>
        /// Update the SitesSelected property of each site object
        /// </summary>
        private void UpdateSitesSelected()
        {
            // Every Selected flag is cleared first and then set from the list box indices, so a
            // deselected site keeps no old flag; list box index i maps to m_arlSiteList[i].
            foreach (DBaseSiteEntry site in m_arlSiteList)
            {
                site.Selected = false;
            }

            foreach (int index in lstSites.SelectedIndices)
            {
                ((DBaseSiteEntry)m_arlSiteList[index]).Selected = true;
            }
        }

        /// <summary>
        /// After a site has been selected the min and max times in the archives will be checked
        /// 
        /// </summary>
        public void UpdateTimes()
        {
            // Starting from the extreme DateTime values lets the first selected site set both
            // bounds. The result is the union of the selected spans; sites spanning days 1–5 and
            // 3–9 give days 1 to 9.
            DateTime objStart = DateTime.MaxValue;
            DateTime objEnd = DateTime.MinValue;

            //Find the min and max times in the sites
            foreach (DBaseSiteEntry objSite in m_arlSiteList)
            {
                if (objSite.Selected)
                {
                    if (objSite.Min < objStart)
                    {
                        objStart = objSite.Min;
                    }
                    if (objSite.Max > objEnd)
                    {
                        objEnd = objSite.Max;
                    }
                }
            }

            // A bound still at its extreme means no site was selected, so that picker shows the
            // current time instead.
            if (objStart == DateTime.MaxValue)
            {
                dtpStart.Value = DateTime.Now;
            }
            else
            {
                dtpStart.Value = objStart;
            }

            if (objEnd == DateTime.MinValue)
            {
                dtpEnd.Value = DateTime.Now;
            }
            else
            {
                dtpEnd.Value = objEnd;
            }
        }

        /// <summary>
        /// Advances the progress bar by one and pumps pending window messages with
        /// Application.DoEvents. That is how a click on Close or Cancel during a long loop reaches
        /// DBaseImportForm_Closing; the loops stop when this returns false.
        /// </summary>
        public bool UpdateProgress()
        {
            m_objStatusBarProgressBar.Value += 1;
            Application.DoEvents();
            return !m_bolAborted;
        }

        public void setListItems(int noOfItems, string[] itemString,ListBox listBox) 
        {

            listBox.Items.Clear();

        }

        public void FindMaxMinTimes(ref DBaseSiteEntry a_objSiteEntry)
        {
            DBaseDataFile objData = new DBaseDataFile(m_strFolder);
            DBaseParamFile objParamFile = new DBaseParamFile(m_strFolder);

            // Whether the data file name uses the extended form is judged only from the first
            // record of the parameter file. A five-character channel number means extended, and
            // the answer applies to every site in the folder.
            bool bolExtended = false;
            if (objParamFile.Open())
            {
                if (objParamFile.ReadNext())
                {
                    bolExtended = (objParamFile.ChannelNumber.Length == 5);
                }
                objParamFile.Close();
            }

            // If the data file is missing or cannot be opened, the entry's Min, Max and
            // RecordCount stay as they were.
            if (objData.Open(a_objSiteEntry.MakeFileName(bolExtended)))
            {
                while (objData.ReadNext())
                {
                    // Only records of permitted reading types count toward the span and
                    // RecordCount.
                    if (PermittedType(objData.ChannelNumber))
                    {
                        if (objData.Start < a_objSiteEntry.Min)
                        {
                            a_objSiteEntry.Min = objData.Start;
                        }

                        // A record ends at its start plus NumReadings times MeasInterval seconds;
                        // 96 readings at 900 s starting at midnight end at the next midnight.
                        DateTime objEnd = objData.Start.AddSeconds(objData.NumReadings * objData.MeasInterval);
                        if (objEnd > a_objSiteEntry.Max)
                        {
                            a_objSiteEntry.Max = objEnd;
                        }
                        // RecordCount counts data records, not readings; ImportFile uses it as the
                        // progress maximum.
                        a_objSiteEntry.RecordCount++;
                    }
                }

                objData.Close();
            }
        }

        /// <summary>
        /// Imports the data of the selected sites.
        /// 
        /// </summary>
        /// <param name="a_objSiteImport">The import details.</param>
        public int ImportData(DBaseSiteImport a_objSiteImport)
        {
            string strRecord = "";
            ArrayList arrParamFiles = a_objSiteImport.SiteList;
            int intFilesImported = 0;
            int intFilesRead = 0;
            foreach (DBaseSiteEntry objSiteEntry in arrParamFiles)
            {
                if (objSiteEntry.Selected)
                {
                    // The import range overwrites each selected entry's scanned Min and Max.
                    // ImportFile therefore trims readings to the chosen dates, and later
                    // UpdateTimes calls show this range rather than the scanned one.
                    objSiteEntry.Min = a_objSiteImport.Start;
                    objSiteEntry.Max = a_objSiteImport.End;

                    try
                    {
                        // Sites with no permitted records are skipped, but they still count as
                        // read.
                        if (objSiteEntry.RecordCount > 0)
                        {
                            if (ImportFile(a_objSiteImport.Path, objSiteEntry))
                            {
                                intFilesImported++;
                            }
                            else
                            {
                                // A false result means the user aborted or a data file was
                                // missing; the whole import stops, but the number of sites
                                // imported so far is still reported.
                                break;
                            }
                        }
                        intFilesRead++;
                    }
                    catch (ImportDBException objException)
                    {
                        // Known import errors are shown here and then rethrown to the caller.
                        MessageBox.Show(strRecord + "\n" + objException.Message,
                            resourceManager.GetString("srImportData"));
                        throw objException;
                    }
                    catch (LoggedDataException objException)
                    {
                        MessageBox.Show(strRecord + "\n" + objException.Message,
                            resourceManager.GetString("srImportData"));
                        throw objException;
                    }
                    catch (Exception e)
                    {
                        // Any other error is wrapped in ImportDBException with the localised
                        // message; only that wrapper is shown, by btnImport_Click.
                        throw new ImportDBException(strRecord + "\n" +
                            resourceManager.GetString("srErrorImporting"), e);
                    }
                }
            }
            m_objStatusBarProgressBar.Clear();
            // Reports the number of sites imported; a site counts once however many channels it
            // held.
            MessageBox.Show(intFilesImported + " "
                + resourceManager.GetString("srFiles") + " "
                + resourceManager.GetString("srImported"));

            return intFilesImported;
        }

        /// <summary>
        /// Works in three passes for one site: collect readings into ChannelData blocks from every
        /// matching parameter record, turn each block into a LoggingFunction, then save each one
        /// through the host. Returns false on abort or when a data file is missing, and true
        /// otherwise.
        /// </summary>
        private bool ImportFile(string a_strPath, DBaseSiteEntry a_objSiteEntry)
        {
            ArrayList arrChannelData = new ArrayList();
            ArrayList arrLoggingFunction = new ArrayList();

            String strLastFile = "";
            string strFile = "";

            DBaseParamFile objParamFile = new DBaseParamFile(a_strPath);
            if (objParamFile.Open())
            {
                // Each parameter record found for the site's FileID describes one channel.
                while (objParamFile.Find(a_objSiteEntry.FileID))
                {
                    //Extended file format?
                    bool bolExtended = (objParamFile.ChannelNumber.Length == 5);

                    // The extended flag is taken for each channel here, unlike the scan, which
                    // looked only at the first parameter record.
                    strFile = a_objSiteEntry.MakeFileName(bolExtended);
                    DBaseDataFile objDataFile = new DBaseDataFile(a_strPath);
                    FileInfo objDataFileInfo = new FileInfo(a_strPath + @"\" + strFile);

                    if (objDataFileInfo.Exists)
                    {
                        if (objDataFile.Open(strFile))
                        {
                            //Only tell user when changes files (sites)
                            if (strFile != strLastFile)
                            {
                                // The progress bar is reset only when the data file name changes,
                                // and its maximum is the record count from the scan.
                                m_objStatusBarProgressBar.Text =
                                    resourceManager.GetString("srReading") + a_objSiteEntry.SiteName + "...";
                                m_objStatusBarProgressBar.Value = 0;
                                m_objStatusBarProgressBar.Maximum = a_objSiteEntry.RecordCount;

                                Application.DoEvents();
                                strLastFile = strFile;
                            }

                            // Data records are matched by the parameter record's channel number
                            // and measurement interval, and the channel must decode to a permitted
                            // type; the loop relies on each Find call moving on to the next match.
                            if (objDataFile.Find(objParamFile.ChannelNumber, objParamFile.MeasInterval) &&
                                PermittedType(objParamFile.ChannelNumber))
                            {
                                DateTime objStartTime = objDataFile.Start;
                                ChannelData objChannelData = new ChannelData();
                                // The block takes its name, type, units and interval from the
                                // parameter record and the current data record.
                                this.SetupChannelData(ref objChannelData, objParamFile, objDataFile);
                                objChannelData.StartTime = objStartTime;
                                do
                                {
                                    // A record whose start differs from the running time is
                                    // treated as a gap, so the current block is closed and a new
                                    // one begun. A record at 00:00 with 4 readings at 15 min
                                    // leaves the running time at 01:00, so a next record starting
                                    // at 01:00 joins the same block. Requiring readings in the
                                    // block keeps empty blocks out of the list; an empty block
                                    // starts again at the record.
                                    if (objStartTime != objDataFile.Start && objChannelData.DataReadings.Count > 0)
                                    {
                                        //The file now has more than one start time so lets assume we have a discontinuity
                                        arrChannelData.Add(objChannelData);
                                        objChannelData = new ChannelData();
                                        this.SetupChannelData(ref objChannelData, objParamFile, objDataFile);
                                        objStartTime = objDataFile.Start;
                                        objChannelData.StartTime = objStartTime;
                                    }
                                    else if (objStartTime != objDataFile.Start)
                                    {
                                        objStartTime = objDataFile.Start;
                                        objChannelData.StartTime = objStartTime;
                                    }

                                    // Readings are indexed from the start of the record; reading i
                                    // is timed at the record start plus i intervals.
                                    int intNumReadings = objDataFile.NumReadings;
                                    int intReading = 0;
                                    //Throw away any reading prior to the Start of the import
                                    if (objStartTime < a_objSiteEntry.Min)
                                    {
                                        // Readings before the import start are skipped. For a
                                        // record starting at 00:00 with a 15 min interval and Min
                                        // at 00:30, two readings are skipped and the block starts
                                        // at 00:30.
                                        while (objStartTime < a_objSiteEntry.Min && intReading < intNumReadings)
                                        {
                                            objStartTime += objChannelData.MeasInterval;
                                            intReading++;
                                        }
                                        objChannelData.StartTime = objStartTime;
                                    }
                                    // Readings are taken up to and including the import end; a
                                    // record that starts after the end adds nothing, and a record
                                    // that runs past the end is cut short.
                                    while (objStartTime <= a_objSiteEntry.Max && intReading < intNumReadings)
                                    {
                                        objChannelData.DataReadings.Add(objDataFile.Readings[intReading++]);
                                        objStartTime += objChannelData.MeasInterval;
                                    }

                                    // On abort, both open files are closed before returning.
                                    if (!UpdateProgress())
                                    {
                                        objDataFile.Close();
                                        objParamFile.Close();
                                        return false;
                                    }
                                } while (objDataFile.Find(objParamFile.ChannelNumber, objParamFile.MeasInterval));
                                // The last block is kept only if it gathered readings.
                                if (objChannelData.DataReadings.Count > 0)
                                {
                                    arrChannelData.Add(objChannelData);
                                }
                            }
                            objDataFile.Close();
                        } //if open data successful
                    } // if Data file exists
                    else
                    {
                        objParamFile.Close();
                        return false;
                    }
                } //while more params
                objParamFile.Close();
            }

            m_objStatusBarProgressBar.Text =
                resourceManager.GetString("srProcessing") + a_objSiteEntry.SiteName + "...";
            m_objStatusBarProgressBar.Value = 0;
            // Second pass: one progress step per block.
            m_objStatusBarProgressBar.Maximum = arrChannelData.Count;

            //Translate the channel data into logging functions
            foreach (ChannelData objChannelData in arrChannelData)
            {
                LoggingFunction objLoggingFunction = new LoggingFunction();
                // The site name goes through RemoveIllegalCharacterrs before it is stored on the
                // logging function.
                objLoggingFunction.SiteName = StringUtilities.RemoveIllegalCharacterrs(a_objSiteEntry.SiteName);
                try
                {
                    // The channel description is tried as a logging function type name; any
                    // failure falls back to the type decoded from the channel number.
                    LoggingFunctionEnum enuLoggingFunction =
                        LoggingFunctionType.Parse(objChannelData.Name);
                    objLoggingFunction.Type = new LoggingFunctionType(enuLoggingFunction);
                }
                catch
                {
                    objLoggingFunction.Type = objChannelData.Type;
                }
                // The name is the type text, a space and the channel number, so two blocks of one
                // channel share a name.
                objLoggingFunction.Name = objLoggingFunction.Type.ToString() + " " + objChannelData.ChannelNum.ToString();
                objLoggingFunction.ReadingsType = objChannelData.RdgsType;
                objLoggingFunction.DataUnits = objChannelData.Units;
                // The data interval is the block's TimeSpan, and AddLoggedDataBlock receives the
                // time of the block's first kept reading and its readings.
                objLoggingFunction.DataInterval = objChannelData.MeasInterval;
                objLoggingFunction.AddLoggedDataBlock(
                    objChannelData.StartTime, objChannelData.DataReadings, objLoggingFunction.DataUnits);

                arrLoggingFunction.Add(objLoggingFunction);

                if (!UpdateProgress())
                {
                    // An abort here returns before anything for this site is saved.
                    return false;
                }
            }

            m_objStatusBarProgressBar.Text =
                resourceManager.GetString("srSaving") + a_objSiteEntry.SiteName + "...";
            m_objStatusBarProgressBar.Value = 0;
            m_objStatusBarProgressBar.Maximum = arrLoggingFunction.Count;

            //Now that we have fully decoded the data lets save the logging functions
            Exception objSaveException = null;
            foreach (LoggingFunction objLoggingFunction in arrLoggingFunction)
            {
                try
                {
                    // An exception from one save is kept, so the remaining logging functions
                    // are still saved before it fails the site.
                    PlugCmd objCmd = new PlugCmd(m_objSourcePlugIn, "DataBase", "saveloggeddata", objLoggingFunction);
                    // Each logging function is sent to the host as a saveloggeddata command
                    // addressed to DataBase.
                    m_objSourcePlugIn.Host.Execute(objCmd);
                }
                catch (Exception e)
                {
                    objSaveException = e;
                }
                if (!UpdateProgress())
                {
                    return false;
                }
            }
            if (objSaveException != null)
            {
                // Only the last save exception is rethrown, and ImportData then shows it or wraps
                // it.
                throw objSaveException;
            }
            return true;
        }

        /// <summary>
        /// Fills a ChannelData from one parameter record and the current data record. The name
        /// comes from the parameter description; the type, number, readings type and default units
        /// come from the data record's channel number. The units are then refined by the parameter
        /// unit text, and the interval comes from the parameter seconds.
        /// </summary>
        private void SetupChannelData(ref ChannelData a_objChannelData,
            DBaseParamFile a_objParamFile, DBaseDataFile a_objDataFile)
        {
            a_objChannelData.Name = a_objParamFile.ChannelDesc;
            string strChannelNumber = a_objDataFile.ChannelNumber;
            this.DecodeChannelName(strChannelNumber, ref a_objChannelData.Type, ref a_objChannelData.ChannelNum,
                ref a_objChannelData.RdgsType, ref a_objChannelData.Units);
            a_objChannelData.Units = DecodeDataUnits(a_objChannelData.Units, a_objParamFile.MeasUnits);
            // MeasInterval is given in seconds; 900 gives a 15 minute TimeSpan, which ImportFile
            // steps through one reading at a time.
            a_objChannelData.MeasInterval = TimeSpan.FromSeconds(a_objParamFile.MeasInterval);
        }

        private bool PermittedType(string a_strChanName)
        {
            // The starting values are error values, so a channel code that matches no case stays
            // at ErrorReadingsValue and is rejected.
            LoggingFunctionType objMeasType = LoggingFunctionEnum.ErrorValue;
            ReadingsType objType = ReadingsTypeEnum.ErrorReadingsValue;
            DataUnitsType objUnitsType = DataUnitsEnum.ErrorValue;
            int intChanNum = 0;

            DecodeChannelName(a_strChanName, ref objMeasType, ref intChanNum, ref objType, ref objUnitsType);
            bool bolPermitted = false;

            ReadingsTypeEnum enuType = objType;
            // The answer is true only when the decoded reading type is in m_arlPermittedTypes.
            for (int i = 0; i < m_arlPermittedTypes.Count; i++)
            {
                if (enuType == (ReadingsTypeEnum)(m_arlPermittedTypes[i])) { bolPermitted = true; break; }
            }
            return bolPermitted;
        }

        /// <summary>
        /// Decodes the channel name and provides appropriate defaults for units and types
        /// </summary>
        /// <param name="a_strChanName">Channel name from the file</param>
        /// <param name="a_enuMeasType">MeasType after decoding</param>
        /// <param name="a_intChanNum">ChannelNumber from file</param>
        /// <param name="a_enuType">Type of reading</param>
        /// <param name="a_enuUnitsType">Units of measure</param>
        private void DecodeChannelName(string a_strChanName, ref LoggingFunctionType a_enuMeasType, ref int a_intChanNum,
            ref ReadingsType a_enuType, ref DataUnitsType a_enuUnitsType)
        {
            // Four characters: the first is compared with D, the second is the channel number
            // digit, and the last two form a code. For example, D102 gives channel 1, instant
            // readings, MeasuredFlowInstant and flow units.
            if (a_strChanName.Length == 4)
            {
                string strMeasType = a_strChanName.Substring(0, 1);
                string strNum = a_strChanName.Substring(1, 1);
                string strNumType = a_strChanName.Substring(2, 2);
                // A non-digit in the second position makes Convert.ToInt32 throw FormatException.
                a_intChanNum = Convert.ToInt32(strNum);
                switch (strNumType)
                {
                    case "01":
                    case "06":
                        a_enuType = ReadingsTypeEnum.ReadingsTotaliser;
                        // For codes 01 and 06, only a D channel gets a measurement type and units;
                        // other first characters keep the values the caller passed in.
                        if (strMeasType == "D")
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredFlowTotal;
                            a_enuUnitsType = DataUnitsEnum.MeasuredVolumeValue;
                        }
                        break;

                    case "02":
                    case "03":
                    case "07":
                    case "08":
                    case "11":
                    case "12":
                        a_enuType = ReadingsTypeEnum.ReadingsInstant;
                        if (strMeasType == "D")
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredFlowInstant;
                            a_enuUnitsType = DataUnitsEnum.MeasuredFlowValue;
                        }
                        else
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredVolume;
                            a_enuUnitsType = DataUnitsEnum.MeasuredDepthValue;
                        }
                        break;

                    case "04":
                    case "09":
                    case "13":
                        a_enuType = ReadingsTypeEnum.ReadingsHigh;
                        if (strMeasType == "D")
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredFlowInstant;
                            a_enuUnitsType = DataUnitsEnum.MeasuredFlowValue;
                        }
                        else
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredVolume;
                            a_enuUnitsType = DataUnitsEnum.MeasuredDepthValue;
                        }
                        break;

                    case "05":
                    case "10":
                    case "14":
                        a_enuType = ReadingsTypeEnum.ReadingsLow;
                        if (strMeasType == "D")
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredFlowInstant;
                            a_enuUnitsType = DataUnitsEnum.MeasuredFlowValue;
                        }
                        else
                        {
                            a_enuMeasType = LoggingFunctionEnum.MeasuredVolume;
                            a_enuUnitsType = DataUnitsEnum.MeasuredDepthValue;
                        }
                        break;

                    // An unknown code leaves the readings type, measurement type and units as
                    // passed in; only the channel number is set.
                    default:
                        break;
                }
            }
            else
            {
                // Any other length is read as the extended form, which needs at least five
                // characters, because Substring throws on shorter input. Everything is first reset
                // to error values, and the channel number is fixed at 1.
                a_enuMeasType = LoggingFunctionEnum.ErrorValue;
                a_enuUnitsType = DataUnitsEnum.ErrorValue;
                a_enuType = ReadingsTypeEnum.ErrorReadingsValue;
                string strMeasType = a_strChanName.Substring(0, 1);
                string strNum = a_strChanName.Substring(1, 2);
                string strExpType = a_strChanName.Substring(3, 1);
                string strNumType = a_strChanName.Substring(4, 1);
                a_intChanNum = 1;
                // Characters two and three choose the measurement type and units; any value other
                // than 00, 01 or 02 leaves the error values.
                switch (strNum)
                {
                    case "00":
                        a_enuMeasType = LoggingFunctionEnum.MeasuredVolume;
                        a_enuUnitsType = DataUnitsEnum.MeasuredDepthValue;
                        break;
                    case "01":
                        a_enuMeasType = LoggingFunctionEnum.MeasuredFlowInstant;
                        a_enuUnitsType = DataUnitsEnum.MeasuredFlowValue;
                        break;
                    case "02":
                        a_enuMeasType = LoggingFunctionEnum.MeasuredFlowTotal;
                        a_enuUnitsType = DataUnitsEnum.MeasuredVolumeValue;
                        break;
                    default:
                        break;
                }
                // The fifth character chooses the readings type; D0121 gives MeasuredFlowInstant
                // with instant readings.
                switch (strNumType)
                {
                    case "1":
                    case "2":
                        a_enuType = ReadingsTypeEnum.ReadingsInstant;
                        break;
                    case "3":
                        a_enuType = ReadingsTypeEnum.ReadingsLow;
                        break;
                    case "4":
                        a_enuType = ReadingsTypeEnum.ReadingsHigh;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes the data kind
        /// </summary>
        /// <param name="a_enuUnitsType">Desired Kind</param>
        /// <param name="a_strUnits">String to decode</param>
        private DataUnitsType DecodeDataUnits(DataUnitsType a_enuUnitsType, string a_strUnits)
        {
            // The unit text is compared in lower case, so Litres/Sec matches litres/sec. Text that
            // matches no case returns the units decoded from the channel name unchanged.
            string strUnits = a_strUnits.ToLower();
            switch (strUnits)
            {
                case "l/s":
                case "litres/sec":
                    a_enuUnitsType = DataUnitsEnum.MeasuredFlowValue;
                    break;
                case "m":
                case "metres":
                    a_enuUnitsType = DataUnitsEnum.MeasuredDepthValue;
                    break;
                case "l":
                case "litres":
                    a_enuUnitsType = DataUnitsEnum.MeasuredFlowTotalValue;
                    break;
                case "m^3":
                case "cu.m":
                case "cubic metres":
                    a_enuUnitsType = DataUnitsEnum.MeasuredVolumeValue;
                    break;
            }

            return a_enuUnitsType;
        }
        #endregion import routines

        #endregion Private Functions

        #region Event handlers

        /// <summary>
        ///    Poll the user for the folder to search in for the Dbase files.
        /// </summary>
        private void btnSelectFolder_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog fbdSelectFolder = new FolderBrowserDialog();
            fbdSelectFolder.RootFolder = Environment.SpecialFolder.Desktop;
            fbdSelectFolder.SelectedPath = m_strFolder;
            fbdSelectFolder.Description = resourceManager.GetString("srSelect");

            fbdSelectFolder.ShowDialog();

            // The dialog result is not checked: the path is taken as it stands after the dialog
            // closes, and the folder is scanned again either way.
            m_strFolder = fbdSelectFolder.SelectedPath;
            txtImportFolder.Text = m_strFolder;
            // Import is enabled only if the folder yields sites.
            btnImport.Enabled = PopulateSiteList();
        }

        private void btnImport_Click(object sender, System.EventArgs e)
        {
            // The import uses the picker values as they stand, so a user edit after selection
            // narrows or widens the range.
            DBaseSiteImport objSiteImport = new DBaseSiteImport(
                m_strFolder, dtpStart.Value, dtpEnd.Value, m_arlSiteList);
            // Import is disabled during the run, so a second click cannot start a nested import
            // while UpdateProgress pumps messages.
            btnImport.Enabled = false;
            try
            {
                ImportData(objSiteImport);
            }
            catch (ImportDBException objException)
            {
                // ImportData shows a LoggedDataException itself, but not the errors it wraps.
                MessageBox.Show(objException.Message, resourceManager.GetString("srImportData"));
            }
            catch (LoggedDataException)
            {
            }
            // The button is re-enabled after success or a handled failure; an exception of any
            // other type escapes before this line and leaves it disabled.
            btnImport.Enabled = true;
        }

        /// <summary>
        /// Close the form
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Update the sites selected when a selection is made
        /// </summary>
        private void lstSites_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The Selected flags must be updated before UpdateTimes, which reads them.
            UpdateSitesSelected();
            this.UpdateTimes();
        }

        /// <summary>
        /// Abort any time consuming operation
        /// </summary>
        private void DBaseImportForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting the flag lets a loop waiting in UpdateProgress stop at its next step; the
            // close itself is not cancelled.
            m_bolAborted = true;
        }
        #endregion Event handlers
    }
}
