/*
 * Builds a fixed dialog that asks for a user name and password for one database on one host, with
 * every visible text taken from the assembly's string resources. It also declares logon result
 * codes and a Unicode, sequential version-info structure for native calls.
 */
using System.Windows.Forms;
using Act.Data;
using System.Runtime.InteropServices;
using System.Resources;
using System.Security.Principal;

namespace MibeNo
{
	/// <summary>
	/// Asks for the user name and password to log on to one database.
	/// </summary>
	public class LogonForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Field initializers run before the constructor body, so this is ready when
		/// InitializeComponent reads labels from it.
		/// </summary>
		private ResourceManager resMan = new ResourceManager( "MibeNo.Strings", typeof( LogonForm ).Assembly );
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public LogonForm( string host, string database, string userName )
		{
			InitializeComponent();
			// The resource text gets the database as {0} and the host as {1}.
			lblInstructions.Text = string.Format( resMan.GetString( "LogonForm.Instructions" ), database, host );
			txtUserName.Text = userName;
		}

		/// <summary>
		/// Both properties read the boxes' current text, so they return what was typed when the
		/// dialog closed, whichever button closed it.
		/// </summary>
		public string UserName
		{
			get { return txtUserName.Text; }
		}

		public string Password
		{
			get { return txtPassword.Text; }
		}

		private void InitializeComponent()
		{
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblUserName = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblInstructions.Location = new System.Drawing.Point( 12, 12 );
			this.lblInstructions.Size = new System.Drawing.Size( 316, 32 );
			this.lblUserName.Location = new System.Drawing.Point( 12, 54 );
			this.lblUserName.Size = new System.Drawing.Size( 90, 20 );
			this.lblUserName.Text = resMan.GetString( "Label.UserName" );
			this.txtUserName.Location = new System.Drawing.Point( 108, 52 );
			this.txtUserName.Size = new System.Drawing.Size( 220, 20 );
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.TabIndex = 0;
			this.lblPassword.Location = new System.Drawing.Point( 12, 84 );
			this.lblPassword.Size = new System.Drawing.Size( 90, 20 );
			this.lblPassword.Text = resMan.GetString( "Label.Password" );
			this.txtPassword.Location = new System.Drawing.Point( 108, 82 );
			this.txtPassword.Size = new System.Drawing.Size( 220, 20 );
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.TabIndex = 1;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point( 166, 118 );
			this.btnOK.Size = new System.Drawing.Size( 78, 26 );
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = resMan.GetString( "Button.OK" );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 250, 118 );
			this.btnCancel.Size = new System.Drawing.Size( 78, 26 );
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = resMan.GetString( "Button.Cancel" );
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 340, 156 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.lblInstructions, this.lblUserName, this.txtUserName, this.lblPassword, this.txtPassword, this.btnOK, this.btnCancel } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = resMan.GetString( "LogonForm.Title" );
			this.ResumeLayout( false );
		}
	}

    public enum LogonResult
    {
        Success,
        InvalidLogon,
        MissingDatabase,
        WrongVersion,
        NotAnAdmin,
        Unknown,
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OSVERSIONINFOEX
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
