/*
 * Drives the dBase import plug-in end to end: most tests write their own settings and data tables
 * into a fresh temp folder, open the form through DBaseImportPlugIn as the host does, select sites
 * and import a period, then check the LoggingFunction objects a RecordingHost collects from the
 * form's save commands. Times are Julian seconds counted from JAN_2026, and a reading's time is
 * its record's TIME plus its index times MEAS_INT. Import hooks Application.Idle to close the box
 * an import ends with, so no test waits for a click.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

using DalleRex.CommonData;
using DalleRex.DBaseImport;
using DalleRex.PlugIn;

public class DBaseImportTests
{
    /// <summary>
    /// Keeps the Data of each "DataBase"/"saveloggeddata" command in Saved, in the order sent; with
    /// Fail set it throws before recording anything, so a test can make every save fail.
    /// </summary>
    class RecordingHost : IPlugHost
    {
        public ArrayList Saved = new ArrayList();
        public bool Fail;

        public void Execute(PlugCmd a_objCmd)
        {
            if (Fail)
            {
                throw new IOException("disk full");
            }
            if (a_objCmd.Target == "DataBase" && a_objCmd.Command == "saveloggeddata")
            {
                Saved.Add(a_objCmd.Data);
            }
        }
    }

    /// <summary>
    /// Column order of every data table that DataRow fills: channel code, interval in seconds,
    /// record TIME in Julian seconds, number of readings, then up to four readings.
    /// </summary>
    static readonly string[] m_strDataColumns = { "CH_NUMBER", "MEAS_INT", "TIME", "NO_ITEMS", "V1", "V2", "V3", "V4" };
    const long JAN_2026 = 1767225600;

    static string NewFolder()
    {
        // A new Guid name gives each call its own empty folder, so one test's tables don't show up
        // in another.
        string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(strFolder);
        return strFolder;
    }

    // Writes a dBase table of text columns ("C") and numeric columns ("N", blank for null); a
    // null name writes a column with no name.
    static void WriteTable(string a_strFile, string[] a_strNames, object[][] a_objRows)
    {
        int intWidth = 20;
        BinaryWriter objWriter = new BinaryWriter(File.Create(a_strFile));
        objWriter.Write((byte)3); objWriter.Write(new byte[] { 126, 1, 1 });
        objWriter.Write(a_objRows.Length);
        // Every column is 20 bytes wide, so with the 8 data columns the header is 32 + 32 × 8 + 1
        // = 289 bytes (header, descriptors, 0x0D terminator) and a record 1 + 20 × 8 = 161 bytes
        // (deletion flag, then fields), the lengths the reader takes from offsets 8 and 10.
        objWriter.Write((short)(32 + 32 * a_strNames.Length + 1));
        objWriter.Write((short)(1 + intWidth * a_strNames.Length));
        objWriter.Write(new byte[20]);
        for (int ii = 0; ii < a_strNames.Length; ii++)
        {
            // A column's type comes from the first row alone, and a table with no rows gets only
            // text columns.
            bool bolText = a_objRows.Length == 0 || a_objRows[0][ii] is string;
            byte[] bytField = new byte[32];
            // A null name leaves the name bytes zero, which the reader turns into the name NoName.
            Encoding.ASCII.GetBytes(a_strNames[ii] ?? "").CopyTo(bytField, 0);
            bytField[11] = (byte)(bolText ? 'C' : 'N');
            bytField[16] = (byte)intWidth;
            objWriter.Write(bytField);
        }
        objWriter.Write((byte)0x0D);
        foreach (object[] objRow in a_objRows)
        {
            // A blank flag marks each row as kept; the reader passes over rows flagged '*'.
            objWriter.Write((byte)' ');
            foreach (object objValue in objRow)
            {
                string strValue = Convert.ToString(objValue, System.Globalization.CultureInfo.InvariantCulture);
                // Text is padded on the right and everything else on the left to the column width;
                // a null becomes an empty string and so a blank field, which the reader gives as
                // DBNull.
                objWriter.Write(Encoding.ASCII.GetBytes(objValue is string ? strValue.PadRight(intWidth) : strValue.PadLeft(intWidth)));
            }
        }
        objWriter.Write((byte)0x1A);
        objWriter.Close();
    }

    static object[] DataRow(string a_strChannel, int a_intInterval, long a_lngTime, params object[] a_objReadings)
    {
        // Readings fill V1 to V4 in order and any left out stay null: DataRow("D102", 900,
        // JAN_2026 + 3600, 1, 2) has NO_ITEMS 2, V1 1, V2 2 and blank V3 and V4. More than four
        // readings throws in CopyTo.
        object[] objRow = new object[8];
        objRow[0] = a_strChannel; objRow[1] = a_intInterval; objRow[2] = a_lngTime; objRow[3] = a_objReadings.Length;
        a_objReadings.CopyTo(objRow, 4);
        return objRow;
    }

    static void WriteSettings(string a_strFolder, object[][] a_objSites, object[][] a_objChannels)
    {
        // The tests name each site's data table D or P plus its LOGGER_ID; MEAS_INT is given as
        // text in the channel rows, so it becomes a text column.
        WriteTable(Path.Combine(a_strFolder, "_sitecfg.dbf"), new string[] { "LOGGER_ID", "SITE_NAME" }, a_objSites);
        WriteTable(Path.Combine(a_strFolder, "_prmcfg.dbf"),
            new string[] { "LOGGER_ID", "CH_NUMBER", "CH_DESC", "MEAS_INT", "UNITS_1" }, a_objChannels);
    }

    // Opens the form as the host does: through the plug-in, reading its status bar panels before
    // showing it. The form starts on the Desktop folder.
    static DBaseImportForm OpenForm(string a_strDesktop, IPlugHost a_objHost)
    {
        // Pointing XDG_DESKTOP_DIR at the folder makes it the Desktop folder the form starts on,
        // so the form lists that folder's sites.
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", a_strDesktop);
        IPlugBI objPlugIn = new DBaseImportPlugIn();
        objPlugIn.Host = a_objHost;
        IPlugInForm objForm = objPlugIn.OpenForm();
        // The panels are read before Show, as the host adds them to its status bar before showing
        // the form.
        Assert.Single(objForm.StatusBarPanels);
        ((Form)objForm).Show();
        return (DBaseImportForm)objForm;
    }

    static DBaseSiteEntry Site(DBaseImportForm a_objForm, string a_strName)
    {
        // Gives null when no site has the name, so a test that goes on to read the entry fails
        // with NullReferenceException.
        foreach (DBaseSiteEntry objSite in a_objForm.SiteList)
        {
            if (objSite.SiteName == a_strName)
            {
                return objSite;
            }
        }
        return null;
    }

    /// <summary>
    /// Title of the last box that CloseMessageBoxes closed; a test sets it to null first so an
    /// earlier box can't satisfy its check.
    /// </summary>
    static string m_strClosedBox;

    // Closes the message box that ends an import.
    static void CloseMessageBoxes(object sender, EventArgs e)
    {
        // Closes at most one window each time the application goes idle and leaves the import form
        // open.
        foreach (Form objForm in Application.OpenForms)
        {
            if (!(objForm is DBaseImportForm))
            {
                m_strClosedBox = objForm.Text;
                objForm.Close();
                return;
            }
        }
    }

    static int Import(DBaseImportForm a_objForm, string a_strFolder, DateTime a_dtStart, DateTime a_dtEnd)
    {
        // The handler is removed in finally, so an import that throws doesn't leave it closing
        // windows in later tests.
        Application.Idle += CloseMessageBoxes;
        try
        {
            return a_objForm.ImportData(new DBaseSiteImport(a_strFolder, a_dtStart, a_dtEnd, a_objForm.SiteList));
        }
        finally
        {
            Application.Idle -= CloseMessageBoxes;
        }
    }

    [Fact]
    public void ListsSitesWithTheSpanOfTheirInstantReadings()
    {
        string strFolder = NewFolder();
        // Only North has a configured channel, D102; Empty has no data table and is still listed,
        // with no records.
        WriteSettings(strFolder, new object[][] { new object[] { "0001", "North" }, new object[] { "0002", "Empty" } },
            new object[][] { new object[] { "0001", "D102", "Flow", "900", "l/s" } });
        WriteTable(Path.Combine(strFolder, "D0001.dbf"), m_strDataColumns, new object[][] {
            DataRow("D102", 900, JAN_2026 + 3600, 1, 2),
            DataRow("D101", 900, JAN_2026, 5),
            DataRow("D102", 900, JAN_2026 + 7200, 1, 2, 3) });

        string strExtended = NewFolder();
        WriteSettings(strExtended, new object[][] { new object[] { "0007", "West" } },
            new object[][] { new object[] { "0007", "A0111", "Flow", "600", "l/s" } });
        WriteTable(Path.Combine(strExtended, "P0007.dbf"), m_strDataColumns, new object[][] {
            DataRow("A0111", 600, JAN_2026, 1, 2, 3, 4) });

        DBaseImportForm objForm = OpenForm(strFolder, new RecordingHost());
        Assert.Equal(2, objForm.SiteList.Count);
        DBaseSiteEntry objSite = Site(objForm, "North");
        // Of North's three records only the two for D102 count. Min is the first of them, 01:00;
        // Max is where the last record's readings end: 02:00 plus 3 readings × 900 s gives 02:45.
        Assert.Equal(2, objSite.RecordCount);
        Assert.Equal(new DateTime(2026, 1, 1, 1, 0, 0), objSite.Min);
        Assert.Equal(new DateTime(2026, 1, 1, 2, 45, 0), objSite.Max);
        Assert.Equal(0, Site(objForm, "Empty").RecordCount);
        objForm.Close();

        objForm = OpenForm(strExtended, new RecordingHost());
        objSite = Site(objForm, "West");
        Assert.Equal(1, objSite.RecordCount);
        // The P-named table is read too: 00:00 plus 4 readings × 600 s gives 00:40.
        Assert.Equal(new DateTime(2026, 1, 1, 0, 40, 0), objSite.Max);
        objForm.Close();

        objForm = OpenForm(NewFolder(), new RecordingHost());
        // A folder with no settings tables gives an empty list rather than an error.
        Assert.Empty(objForm.SiteList);
        objForm.Close();
    }

    static string ImportFolder(object[][] a_objChannels)
    {
        string strFolder = NewFolder();
        WriteSettings(strFolder, new object[][] { new object[] { "0001", "North/Weir" }, new object[] { "0002", "Empty" } },
            a_objChannels);
        // The first D102 record has readings at 00:00, 00:15, 00:30 and 00:45, and its -100000 is
        // expected back as NO_VALUE; the next D102 records start at 01:00 and 03:00.
        WriteTable(Path.Combine(strFolder, "D0001.dbf"), m_strDataColumns, new object[][] {
            DataRow("D102", 900, JAN_2026, 1, 2, -100000, 4),
            DataRow("D101", 900, JAN_2026, 9, 9),
            DataRow("D102", 900, JAN_2026 + 3600, 5, 6),
            DataRow("D102", 900, JAN_2026 + 3 * 3600, 7, 8) });
        return strFolder;
    }

    static void SelectAll(DBaseImportForm a_objForm)
    {
        // Selecting the items of lstSites picks the sites to import and, as the next test shows,
        // sets the period.
        ListBox objSites = (ListBox)a_objForm.Controls.Find("lstSites", true)[0];
        for (int ii = 0; ii < objSites.Items.Count; ii++)
        {
            objSites.SetSelected(ii, true);
        }
    }

    [Fact]
    public void SelectingSitesSetsThePeriodToTheirSpan()
    {
        string strFolder = NewFolder();
        WriteSettings(strFolder, new object[][] { new object[] { "0001", "North" }, new object[] { "0002", "South" } },
            new object[][] { new object[] { "0001", "D102", "Flow", "900", "l/s" } });
        // North's one record spans 01:00 to 01:30; South's span 00:00 on 1 January to 00:00 on 2
        // January plus 4 × 900 s, so the expected period is South's span, which contains North's.
        WriteTable(Path.Combine(strFolder, "D0001.dbf"), m_strDataColumns, new object[][] {
            DataRow("D102", 900, JAN_2026 + 3600, 1, 2) });
        WriteTable(Path.Combine(strFolder, "D0002.dbf"), m_strDataColumns, new object[][] {
            DataRow("D102", 900, JAN_2026, 1),
            DataRow("D102", 900, JAN_2026 + 86400, 1, 2, 3, 4) });

        DBaseImportForm objForm = OpenForm(strFolder, new RecordingHost());
        SelectAll(objForm);
        Assert.Equal(new DateTime(2026, 1, 1, 0, 0, 0), ((DateTimePicker)objForm.Controls.Find("dtpStart", true)[0]).Value);
        Assert.Equal(new DateTime(2026, 1, 2, 1, 0, 0), ((DateTimePicker)objForm.Controls.Find("dtpEnd", true)[0]).Value);
        objForm.Close();
    }

    [Fact]
    public void ImportSavesOneLoggingFunctionForEachBlockInThePeriod()
    {
        string strFolder = ImportFolder(new object[][] {
            new object[] { "0001", "D102", "Flow", "900", "l/s" },
            new object[] { "0001", "D101", "Total", "900", "m^3" },
            new object[] { "0002", "D102", "Flow", "900", "l/s" } });
        RecordingHost objHost = new RecordingHost();
        DBaseImportForm objForm = OpenForm(strFolder, objHost);
        SelectAll(objForm);

        // From 00:15 to 03:00, the 00:00 reading falls outside; the first two D102 records join
        // into one block because 00:45 plus 15 minutes is the next record's 01:00; the 03:00
        // record starts a second block, of which only 7 lies inside. Each block is saved as its
        // own logging function, and D101 gives none.
        Assert.Equal(1, Import(objForm, strFolder, new DateTime(2026, 1, 1, 0, 15, 0), new DateTime(2026, 1, 1, 3, 0, 0)));
        Assert.Equal(2, objHost.Saved.Count);
        LoggingFunction objFirst = (LoggingFunction)objHost.Saved[0];
        // The slash in "North/Weir" is dropped from the site name.
        Assert.Equal("NorthWeir", objFirst.SiteName);
        Assert.Equal("MeasuredFlowInstant 1", objFirst.Name);
        Assert.Equal("ReadingsInstant", objFirst.ReadingsType.ToString());
        Assert.Equal("MeasuredFlowValue", objFirst.DataUnits.ToString());
        Assert.Equal(TimeSpan.FromMinutes(15), objFirst.DataInterval);
        LoggedDataBlock objBlock = (LoggedDataBlock)Assert.Single(objFirst.DataBlocks);
        Assert.Equal(new DateTime(2026, 1, 1, 0, 15, 0), objBlock.Start);
        Assert.Equal(new object[] { 2.0, LoggingFunction.NO_VALUE, 4.0, 5.0, 6.0 }, objBlock.Readings.ToArray());
        objBlock = (LoggedDataBlock)Assert.Single(((LoggingFunction)objHost.Saved[1]).DataBlocks);
        Assert.Equal(new DateTime(2026, 1, 1, 3, 0, 0), objBlock.Start);
        Assert.Equal(new object[] { 7.0 }, objBlock.Readings.ToArray());

        // The first record lies before the period and the next comes after a gap.
        objHost.Saved.Clear();
        // The 01:00 record's readings at 01:00 and 01:15 also fall before 01:45, and 8 at 03:15 is
        // kept because it lies on the end of the period.
        Import(objForm, strFolder, new DateTime(2026, 1, 1, 1, 45, 0), new DateTime(2026, 1, 1, 3, 15, 0));
        objBlock = (LoggedDataBlock)Assert.Single(((LoggingFunction)Assert.Single(objHost.Saved)).DataBlocks);
        Assert.Equal(new DateTime(2026, 1, 1, 3, 0, 0), objBlock.Start);
        Assert.Equal(new object[] { 7.0, 8.0 }, objBlock.Readings.ToArray());
        objForm.Close();
    }

    /// <summary>
    /// Re-implements IPlugHost.Execute so that each save the form sends through the interface is
    /// recorded and then closes the form.
    /// </summary>
    class ClosingHost : RecordingHost, IPlugHost
    {
        public Form FormToClose;

        void IPlugHost.Execute(PlugCmd a_objCmd)
        {
            Execute(a_objCmd);
            FormToClose.Close();
        }
    }

    [Fact]
    public void ClosingTheFormStopsTheScanAndTheImport()
    {
        string strFolder = ImportFolder(new object[][] { new object[] { "0001", "D102", "Flow", "900", "l/s" } });
        ClosingHost objHost = new ClosingHost();
        DBaseImportForm objForm = OpenForm(strFolder, objHost);
        SelectAll(objForm);
        objHost.FormToClose = objForm;

        // Over the whole day the data gives two blocks, but the form closes after the first save,
        // so only one is recorded and ImportData gives 0.
        Assert.Equal(0, Import(objForm, strFolder, new DateTime(2026, 1, 1), new DateTime(2026, 1, 2)));
        Assert.Single(objHost.Saved);

        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", strFolder);
        objForm = (DBaseImportForm)new DBaseImportPlugIn().OpenForm();
        Assert.Single(((IPlugInForm)objForm).StatusBarPanels);
        // Reading Handle creates the window, which BeginInvoke needs before it can queue the
        // Close.
        Assert.NotEqual(IntPtr.Zero, objForm.Handle);
        ListBox objSites = (ListBox)objForm.Controls.Find("lstSites", true)[0];
        // Close is queued before Show; the asserts expect the scan to have stopped after one of
        // the folder's two sites and to have put nothing into the list box.
        objForm.BeginInvoke(new MethodInvoker(objForm.Close));
        objForm.Show();
        Assert.Single(objForm.SiteList);
        Assert.Empty(objSites.Items);
    }

    [Fact]
    public void FailuresWhileImportingReachTheCaller()
    {
        string strFolder = ImportFolder(new object[][] {
            new object[] { "0001", "D102", "Flow", "900", "l/s" },
            new object[] { "0001", "D103", "Flow", "x", "l/s" } });
        DBaseImportForm objForm = OpenForm(strFolder, new RecordingHost());
        SelectAll(objForm);

        Assert.Throws<ImportDBException>(() => Import(objForm, strFolder, new DateTime(2026, 1, 1), new DateTime(2026, 1, 2)));

        // Pressing Import shows the failure and leaves the button ready for another try.
        Button objImport = (Button)objForm.Controls.Find("btnImport", true)[0];
        m_strClosedBox = null;
        Application.Idle += CloseMessageBoxes;
        // Pressing the button is expected to show the failure in a box titled Import Data, which
        // CloseMessageBoxes closes and records, rather than let the exception out.
        objImport.PerformClick();
        Application.Idle -= CloseMessageBoxes;
        Assert.Equal("Import Data", m_strClosedBox);
        Assert.True(objImport.Enabled);
        objForm.Close();

        // A logging function that the host fails to save fails the import.
        strFolder = ImportFolder(new object[][] { new object[] { "0001", "D102", "Flow", "900", "l/s" } });
        RecordingHost objHost = new RecordingHost();
        // The IOException the host throws is expected to reach the caller as ImportDBException.
        objHost.Fail = true;
        objForm = OpenForm(strFolder, objHost);
        SelectAll(objForm);
        Assert.Throws<ImportDBException>(() => Import(objForm, strFolder, new DateTime(2026, 1, 1), new DateTime(2026, 1, 2)));
        objForm.Close();

        // Readings with no interval can't be placed in time.
        strFolder = NewFolder();
        WriteSettings(strFolder, new object[][] { new object[] { "0001", "North" } },
            new object[][] { new object[] { "0001", "D102", "Flow", "0", "l/s" } });
        WriteTable(Path.Combine(strFolder, "D0001.dbf"), m_strDataColumns, new object[][] { DataRow("D102", 0, JAN_2026, 1) });
        objForm = OpenForm(strFolder, new RecordingHost());
        SelectAll(objForm);
        // AddLoggedDataBlock throws this for a zero DataInterval, and it reaches the caller as it
        // is, not as ImportDBException.
        Assert.Throws<LoggedDataException>(() => Import(objForm, strFolder, new DateTime(2026, 1, 1), new DateTime(2026, 1, 2)));
        objForm.Close();
    }

    // Imports all sites of the folder for 1 January 2026, giving each saved logging function as
    // "site: name readings type units".
    static string[] ImportedFunctions(string a_strFolder)
    {
        RecordingHost objHost = new RecordingHost();
        DBaseImportForm objForm = OpenForm(a_strFolder, objHost);
        SelectAll(objForm);
        Import(objForm, a_strFolder, new DateTime(2026, 1, 1), new DateTime(2026, 1, 2));
        objForm.Close();
        string[] strFunctions = new string[objHost.Saved.Count];
        for (int ii = 0; ii < strFunctions.Length; ii++)
        {
            LoggingFunction objFunction = (LoggingFunction)objHost.Saved[ii];
            strFunctions[ii] = objFunction.SiteName + ": " + objFunction.Name + " " + objFunction.ReadingsType + " " + objFunction.DataUnits;
        }
        return strFunctions;
    }

    [Fact]
    public void ChannelCodesGiveTypeAndUnitsAndUnitTextOverridesThem()
    {
        string strFolder = NewFolder();
        // Each of the five channels has one reading at midnight, but only three functions are
        // expected, so two of these channel codes give no logging function.
        WriteSettings(strFolder, new object[][] { new object[] { "0001", "North" } }, new object[][] {
            new object[] { "0001", "E102", "Level", "900", "" },
            new object[] { "0001", "D302", "Flow", "900", "M^3" },
            new object[] { "0001", "D202", "MeasuredFlowTotal", "900", "l/s" },
            new object[] { "0001", "D199", "Flow", "900", "" },
            new object[] { "0001", "D104", "Flow", "900", "" } });
        WriteTable(Path.Combine(strFolder, "D0001.dbf"), m_strDataColumns, new object[][] {
            DataRow("E102", 900, JAN_2026, 1), DataRow("D302", 900, JAN_2026, 1), DataRow("D202", 900, JAN_2026, 1),
            DataRow("D199", 900, JAN_2026, 1), DataRow("D104", 900, JAN_2026, 1) });
        Assert.Equal(new string[] {
            "North: MeasuredVolume 1 ReadingsInstant MeasuredDepthValue",
            "North: MeasuredFlowInstant 3 ReadingsInstant MeasuredVolumeValue",
            "North: MeasuredFlowTotal 2 ReadingsInstant MeasuredFlowValue" }, ImportedFunctions(strFolder));

        strFolder = NewFolder();
        // Logger 0007's data table is P0007; its three channels are expected to give two
        // functions.
        WriteSettings(strFolder, new object[][] { new object[] { "0007", "West" } }, new object[][] {
            new object[] { "0007", "A0011", "Level", "600", "Litres" },
            new object[] { "0007", "A0112", "Flow", "600", "" },
            new object[] { "0007", "A0213", "Total", "600", "" } });
        WriteTable(Path.Combine(strFolder, "P0007.dbf"), m_strDataColumns, new object[][] {
            DataRow("A0011", 600, JAN_2026, 1), DataRow("A0112", 600, JAN_2026, 1), DataRow("A0213", 600, JAN_2026, 1) });
        Assert.Equal(new string[] {
            "West: MeasuredVolume 1 ReadingsInstant MeasuredFlowTotalValue",
            "West: MeasuredFlowInstant 1 ReadingsInstant MeasuredFlowValue" }, ImportedFunctions(strFolder));
    }

    [Fact]
    public void ColumnsWithNoNameAreNamedByTheirPosition()
    {
        string strFolder = NewFolder();
        // Every column is written without a name and read back as NoName, and the site and channel
        // tables carry an extra "G" column, so the expected result can only come from the columns'
        // positions.
        WriteTable(Path.Combine(strFolder, "_sitecfg.dbf"), new string[3], new object[][] {
            new object[] { "0001", "G", "North" } });
        WriteTable(Path.Combine(strFolder, "_prmcfg.dbf"), new string[6], new object[][] {
            new object[] { "0001", "D102", "G", "Flow", "900", "m" } });
        WriteTable(Path.Combine(strFolder, "D0001.dbf"), new string[8], new object[][] {
            DataRow("D102", 900, JAN_2026, 1, 2) });
        Assert.Equal(new string[] { "North: MeasuredFlowInstant 1 ReadingsInstant MeasuredDepthValue" },
            ImportedFunctions(strFolder));
    }

    [Fact]
    public void JulianTimeCountsSecondsFrom1970OnTheLocalClock()
    {
        JulianConversion objConversion = new JulianConversion();
        // No time-zone shift: JAN_2026 + 3600 is 01:00 on the local clock.
        Assert.Equal(new DateTime(2026, 1, 1, 1, 0, 0), objConversion.JulianToDateTime(JAN_2026 + 3600));
        // Both sides read DateTime.Now, so they differ by the time between the two calls; one
        // second each way is allowed.
        Assert.InRange(objConversion.GetCurrentJulianTime() - (DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds, -1, 1);
    }
}
