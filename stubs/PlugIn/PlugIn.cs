// Stand-in for the host application's plug-in contract (DalleRex.PlugIn), which can't be had
// here: only the members that the plug-in and the host stand-in call.
using System;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
    /// <summary>
    /// The host application, which carries out the commands of its plug-ins.
    /// </summary>
    public interface IPlugHost
    {
        void Execute(PlugCmd a_objCmd);
    }

    /// <summary>
    /// A plug-in: the host sets its Host, then has it open its form.
    /// </summary>
    public interface IPlugBI
    {
        IPlugHost Host { get; set; }

        IPlugInForm OpenForm();
    }

    /// <summary>
    /// A form that a plug-in shows inside the host.
    /// </summary>
    public interface IPlugInForm
    {
        IPlugBI SourcePlugIn { get; }
        bool CloseAfterCreate { get; }
        PWStatusBarPanel[] StatusBarPanels { get; }
        PWToolBar[] ToolBars { get; }
        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
        PWTabPage[] PropertyPages { get; }
    }

    /// <summary>
    /// A command from a plug-in to a target in the host, with its data.
    /// </summary>
    public class PlugCmd
    {
        private IPlugBI m_objSource;
        private string m_strTarget;
        private string m_strCommand;
        private object m_objData;

        public PlugCmd(IPlugBI a_objSource, string a_strTarget, string a_strCommand, object a_objData)
        {
            m_objSource = a_objSource;
            m_strTarget = a_strTarget;
            m_strCommand = a_strCommand;
            m_objData = a_objData;
        }

        public IPlugBI Source
        {
            get { return m_objSource; }
        }

        public string Target
        {
            get { return m_strTarget; }
        }

        public string Command
        {
            get { return m_strCommand; }
        }

        public object Data
        {
            get { return m_objData; }
        }
    }

    public class PWStatusBarPanel : StatusBarPanel
    {
    }

    /// <summary>
    /// Shows a text and the progress of a task in a status bar panel.
    /// </summary>
    public class PWStatusBarProgressBar
    {
        public class PWStatusBarProgressBarProperties
        {
        }

        private PWStatusBarPanel m_objPanel;
        private string m_strText = "";
        private int m_intMaximum = 100;
        private int m_intValue = 0;

        public PWStatusBarProgressBar(PWStatusBarPanel a_objPanel,
            ref PWStatusBarProgressBarProperties a_objProperties)
        {
            m_objPanel = a_objPanel;
        }

        public string Text
        {
            get { return m_strText; }
            set { m_strText = value; Show(); }
        }

        public int Maximum
        {
            get { return m_intMaximum; }
            set { m_intMaximum = value; Show(); }
        }

        public int Value
        {
            get { return m_intValue; }
            set { m_intValue = value; Show(); }
        }

        public void Clear()
        {
            m_strText = "";
            m_intValue = 0;
            m_objPanel.Text = "";
        }

        // A value past the maximum shows as full.
        private void Show()
        {
            int intPercent = m_intMaximum > 0 ? Math.Min(100, 100 * m_intValue / m_intMaximum) : 0;
            m_objPanel.Text = m_strText + " " + new string('|', intPercent / 5) + " " + intPercent + "%";
        }
    }

    public class PWToolBar
    {
    }

    public class PWTabPage
    {
    }

    public class PlugInPropertiesEventArgs : EventArgs
    {
    }
}
