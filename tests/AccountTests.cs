/*
 * Drives the admin panel's account tab through HostTest. Each test seeds preferences, opens the
 * panel modelessly and queues answers in a Dialogs object for the modal forms that its button
 * clicks will raise. It then clicks and checks the collected message texts, the account read back
 * through RegistryEncryption, the stored preference and the banner's display state. Disposing the
 * Dialogs at the end of each using block asserts that every queued answer was used and that no
 * dialog went unanswered.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Shared.Windows.Forms;
using Xunit;

namespace MibeNo.Tests
{
	public class AccountTests : HostTest
	{
		private AdminPanel OpenAccountTab( string banner )
		{
			// These are written to the preference file before OpenPanel builds the panel, so
			// anything the panel reads as it starts sees them. The valid-pages value holds three
			// tab-separated flags, each followed by a tab, and only the first is True.
			SetPreference( AdminPlugin.Pref_ValidPages, "True\tFalse\tFalse\t" );
			SetPreference( AdminPlugin.Pref_Last_Tab, "1" );
			SetPreference( AdminPlugin.Pref_ErrorMessage, banner );
			return OpenPanel();
		}

		/// <summary>
		/// Queues one answer for the EditUserAccount form: domain vm, the given user, password
		/// secret, then OK. It returns the same Dialogs, so a Message answer can be chained for the
		/// box the edit shows.
		/// </summary>
		private static Dialogs Edit( Dialogs dialogs, string user )
		{
			return dialogs.Answer<EditUserAccount>( form =>
			{
				Field<ComboBox>( form, "cbDomain" ).Text = "vm";
				Field<TextBox>( form, "txtUserName" ).Text = user;
				Field<TextBox>( form, "txtPassword" ).Text = "secret";
				Field<Button>( form, "btnOK" ).PerformClick();
			} );
		}

		[Fact]
		public void EditAccount_StoresTestedAccount_ClearsBannerAndOpensDatabaseTab()
		{
			// Points the panel at the install copy's APFW folder; the last assertion expects a
			// Print/Temp folder to have been created below it.
			AdminPanel.WebSitePath = Path.Combine( InstallPath, "APFW" );
			AdminPanel panel = OpenAccountTab( Strings.GetString( "Banner_Page1" ) );
			// One answer fills the edit form and one takes a message box. Exactly one message is
			// expected: the success text formatted with "vm\\webuser".
			using( Dialogs dialogs = Edit( new Dialogs(), "webuser" ).Message() )
			{
				Field<Button>( panel, "btnEdit" ).PerformClick();
				Assert.Equal( string.Format( Strings.GetString( "EditUserAccount.TestSucceeded" ), "vm\\webuser" ), dialogs.Messages.Single() );
			}

			string domain, user, password;
			// GetImpersonatingUserAndPassword must report True and give back the exact domain,
			// user and password typed into the form.
			Assert.True( RegistryEncryption.GetImpersonatingUserAndPassword( out domain, out user, out password ) );
			Assert.Equal( new[] { "vm", "webuser", "secret" }, new[] { domain, user, password } );
			Assert.Equal( "webuser", Field<TextBox>( panel, "txtUserName" ).Text );
			// The user name is also expected in the Pref_User_Name preference, which is read from
			// the user's preference file on each call.
			Assert.Equal( "webuser", App.ActFramework.Preferences.UserPreferences.GetStringValue( AdminPlugin.Pref_User_Name, "" ) );
			// Collapsed means the banner was hidden, since HidingInfoArea sets its status on each
			// visibility change.
			Assert.Equal( HidingInfoArea.DisplayStatus.Collapsed, Field<HidingInfoArea>( panel, "errorInfoArea" ).CurrentDisplayStatus );
			Assert.True( Field<TabPage>( panel, "databasePage" ).Enabled );
			Assert.True( Directory.Exists( Path.Combine( InstallPath, "APFW", "Print", "Temp" ) ) );
		}

		[Fact]
		public void EditAccount_EmptyUserName_StoresNothingAndShowsBanner()
		{
			// The banner text is seeded empty, so the Banner_Page1 text that is checked below must
			// come from the panel reacting to the failed edit.
			AdminPanel panel = OpenAccountTab( "" );
			// The edit form gets an empty user name, and one message box is expected: the
			// CantStore text.
			using( Dialogs dialogs = Edit( new Dialogs(), "" ).Message() )
			{
				Field<Button>( panel, "btnEdit" ).PerformClick();
				Assert.Equal( Strings.GetString( "EditUserAccount.CantStore" ), dialogs.Messages.Single() );
			}

			string domain, user, password;
			// False here shows that the empty name left no account to read back.
			Assert.False( RegistryEncryption.GetImpersonatingUserAndPassword( out domain, out user, out password ) );
			Assert.Equal( Strings.GetString( "Banner_Page1" ), Field<HidingInfoArea>( panel, "errorInfoArea" ).Text );
			Assert.Equal( HidingInfoArea.DisplayStatus.Expanded, Field<HidingInfoArea>( panel, "errorInfoArea" ).CurrentDisplayStatus );
		}

		[Fact]
		public void TestUser_ShowsResultAndBannerFollows()
		{
			// Stores an account directly, so the test button has one to try without going through
			// the edit form.
			RegistryEncryption.SetImpersonatingUserAndPassword( "vm", "webuser", "secret" );
			AdminPanel panel = OpenAccountTab( Strings.GetString( "Banner_Page1" ) );
			HidingInfoArea banner = Field<HidingInfoArea>( panel, "errorInfoArea" );
			// Two message boxes are queued, one for each click of btnTestUser.
			using( Dialogs dialogs = new Dialogs().Message().Message() )
			{
				Field<Button>( panel, "btnTestUser" ).PerformClick();
				// On the first click, VerifyDBAccess.exe, which HostTest copies into the install
				// folder, is present, and the banner is expected hidden.
				Assert.Equal( HidingInfoArea.DisplayStatus.Collapsed, banner.CurrentDisplayStatus );

				// Once the verifier copy is deleted, the second click is expected to fail, show
				// the TestFailed text and bring the banner back.
				File.Delete( Path.Combine( InstallPath, "VerifyDBAccess.exe" ) );
				Field<Button>( panel, "btnTestUser" ).PerformClick();
				Assert.Equal( HidingInfoArea.DisplayStatus.Expanded, banner.CurrentDisplayStatus );
				Assert.Equal( new[] {
					string.Format( Strings.GetString( "EditUserAccount.TestSucceeded" ), "vm\\webuser" ),
					string.Format( Strings.GetString( "EditUserAccount.TestFailed" ), "vm\\webuser" ) }, dialogs.Messages );
			}
		}
	}
}
