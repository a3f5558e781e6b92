/*
 * Marked RunInstaller so installation tools pick it up; the constructor sets up the LocalSystem,
 * auto-start service installers, and AfterInstall does nothing.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SLGraphScheduler
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void schedulerProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
