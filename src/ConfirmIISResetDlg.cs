/*
 * A fixed modal dialog whose Yes and No buttons close it with DialogResult.Yes or No; Enter
 * chooses Yes, Escape chooses No, and all texts come from the MibeNo.Strings resources.
 */
using System.Resources;

namespace MibeNo
{
	/// <summary>
	/// Asks whether to restart the web server now, so that it sees a newly published database.
	/// </summary>
	public class ConfirmIISResetDlg : System.Windows.Forms.Form
	{
		private ResourceManager resMan = new ResourceManager( "MibeNo.Strings", typeof( ConfirmIISResetDlg ).Assembly );
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;

		public ConfirmIISResetDlg()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblMessage.Location = new System.Drawing.Point( 12, 12 );
			this.lblMessage.Size = new System.Drawing.Size( 316, 48 );
			this.lblMessage.Text = resMan.GetString( "ConfirmIISReset.Message" );
			this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnYes.Location = new System.Drawing.Point( 166, 70 );
			this.btnYes.Size = new System.Drawing.Size( 78, 26 );
			this.btnYes.TabIndex = 0;
			this.btnYes.Text = resMan.GetString( "Button.Yes" );
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnNo.Location = new System.Drawing.Point( 250, 70 );
			this.btnNo.Size = new System.Drawing.Size( 78, 26 );
			this.btnNo.TabIndex = 1;
			this.btnNo.Text = resMan.GetString( "Button.No" );
			this.AcceptButton = this.btnYes;
			this.CancelButton = this.btnNo;
			this.ClientSize = new System.Drawing.Size( 340, 108 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.lblMessage, this.btnYes, this.btnNo } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = resMan.GetString( "ConfirmIISReset.Title" );
			this.ResumeLayout( false );
		}
	}
}
