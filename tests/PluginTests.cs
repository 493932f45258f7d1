/*
 * Exercises the admin plugin inside a running host. One test checks its menu entries across logon,
 * tier change, bar reset and logoff. Another checks that the guide entry hands the guide's path to
 * an xdg-open script. A third round-trips bytes through the conversion helpers, and the last
 * checks that the panel opens only on the Pro tier. Each test drives the host through `App` and
 * reads menu state back by URN.
 */
using System.IO;
using System.Linq;
using Act.Shared.Licensing;
using Act.UI.Core;
using Xunit;

namespace MibeNo.Tests
{
	public class PluginTests : HostTest
	{
		private const string AdminURN = "Brametor:Admin/Tools/AdminPanel";
		private const string AdminGuideURN = "Brametor:Admin/Help/AdminGuide";

		/// <summary>
		/// Looked up on every access, so after `ResetBars` or logon it returns the current Tools
		/// control rather than a stale one.
		/// </summary>
		private CommandBarControl Tools
		{
			get { return App.Explorer.CommandBarCollection[ "Connected Menus" ].ControlCollection[ "act-ui://com.act/application/menu/tools" ]; }
		}

		/// <summary>
		/// Counts matches in the Tools menu and the online-manuals submenu together, so a result of
		/// 1 shows the entry is present and not duplicated.
		/// </summary>
		private int Count( string urn )
		{
			CommandBarControl manuals = App.Explorer.CommandBarCollection[ 0 ].ControlCollection[ "act-ui://com.act/application/menu/help/onlinemanuals" ];
			return Tools.SubItems.Concat( manuals.SubItems ).Count( control => control.Urn == urn );
		}

		[Fact]
		public void Logon_AddsEntriesByRoleAndTier_ResetRebuildsThem_LogoffRemovesPanelEntry()
		{
			App.LogOff();
			// Eight host items exist before logon, so the admin entry at index 7 means it is
			// inserted ahead of the eighth host item, not appended.
			for( int i = 0; i < 8; i++ )
				Tools.AddSubItem( new CommandBarButton( "Host tool " + i, "", null, "host:tool" + i, "" ) );
			App.LogOn( "Admin", "admin", "localhost", "Demo" );
			Assert.Equal( AdminURN, Tools.SubItems[ 7 ].Urn );
			Assert.False( Tools.SubItems[ 7 ].Enabled );
			Assert.Equal( 1, Count( AdminGuideURN ) );

			// The bars are reset after the tier change so they are rebuilt under Pro; counts of 1
			// then show the rebuild does not add a second copy.
			App.ActFramework.LicenseManager.ProductTier = ProductTier.Pro;
			App.Explorer.ResetBars();
			Assert.Equal( 1, Count( AdminURN ) );
			Assert.Equal( 1, Count( AdminGuideURN ) );
			Assert.True( App.Explorer.CommandBarCollection.GetBarControl( AdminURN ).Enabled );

			App.LogOff();
			Assert.Equal( 0, Count( AdminURN ) );

			// The tier is still Pro here, so the entry is present for this user but disabled.
			App.LogOn( "Chris", "chris", "localhost", "Demo" );
			Assert.False( App.Explorer.CommandBarCollection.GetBarControl( AdminURN ).Enabled );
		}

		[Fact]
		public void AdminGuideEntry_OpensGuideFromInstallFolder()
		{
			// Writes an `xdg-open` script that records its first argument in the `opened` file, so
			// the test can read back the path the plugin passed.
			string opened = Path.Combine( InstallPath, "opened" );
			File.WriteAllText( Path.Combine( InstallPath, "xdg-open" ), "#!/bin/sh\necho \"$1\" > " + opened + "\n" );
			// Waits for `chmod` to finish so the script is executable before the entry runs.
			System.Diagnostics.Process.Start( "chmod", "+x " + Path.Combine( InstallPath, "xdg-open" ) ).WaitForExit();

			App.Explorer.Execute( AdminGuideURN );

			// Polls until the file has content, since it may not exist or may still be empty right
			// after `Execute` returns.
			WaitFor( () => File.Exists( opened ) && File.ReadAllText( opened ).Length > 0 );
			Assert.Equal( Path.Combine( InstallPath, Strings.GetString( "AdminGuide.Filename" ) ), File.ReadAllText( opened ).Trim() );
		}

		[Fact]
		public void ConvertToNative_KeepsTheIdsBytes()
		{
			// Covers 0x80 and 0xff as well as a low byte; each byte must come back as the char
			// with the same code.
			Assert.Equal( "\u0001\u0080\u00ff", AdminPlugin.RestoreToForeign( AdminPlugin.ConvertToNative( new byte[] { 1, 0x80, 0xff } ) ) );
		}

		[Fact]
		public void PanelEntry_OpensPanelOnlyOnProTier()
		{
			// On the default tier, running the entry must open no form.
			App.Explorer.Execute( AdminURN );
			Assert.Empty( System.Windows.Forms.Application.OpenForms );

			App.ActFramework.LicenseManager.ProductTier = ProductTier.Pro;
			App.Explorer.ResetBars();
			bool opened = false;
			using( new Dialogs().Answer<AdminPanel>( panel => { opened = true; panel.Close(); } ) )
			{
				App.Explorer.Execute( AdminURN );
			}
			Assert.True( opened );
		}
	}
}
