// The start: does the CRM host's part and no more. It records the install folder (this program's
// folder) as the host's installer would, points the stand-ins at their data in it, maps the
// default web site to it as IIS would, loads the admin plug-in, logs on and shows the host's
// window. Usage: Start.exe [user password [database]]; by default Admin of the Demo database.
using System;
using System.IO;
using System.Windows.Forms;
using Act.UI;
using Microsoft.Win32;

namespace Start
{
	static class Program
	{
		[STAThread]
		static void Main( string[] args )
		{
			string installPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd( Path.DirectorySeparatorChar );
			using( RegistryKey key = Registry.LocalMachine.CreateSubKey( "SOFTWARE\\ACT\\Install" ) )
			{
				key.SetValue( "InstallPath", installPath );
			}
			SetDefault( "ACT_HOST_DATA", Path.Combine( installPath, "hostdata.xml" ) );
			SetDefault( "IIS_METABASE", Path.Combine( installPath, "metabase.xml" ) );
			// iisreset's stand-in lies beside this program.
			Environment.SetEnvironmentVariable( "PATH", installPath + Path.PathSeparator + Environment.GetEnvironmentVariable( "PATH" ) );
			// The default web site's applications are the install folder's subfolders, so
			// WebConfigurationManager.OpenWebConfiguration("/APFW") opens APFW/web.config.
			AppDomain.CurrentDomain.SetData( ".appPath", installPath + Path.DirectorySeparatorChar );
			AppDomain.CurrentDomain.SetData( ".appVPath", "/" );
			AppDomain.CurrentDomain.SetData( ".:!MonoAspNetHostedApp!:.", "yes" );

			ActApplication app = new ActApplication();
			new MibeNo.AdminPlugin().OnLoad( app );
			app.LogOn( args.Length > 1 ? args[ 0 ] : "Admin", args.Length > 1 ? args[ 1 ] : "admin", "localhost", args.Length > 2 ? args[ 2 ] : "Demo" );
			Application.Run( app.Explorer );
		}

		static void SetDefault( string name, string value )
		{
			if( string.IsNullOrEmpty( Environment.GetEnvironmentVariable( name ) ) )
				Environment.SetEnvironmentVariable( name, value );
		}
	}
}
