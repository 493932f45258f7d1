/*
 * Drives the admin panel's database and options tabs. Each test opens the panel on the database
 * tab through HostTest, which pumps messages until the directory list has loaded. Before each
 * click that raises modal forms, answers are queued on a Dialogs object in the order the forms
 * will appear: file dialog, logon form, message box, then the IIS reset confirmation. Results are
 * checked through the list's rows as "name valid" pairs, the collected message texts,
 * AdminPanel.log, and the Admin.xml and web.config files under the fresh install folder.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Shared.Windows.Forms;
using Xunit;

namespace MibeNo.Tests
{
	public class DatabaseTests : HostTest
	{
		/// <summary>
		/// The PAD file for the named database, in the install copy's PadFiles folder.
		/// </summary>
		private static string Pad( string database )
		{
			return Path.Combine( InstallPath, "PadFiles", database + ".pad" );
		}

		[Fact]
		public void DatabaseTab_ListsSitesAndProductDirectories()
		{
			AdminPanel panel = OpenDatabaseTab();

			// The combo box items are objects, so they are compared by their ToString text; the
			// directory list holds strings directly.
			Assert.Equal( new[] { "Default Web Site", "Intranet" }, Field<ComboBox>( panel, "cbVirtualServers" ).Items.Cast<object>().Select( item => item.ToString() ) );
			Assert.Equal( new[] { "APFW" }, Field<ListBox>( panel, "lbVirtDir" ).Items.Cast<string>() );
		}

		[Fact]
		public void AddDatabase_AdminLogon_AddsVerifiedDatabaseOnce()
		{
			AdminPanel panel = OpenDatabaseTab();
			FileDialog files = Field<FileDialog>( panel, "openFileDialog1" );
			// Answers in order: the file dialog picks Demo.pad, the logon form gets Admin/admin,
			// one message box is taken, then Yes is pressed on the IIS reset confirmation.
			using( Dialogs dialogs = LogOnAs( new Dialogs().File( files, Pad( "Demo" ) ), "Admin", "admin" ).Message().Press<ConfirmIISResetDlg>( "btnYes" ) )
			{
				Field<Button>( panel, "btnAdd" ).PerformClick();

				Assert.Equal( new[] { Strings.GetString( "Success" ) }, dialogs.Messages );
				Assert.Equal( new[] { "Demo True" }, Rows( panel ) );
				// Log reads AdminPanel.log from the install folder; a successful reset line is
				// expected there because Yes was pressed.
				Assert.Contains( "IIS Reset successful.", Log );
			}
			string adminXml = Path.Combine( InstallPath, "PadFiles", "Admin.xml" );
			// With Admin.xml deleted and no dialogs queued, btnTest is expected to write the file
			// afresh with the Demo entry.
			File.Delete( adminXml );
			Field<Button>( panel, "btnTest" ).PerformClick();
			Assert.Contains( "dbName=\"Demo\"", File.ReadAllText( adminXml ) );
			// Adding the same PAD again gets no logon answer. Only the duplicate message, built
			// from database, host and directory, is expected, and the list stays unchanged.
			using( Dialogs dialogs = new Dialogs().File( files, Pad( "Demo" ) ).Message() )
			{
				Field<Button>( panel, "btnAdd" ).PerformClick();

				Assert.Equal( string.Format( Strings.GetString( "DuplicateDatabaseAddAttempted" ), "Demo", "localhost", "APFW" ), dialogs.Messages.Single() );
				Assert.Equal( new[] { "Demo True" }, Rows( panel ) );
			}
		}

		[Fact]
		public void AddDatabase_UnwritableFolders_AddsInvalidDatabaseWithoutRestart()
		{
			AdminPanel panel = OpenDatabaseTab();
			// Archive is expected to pass the logon but fail the folder check. The row is added
			// with valid False, and pressing No on the reset dialog leaves no ResetingIIS line in
			// the log.
			using( Dialogs dialogs = LogOnAs( new Dialogs().File( Field<FileDialog>( panel, "openFileDialog1" ), Pad( "Archive" ) ), "Admin", "admin" ).Message().Press<ConfirmIISResetDlg>( "btnNo" ) )
			{
				Field<Button>( panel, "btnAdd" ).PerformClick();

				Assert.Equal( new[] { Strings.GetString( "CantAccessDatabaseFolders" ) }, dialogs.Messages );
				Assert.Equal( new[] { "Archive False" }, Rows( panel ) );
				Assert.DoesNotContain( "ResetingIIS", Log );
			}
		}

		[Fact]
		public void AddDatabase_FailedLogons_ShowTheirMessageAndAddNothing()
		{
			AdminPanel panel = OpenDatabaseTab();
			FileDialog files = Field<FileDialog>( panel, "openFileDialog1" );
			// One Dialogs object serves five Add clicks, with its answers queued in click order.
			// They are: a wrong password, the user Chris (expected to be refused as not an
			// administrator), Sales (expected missing on the host), Legacy (expected of the wrong
			// version) and a cancelled logon.
			Dialogs dialogs = new Dialogs();
			LogOnAs( dialogs.File( files, Pad( "Demo" ) ), "Admin", "wrong" ).Message();
			LogOnAs( dialogs.File( files, Pad( "Demo" ) ), "Chris", "chris" ).Message();
			LogOnAs( dialogs.File( files, Pad( "Sales" ) ), "Admin", "admin" ).Message();
			LogOnAs( dialogs.File( files, Pad( "Legacy" ) ), "Admin", "admin" ).Message();
			// Cancel on the logon form is expected to show no message, so only four texts are
			// collected and nothing is added.
			dialogs.File( files, Pad( "Demo" ) ).Answer<LogonForm>( form => form.DialogResult = DialogResult.Cancel );
			using( dialogs )
			{
				for( int i = 0; i < 5; i++ )
					Field<Button>( panel, "btnAdd" ).PerformClick();

				Assert.Equal( new[] {
					string.Format( Strings.GetString( "Logon.InvalidLogon" ), "Demo" ),
					string.Format( Strings.GetString( "Logon.NotAnAdmin" ), "Demo" ),
					string.Format( Strings.GetString( "Logon.MissingDatabase" ), "Sales", "localhost" ),
					string.Format( Strings.GetString( "Logon.WrongVersion" ), "Legacy" ) }, dialogs.Messages );
				Assert.Empty( Rows( panel ) );
			}
		}

		[Fact]
		public void TestDatabase_MarksResultMovesToNextInvalidAndFollowsBanner()
		{
			// Demo is seeded invalid and Archive valid. The rows below show Archive first, so
			// Archive is index 0 and Demo is index 1.
			WriteAdminXml( "Demo", "False", "Archive", "True" );
			SetPreference( AdminPlugin.Pref_ErrorMessage, Strings.GetString( "Banner_Page2" ) );
			AdminPanel panel = OpenDatabaseTab();
			ListBox list = Field<ListBox>( panel, "lbDatabases" );
			HidingInfoArea banner = Field<HidingInfoArea>( panel, "errorInfoArea" );
			Dialogs dialogs = new Dialogs();
			// Three logons, each followed by one message box: one pair for each btnTestDB click
			// below.
			LogOnAs( dialogs, "Admin", "admin" ).Message();
			LogOnAs( dialogs, "Admin", "admin" ).Message();
			LogOnAs( dialogs, "Admin", "admin" ).Message();
			using( dialogs )
			{
				// Testing Demo is expected to succeed and mark it True, and the banner hides
				// because no invalid database is left.
				list.SelectedIndex = 1;
				Field<Button>( panel, "btnTestDB" ).PerformClick();
				Assert.Equal( new[] { "Archive True", "Demo True" }, Rows( panel ) );
				Assert.Equal( HidingInfoArea.DisplayStatus.Collapsed, banner.CurrentDisplayStatus );

				// Retesting Archive fails the folder check, turning it False and bringing back the
				// Banner_Page2 text seeded above.
				list.SelectedIndex = 0;
				Field<Button>( panel, "btnTestDB" ).PerformClick();
				Assert.Equal( new[] { "Archive False", "Demo True" }, Rows( panel ) );
				Assert.Equal( Strings.GetString( "Banner_Page2" ), banner.Text );
				Assert.Equal( HidingInfoArea.DisplayStatus.Expanded, banner.CurrentDisplayStatus );
				// OnMouseMove is protected, so reflection raises it at (2, 2). That point lies
				// inside row 0, the invalid Archive row, where the error tooltip is expected.
				typeof( Control ).GetMethod( "OnMouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).Invoke( list, new object[] { new MouseEventArgs( MouseButtons.None, 0, 2, 2, 0 ) } );
				Assert.Equal( Strings.GetString( "ToolTipError" ), Field<ToolTip>( panel, "databaseErrorToolTip" ).GetToolTip( list ) );

				// Testing the valid Demo row is expected to move the selection to the invalid row
				// at index 0 and to leave the banner shown.
				list.SelectedIndex = 1;
				Field<Button>( panel, "btnTestDB" ).PerformClick();
				Assert.Equal( 0, list.SelectedIndex );
				Assert.Equal( HidingInfoArea.DisplayStatus.Expanded, banner.CurrentDisplayStatus );
				Assert.Equal( new[] { Strings.GetString( "Success" ), Strings.GetString( "CantAccessDatabaseFolders" ), Strings.GetString( "Success" ) }, dialogs.Messages );
			}
		}

		[Fact]
		public void RemoveDatabase_AsksUntilToldNot_AndClosingSavesRemovals()
		{
			WriteAdminXml( "Demo", "True", "Archive", "True" );
			AdminPanel panel = OpenDatabaseTab();
			ListBox list = Field<ListBox>( panel, "lbDatabases" );
			Dialogs dialogs = new Dialogs();
			// First removal: Chris logs on, and Cancel on RemoveDB keeps the row.
			LogOnAs( dialogs, "Chris", "chris" ).Press<RemoveDB>( "btnCancel" );
			// Second removal: Chris ticks chkDontAsk and confirms, so Demo goes.
			LogOnAs( dialogs, "Chris", "chris" ).Answer<RemoveDB>( form =>
			{
				Field<CheckBox>( form, "chkDontAsk" ).Checked = true;
				Field<Button>( form, "btnOK" ).PerformClick();
			} );
			// Third removal: only a logon answer is queued, because chkDontAsk was set and no
			// RemoveDB form is expected.
			LogOnAs( dialogs, "Admin", "admin" );
			using( dialogs )
			{
				list.SelectedIndex = 1;
				Field<Button>( panel, "btnRemove" ).PerformClick();
				Assert.Equal( new[] { "Archive True", "Demo True" }, Rows( panel ) );

				Field<Button>( panel, "btnRemove" ).PerformClick();
				Assert.Equal( new[] { "Archive True" }, Rows( panel ) );

				list.SelectedIndex = 0;
				Field<Button>( panel, "btnRemove" ).PerformClick();
				Assert.Empty( Rows( panel ) );
			}
			// The removals are expected to reach Admin.xml only when the panel closes; after
			// btnClose, no database element is left in the file.
			Field<Button>( panel, "btnClose" ).PerformClick();
			Assert.DoesNotContain( "<database", File.ReadAllText( Path.Combine( InstallPath, "PadFiles", "Admin.xml" ) ) );
		}

		[Fact]
		public void OptionsTab_ShowsAndAppliesSessionTimeout()
		{
			AdminPanel panel = OpenDatabaseTab();
			// Index 3 is the options tab, whose timeout combo is expected to show the one-hour
			// text at first.
			Field<TabControl>( panel, "tabControl1" ).SelectedIndex = 3;
			ComboBox timeout = Field<ComboBox>( panel, "cbSessionTimeout" );
			Assert.Equal( Strings.GetString( "SessionTimeout.1Hour" ), timeout.Text );

			// Index 4 is expected to stand for 120 minutes, which Apply writes into
			// APFW/web.config.
			timeout.SelectedIndex = 4;
			Field<Button>( panel, "btnApply" ).PerformClick();
			Assert.Contains( "timeout=\"120\"", File.ReadAllText( Path.Combine( InstallPath, "APFW", "web.config" ) ) );
		}
	}
}
