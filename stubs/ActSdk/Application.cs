// Stand-in for the CRM host's application object model (Act.UI): the plug-in interface, the
// application with its logon events and command table, and the help manager. Only the members
// the plug-in and the start call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Act.Framework;
using Act.UI.Core;

namespace Act.UI
{
	public interface IPlugin
	{
		void OnLoad( ActApplication actApp );
		void OnUnLoad();
	}

	public delegate void CommandHandler( string urn );

	public enum RegisterType
	{
		Replace,
	}

	public class ActApplication
	{
		private readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>( StringComparer.OrdinalIgnoreCase );

		public event EventHandler AfterLogon;
		public event EventHandler BeforeLogoff;

		public ActApplication()
		{
			ActFramework = new ActFramework();
			UIHelpManager = new Help.UIHelpManager();
			Explorer = new Explorer( this );
		}

		public ActFramework ActFramework { get; private set; }
		public Explorer Explorer { get; private set; }
		public Help.UIHelpManager UIHelpManager { get; private set; }

		public void RegisterCommand( string urn, CommandHandler handler, RegisterType type )
		{
			commands[ urn ] = handler;
		}

		public void RevokeCommand( string urn )
		{
			commands.Remove( urn );
		}

		/// <summary>
		/// Logs the framework on and raises AfterLogon, as the host does after its logon dialog.
		/// </summary>
		public void LogOn( string user, string password, string host, string database )
		{
			ActFramework.LogOn( user, password, host, database );
			if( AfterLogon != null )
				AfterLogon( this, EventArgs.Empty );
		}

		public void LogOff()
		{
			if( BeforeLogoff != null )
				BeforeLogoff( this, EventArgs.Empty );
			ActFramework.LogOff();
		}

		internal void RunCommand( string urn )
		{
			CommandHandler handler;
			if( commands.TryGetValue( urn, out handler ) )
				handler( urn );
		}
	}
}

namespace Act.UI.Help
{
	public class UIHelpManager
	{
		public static Act.Shared.Windows.Forms.ACTHelpProvider GetHelpProvider( Control control, string topic )
		{
			Act.Shared.Windows.Forms.ACTHelpProvider provider = new Act.Shared.Windows.Forms.ACTHelpProvider();
			provider.SetHelpKeyword( control, topic );
			return provider;
		}

		/// <summary>
		/// Opens the PDF file in the folder with the desktop's viewer.
		/// </summary>
		public void LaunchPDFFile( string file, string folder )
		{
			Process.Start( new ProcessStartInfo( "xdg-open", "\"" + Path.Combine( folder, file ) + "\"" ) { UseShellExecute = false } );
		}
	}
}
