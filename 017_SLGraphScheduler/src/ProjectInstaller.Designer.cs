namespace SLGraphScheduler
{
    partial class ProjectInstaller
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.schedulerProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.schedulerInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // schedulerProcessInstaller
            // 
            this.schedulerProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.schedulerProcessInstaller.Password = null;
            this.schedulerProcessInstaller.Username = null;
            this.schedulerProcessInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.schedulerProcessInstaller_AfterInstall);
            // 
            // schedulerInstaller
            // 
            this.schedulerInstaller.ServiceName = "SLGraphScheduler";
            this.schedulerInstaller.ServicesDependedOn = new string[] {
                "SLGraphWrapper"};
            this.schedulerInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.schedulerProcessInstaller,
                this.schedulerInstaller});
        }

        private System.ServiceProcess.ServiceProcessInstaller schedulerProcessInstaller;
        private System.ServiceProcess.ServiceInstaller schedulerInstaller;
    }
}
