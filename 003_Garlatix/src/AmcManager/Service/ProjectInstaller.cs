/*
 * Marked RunInstaller(true) so installer tools run it; the constructor registers the installers
 * set up in InitializeComponent.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace Garlatix.AmcManager.Service
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
