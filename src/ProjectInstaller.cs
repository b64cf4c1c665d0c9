/*
 * Installer class found by the install tool through RunInstaller; before installing, it only
 * creates and disposes a service controller for the named service.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace InstallerAction
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            var sc = new ServiceController("melnedor.live");
            sc.Dispose();
        }
    }
}
