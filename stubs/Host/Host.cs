// Stand-in for the host application, which can't be had here: a main window that loads the
// plug-in, shows its form as a child window with its status bar panels, and carries out the
// "DataBase" / "saveloggeddata" command by writing each logging function to standard output.
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleRex.CommonData;
using DalleRex.DBaseImport;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
    public class HostForm : Form, IPlugHost
    {
        private StatusBar m_objStatusBar = new StatusBar();

        public HostForm()
        {
            Text = "Host";
            ClientSize = new Size(640, 480);
            IsMdiContainer = true;
            m_objStatusBar.ShowPanels = true;
            Controls.Add(m_objStatusBar);

            IPlugBI objPlugIn = new DBaseImportPlugIn();
            objPlugIn.Host = this;
            IPlugInForm objPlugInForm = objPlugIn.OpenForm();
            m_objStatusBar.Panels.AddRange(objPlugInForm.StatusBarPanels);
            Form objForm = (Form)objPlugInForm;
            objForm.MdiParent = this;
            objForm.Show();
        }

        public void Execute(PlugCmd a_objCmd)
        {
            if (a_objCmd.Target != "DataBase" || a_objCmd.Command != "saveloggeddata")
            {
                return;
            }
            LoggingFunction objFunction = (LoggingFunction)a_objCmd.Data;
            Console.WriteLine("{0} | {1} | {2} | {3} | {4} | {5}", objFunction.SiteName, objFunction.Name,
                objFunction.Type, objFunction.ReadingsType, objFunction.DataUnits, objFunction.DataInterval);
            foreach (LoggedDataBlock objBlock in objFunction.DataBlocks)
            {
                Console.Write("  {0:yyyy-MM-dd HH:mm:ss}:", objBlock.Start);
                foreach (double dblReading in objBlock.Readings)
                {
                    Console.Write(" {0}", dblReading == LoggingFunction.NO_VALUE ? "NO_VALUE" : dblReading.ToString());
                }
                Console.WriteLine();
            }
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new HostForm());
        }
    }
}
