/*
 * A fixed confirm dialog: OK and Cancel close it with their DialogResult. OK with the box ticked
 * first sets the host's Pref_Show_Remove_Dlg user preference to false.
 */
using System.Resources;

namespace MibeNo
{
	/// <summary>
	/// Asks whether to remove the selected database from the web; OK with "don't ask again"
	/// checked stops the question for later removals.
	/// </summary>
	public class RemoveDB : System.Windows.Forms.Form
	{
		private Act.UI.ActApplication actApp;
		private ResourceManager resMan = new ResourceManager( "MibeNo.Strings", typeof( RemoveDB ).Assembly );
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.CheckBox chkDontAsk;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public RemoveDB( Act.UI.ActApplication app )
		{
			InitializeComponent();
			actApp = app;
		}

		private void btnOK_Click( object sender, System.EventArgs e )
		{
			if( chkDontAsk.Checked )
			{
				// Leaving the box unticked keeps the preference as it is, and Cancel never changes
				// it.
				actApp.ActFramework.Preferences.UserPreferences.SetBoolValue( AdminPlugin.Pref_Show_Remove_Dlg, false );
			}
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.chkDontAsk = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblMessage.Location = new System.Drawing.Point( 12, 12 );
			this.lblMessage.Size = new System.Drawing.Size( 316, 48 );
			this.lblMessage.Text = resMan.GetString( "RemoveDB.Message" );
			this.chkDontAsk.Location = new System.Drawing.Point( 12, 66 );
			this.chkDontAsk.Size = new System.Drawing.Size( 316, 20 );
			this.chkDontAsk.Name = "chkDontAsk";
			this.chkDontAsk.TabIndex = 0;
			this.chkDontAsk.Text = resMan.GetString( "RemoveDB.DontAsk" );
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point( 166, 96 );
			this.btnOK.Size = new System.Drawing.Size( 78, 26 );
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = resMan.GetString( "Button.OK" );
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 250, 96 );
			this.btnCancel.Size = new System.Drawing.Size( 78, 26 );
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = resMan.GetString( "Button.Cancel" );
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 340, 134 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.lblMessage, this.chkDontAsk, this.btnOK, this.btnCancel } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = resMan.GetString( "RemoveDB.Title" );
			this.ResumeLayout( false );
		}
	}
}
