namespace MidaLin
{
	partial class ProjectInstaller
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Permissions

		struct SECURITY_DESCRIPTOR
		{
			public byte revision;
			public byte size;
			public short control;
			public System.IntPtr owner;
			public System.IntPtr group;
			public System.IntPtr sacl;
			public System.IntPtr dacl;
		}

		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
		static extern bool QueryServiceObjectSecurity(System.IntPtr serviceHandle,
		System.Security.AccessControl.SecurityInfos secInfo,
		ref SECURITY_DESCRIPTOR lpSecDesrBuf, uint bufSize, out uint bufSizeNeeded);

		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
		static extern bool QueryServiceObjectSecurity(System.Runtime.InteropServices.SafeHandle serviceHandle,
		System.Security.AccessControl.SecurityInfos secInfo,
		byte[] lpSecDesrBuf, uint bufSize, out uint bufSizeNeeded);

		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
		static extern bool SetServiceObjectSecurity(System.Runtime.InteropServices.SafeHandle serviceHandle,
		System.Security.AccessControl.SecurityInfos secInfos,
		byte[] lpSecDesrBuf);
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SteelSeriesUpdateServiceProxyProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.SteelSeriesUpdateServiceProxyInstaller = new System.ServiceProcess.ServiceInstaller();
			// SteelSeriesUpdateServiceProxyProcessInstaller.Account is being hardcoded to this here
			this.SteelSeriesUpdateServiceProxyProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.SteelSeriesUpdateServiceProxyProcessInstaller.Password = null;
			this.SteelSeriesUpdateServiceProxyProcessInstaller.Username = null;
			// SteelSeriesUpdateServiceProxyInstaller.Description is being hardcoded to this here
			this.SteelSeriesUpdateServiceProxyInstaller.Description = "Launches the SteelSeries Update Service.";
			this.SteelSeriesUpdateServiceProxyInstaller.ServiceName = "MidaLin";
			this.SteelSeriesUpdateServiceProxyInstaller.DisplayName = "SteelSeries GG Update Service Proxy";
			this.SteelSeriesUpdateServiceProxyInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.SteelSeriesUpdateServiceProxyInstaller_AfterInstall);
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
			this.SteelSeriesUpdateServiceProxyProcessInstaller,
			this.SteelSeriesUpdateServiceProxyInstaller});

		}

		#endregion

		private System.ServiceProcess.ServiceProcessInstaller SteelSeriesUpdateServiceProxyProcessInstaller;
		private System.ServiceProcess.ServiceInstaller SteelSeriesUpdateServiceProxyInstaller;
	}
}
