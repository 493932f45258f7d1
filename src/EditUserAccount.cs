/*
 * Collects an account in a fixed dialog, stores it through RegistryEncryption and then checks it
 * by running the verifier as that account. The constructor fills the controls from its arguments,
 * which also seed the fields that TestUser reads. OK writes one log entry covering the store, the
 * registry rights and the preferences. It then tests the account and closes the dialog with OK
 * only when both storing and the test succeed.
 */
using System;
using System.Resources;
using System.Security.AccessControl;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MibeNo
{
	/// <summary>
	/// Sets the Windows account the web app runs as: stores it where the web app reads it, lets
	/// the ASP.NET account read it, and tests it.
	/// </summary>
	public class EditUserAccount : System.Windows.Forms.Form
	{
		private Act.Framework.ActFramework actFramework;
		private string installPath;
		private string domain;
		private string userName;
		private string password;
		private string aspnetAccountName;
		private AdminLogger.Logger log;
		private ResourceManager resMan = new ResourceManager( "MibeNo.Strings", typeof( EditUserAccount ).Assembly );
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.ComboBox cbDomain;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public EditUserAccount( Act.Framework.ActFramework framework, string installPath, string domain, string userName, string password, string aspnetAccountName, AdminLogger.Logger log )
		{
			InitializeComponent();
			actFramework = framework;
			this.installPath = installPath;
			this.domain = domain;
			this.userName = userName;
			this.password = password;
			this.aspnetAccountName = aspnetAccountName;
			this.log = log;

			// The list offers the machine name and, when it differs, the logon domain; the combo
			// box still accepts typed text.
			cbDomain.Items.Add( Environment.MachineName );
			if( Environment.UserDomainName != Environment.MachineName )
			{
				cbDomain.Items.Add( Environment.UserDomainName );
			}
			cbDomain.Text = domain;
			txtUserName.Text = userName;
			txtPassword.Text = password;
		}

		/// <summary>
		/// Starts the verifier as the account on the install folder and shows the answer.
		/// </summary>
		public bool TestUser( IWin32Window owner )
		{
			bool success = RunCommandShellAs.RunVerifier( installPath, domain, userName, password, new string[] { installPath }, 1, log );
			// Built from the fields, not the controls, so it names the account last stored or the
			// one passed to the constructor.
			string account = domain + "\\" + userName;
			if( success )
			{
				MessageBox.Show( owner, string.Format( resMan.GetString( "EditUserAccount.TestSucceeded" ), account ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Information );
			}
			else
			{
				MessageBox.Show( owner, string.Format( resMan.GetString( "EditUserAccount.TestFailed" ), account ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			return success;
		}

		private void btnOK_Click( object sender, System.EventArgs e )
		{
			log.StartEntry( "EditUserAccount" );
			// An empty user name short-circuits the store call, so nothing is written and the
			// failure branch runs.
			bool stored = txtUserName.Text.Length > 0 && RegistryEncryption.SetImpersonatingUserAndPassword( cbDomain.Text, txtUserName.Text, txtPassword.Text );
			if( stored )
			{
				// The fields change only after a successful store, so a failed OK leaves the
				// earlier account in place.
				domain = cbDomain.Text;
				userName = txtUserName.Text;
				password = txtPassword.Text;
				log.AddLog( "Account stored: " + domain + "\\" + userName );
				GrantReadAccess();
				actFramework.Preferences.UserPreferences.SetBoolValue( AdminPlugin.Pref_Is_User_Set, true );
				actFramework.Preferences.UserPreferences.SetStringValue( AdminPlugin.Pref_User_Domain, domain );
				actFramework.Preferences.UserPreferences.SetStringValue( AdminPlugin.Pref_User_Name, userName );
			}
			else
			{
				log.AddLog( "Account not stored." );
				MessageBox.Show( this, resMan.GetString( "EditUserAccount.CantStore" ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			// Closed before the test, so the verifier's own log entry sits beside this one rather
			// than inside it.
			log.EndEntry();
			// Setting DialogResult closes the modal dialog; a failed store and a failed test both
			// give No.
			DialogResult = stored && TestUser( this ) ? DialogResult.OK : DialogResult.No;
		}

		/// <summary>
		/// Lets the ASP.NET account read the stored account. A platform without registry rights
		/// refuses it, and that is logged.
		/// </summary>
		private void GrantReadAccess()
		{
			try
			{
				// A missing key gives null here, and the exception that follows is caught and
				// logged like any other.
				using( RegistryKey key = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\AspNetProcess\\ASPNET_SETREG", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ReadKey | RegistryRights.ChangePermissions ) )
				{
					RegistrySecurity security = key.GetAccessControl();
					// Adds an Allow rule for read rights to the key's existing access list.
					security.AddAccessRule( new RegistryAccessRule( aspnetAccountName, RegistryRights.ReadKey, AccessControlType.Allow ) );
					key.SetAccessControl( security );
				}
			}
			catch( Exception exc )
			{
				// The failure is only logged; btnOK_Click still saves the preferences and tests
				// the account.
				log.StartEntry( "RegistryRightsError" );
				log.AddLog( exc.Message, "Message" );
				log.EndEntry();
			}
		}

		private void InitializeComponent()
		{
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblDomain = new System.Windows.Forms.Label();
			this.cbDomain = new System.Windows.Forms.ComboBox();
			this.lblUserName = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblInstructions.Location = new System.Drawing.Point( 12, 12 );
			this.lblInstructions.Size = new System.Drawing.Size( 336, 32 );
			this.lblInstructions.Text = resMan.GetString( "EditUserAccount.Instructions" );
			this.lblDomain.Location = new System.Drawing.Point( 12, 54 );
			this.lblDomain.Size = new System.Drawing.Size( 90, 20 );
			this.lblDomain.Text = resMan.GetString( "Label.Domain" );
			this.cbDomain.Location = new System.Drawing.Point( 108, 52 );
			this.cbDomain.Size = new System.Drawing.Size( 240, 21 );
			this.cbDomain.Name = "cbDomain";
			this.cbDomain.TabIndex = 0;
			this.lblUserName.Location = new System.Drawing.Point( 12, 84 );
			this.lblUserName.Size = new System.Drawing.Size( 90, 20 );
			this.lblUserName.Text = resMan.GetString( "Label.UserName" );
			this.txtUserName.Location = new System.Drawing.Point( 108, 82 );
			this.txtUserName.Size = new System.Drawing.Size( 240, 20 );
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.TabIndex = 1;
			this.lblPassword.Location = new System.Drawing.Point( 12, 114 );
			this.lblPassword.Size = new System.Drawing.Size( 90, 20 );
			this.lblPassword.Text = resMan.GetString( "Label.Password" );
			this.txtPassword.Location = new System.Drawing.Point( 108, 112 );
			this.txtPassword.Size = new System.Drawing.Size( 240, 20 );
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.TabIndex = 2;
			this.btnOK.Location = new System.Drawing.Point( 186, 148 );
			this.btnOK.Size = new System.Drawing.Size( 78, 26 );
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = resMan.GetString( "Button.OK" );
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 270, 148 );
			this.btnCancel.Size = new System.Drawing.Size( 78, 26 );
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = resMan.GetString( "Button.Cancel" );
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 360, 186 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.lblInstructions, this.lblDomain, this.cbDomain, this.lblUserName, this.txtUserName, this.lblPassword, this.txtPassword, this.btnOK, this.btnCancel } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = resMan.GetString( "EditUserAccount.Title" );
			this.ResumeLayout( false );
		}
	}
}
