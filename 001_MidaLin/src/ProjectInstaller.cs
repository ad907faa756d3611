using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Configuration.Install;

namespace MidaLin
{
	[RunInstaller(true)]
	public partial class ProjectInstaller : Installer
	{
		/// <summary>
		/// The rights granted below add up to 0x0015. That mask covers query and start and leaves
		/// out stop, pause and reconfiguration.
		/// </summary>
		private const int SERVICE_QUERY_CONFIG = 0x0001;
		private const int SERVICE_QUERY_STATUS = 0x0004;
		private const int SERVICE_START = 0x0010;

		public ProjectInstaller()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs after registration, because the service's DACL can only be read once the service
		/// exists.
		/// </summary>
		private void SteelSeriesUpdateServiceProxyInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
			SetServicePermissions();
		}

		private void SetServicePermissions()
		{
			// Configure the service ACLs to allow nonadministrators to start the service
			using ServiceController serviceController = new ServiceController("MidaLin", ".");
			var status = serviceController.Status;

			// ReSharper disable once RedundantAssignment
			byte[] binaryForm = new byte[0];
			uint bytesNeeded;

			// This first call uses a zero-length buffer. It is expected to fail and report the
			// needed size in bytesNeeded.
			bool retVal = QueryServiceObjectSecurity(serviceController.ServiceHandle,
				SecurityInfos.DiscretionaryAcl, binaryForm, 0, out bytesNeeded);
			if (retVal == false)
			{
				// 122 is ERROR_INSUFFICIENT_BUFFER. Any other error aborts the install step.
				int errorNum = Marshal.GetLastWin32Error();
				// You have to play games to get the security descriptor since there is no
				// check for insufficient buffer.
				if (errorNum == 122 || errorNum == 0)
				{
					binaryForm = new byte[bytesNeeded];
					retVal = QueryServiceObjectSecurity(serviceController.ServiceHandle,
						SecurityInfos.DiscretionaryAcl, binaryForm, bytesNeeded, out bytesNeeded);
				}
				else
				{
					throw new ApplicationException("error calling QueryServiceObjectSecurity() to get DACL for SteelSeriesUpdateService: error code=" + errorNum.ToString());
				}
			}
			if (retVal == false)
			{
				throw new ApplicationException("error calling QueryServiceObjectSecurity(2) to get DACL for SteelSeriesUpdateService: error code=" + Marshal.GetLastWin32Error().ToString());
			}

			// From this byte array construct a raw security descriptor
			RawSecurityDescriptor rawsd = new RawSecurityDescriptor(binaryForm, 0 /* offset */);

			// Now we have the security descriptor.  Construct the pieces we want.
			// Get the dacl
			RawAcl dacl = rawsd.DiscretionaryAcl;
			// Wrapping the existing ACL keeps its ACEs, and the new ACE is merged in with them.
			DiscretionaryAcl newDacl = new DiscretionaryAcl(false /* not container */,
				false /* not DS */, dacl);
			// Authenticated users covers any signed-in account, but not anonymous logons.
			SecurityIdentifier accessUsers = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid,
																	null /* not a domain SID */);

			// Add an ACE that allows authenticated users to query and start the service.
			newDacl.AddAccess(AccessControlType.Allow,
							  accessUsers, SERVICE_QUERY_CONFIG | SERVICE_QUERY_STATUS | SERVICE_START, /* mask */
															 InheritanceFlags.None, PropagationFlags.None);
			// update the rawsd with the new DACL
			byte[] newDaclByteArray = new byte[newDacl.BinaryLength];
			newDacl.GetBinaryForm(newDaclByteArray, 0);
			rawsd.DiscretionaryAcl = new RawAcl(newDaclByteArray, 0);
			// convert the new security descriptor back to binary form
			byte[] rawsdbytes = new byte[rawsd.BinaryLength];
			// Only the DACL is written back, because of SecurityInfos.DiscretionaryAcl. Owner,
			// group and SACL stay as they were.
			rawsd.GetBinaryForm(rawsdbytes, 0);
			// Set the new DACL
			retVal = SetServiceObjectSecurity(serviceController.ServiceHandle,
				SecurityInfos.DiscretionaryAcl, rawsdbytes);

			if (retVal == false)
			{
				throw new ApplicationException("error calling SetServiceObjectSecurity(); error code=" + Marshal.GetLastWin32Error().ToString());
			}
		}
	}
}
