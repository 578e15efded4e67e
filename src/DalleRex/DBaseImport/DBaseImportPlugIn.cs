using System;

using DalleRex.PlugIn;

namespace DalleRex.DBaseImport
{
    /// <summary>
    /// The plug-in that the host loads: it opens the import form.
    /// </summary>
    public class DBaseImportPlugIn : IPlugBI
    {
        private IPlugHost m_objHost = null;

        public IPlugHost Host
        {
            get { return m_objHost; }
            set { m_objHost = value; }
        }

        public IPlugInForm OpenForm()
        {
            return new DBaseImportForm(this);
        }
    }
}
