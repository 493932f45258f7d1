/*
 * Checks a name and password by logging a second framework on to the database on a background
 * thread, while a modal wait dialog blocks the panel. The worker stores any exception in
 * logonError and asks the panel, through Invoke, to close the dialog. Validate then maps the error
 * or the user's role to a LogonResult, logs off and shows any failure.
 */
using System;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Act.Data;
using Act.Framework;

namespace MibeNo
{
	/// <summary>
	/// Logs on to a database with a name and password the administrator enters, to check that they
	/// may publish, test or remove it.
	/// </summary>
	public class UserValidator
	{
		private ActFramework actFramework;
		private AdminPanel panel;
		private ResourceManager resMan = new ResourceManager( "MibeNo.Strings", typeof( UserValidator ).Assembly );
		private Form waitDialog;
		private ActFramework framework;
		/// <summary>
		/// Set on the worker thread and read after the wait dialog closes; it is null when LogOn
		/// threw nothing.
		/// </summary>
		private Exception logonError;

		public UserValidator( ActFramework actFramework, AdminPanel panel )
		{
			this.actFramework = actFramework;
			this.panel = panel;
		}

		/// <summary>
		/// Cancel counts as an invalid logon. Every failure but that is shown over the panel.
		/// </summary>
		public LogonResult Validate( bool requireAdmin, string host, string database, out string username, out string password )
		{
			// Both stay null unless the result is Success.
			username = null;
			password = null;
			LogonForm form = new LogonForm( host, database, actFramework.CurrentUser.Name );
			if( form.ShowDialog( panel ) != DialogResult.OK )
			{
				return LogonResult.InvalidLogon;
			}

			string user = form.UserName;
			string pwd = form.Password;
			framework = new ActFramework();
			logonError = null;
			waitDialog = CreateWaitDialog( database );
			// The logon starts once the wait dialog shows, so its close cannot come first.
			waitDialog.Shown += delegate
			{
				// Uses the locals user and pwd, so the worker gets this call's values.
				Thread worker = new Thread( delegate() { LogOn( user, pwd, host, database ); } );
				worker.IsBackground = true;
				worker.Start();
			};
			// Returns when the wait dialog closes; the worker asks for that only after its logon
			// attempt has ended.
			waitDialog.ShowDialog( panel );

			LogonResult result;
			string message;
			// Known exception types are checked first. Any other error, or a missing logon, gives
			// Unknown, so the role is read only on a logged-on framework.
			if( logonError is InvalidLogonException )
			{
				result = LogonResult.InvalidLogon;
				message = string.Format( resMan.GetString( "Logon.InvalidLogon" ), database );
			}
			else if( logonError is DatabaseNotFoundException )
			{
				result = LogonResult.MissingDatabase;
				message = string.Format( resMan.GetString( "Logon.MissingDatabase" ), database, host );
			}
			else if( logonError is DatabaseVersionException )
			{
				result = LogonResult.WrongVersion;
				message = string.Format( resMan.GetString( "Logon.WrongVersion" ), database );
			}
			else if( logonError != null || !framework.IsLoggedOn )
			{
				result = LogonResult.Unknown;
				// When there is no exception but also no logon, the detail argument is empty.
				message = string.Format( resMan.GetString( "Logon.Unknown" ), database, logonError == null ? "" : logonError.Message );
			}
			else if( requireAdmin && framework.CurrentUser.Role != framework.Roles.Role_Administrator )
			{
				result = LogonResult.NotAnAdmin;
				message = string.Format( resMan.GetString( "Logon.NotAnAdmin" ), database );
			}
			else
			{
				result = LogonResult.Success;
				message = null;
				username = user;
				password = pwd;
			}

			// Runs on every path, success included, so the test logon never stays open.
			if( framework.IsLoggedOn )
			{
				framework.LogOff();
			}
			if( message != null )
			{
				MessageBox.Show( panel, message, resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			return result;
		}

		public void CloseWaitDialog()
		{
			waitDialog.Close();
		}

		private void LogOn( string username, string password, string host, string database )
		{
			try
			{
				framework.LogOn( username, password, host, database );
			}
			catch( Exception exc )
			{
				logonError = exc;
			}
			// Runs whether or not LogOn threw, so the wait dialog is always asked to close; Invoke
			// carries the call to the panel's UI thread.
			panel.Invoke( new AdminPanel.CloseWaitDialog( panel.CloseWaitDlg ), this );
		}

		private Form CreateWaitDialog( string database )
		{
			Form dialog = new Form();
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			label.Text = string.Format( resMan.GetString( "Logon.Wait" ), database );
			dialog.Controls.Add( label );
			dialog.ClientSize = new System.Drawing.Size( 300, 70 );
			dialog.ControlBox = false;
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialog.ShowInTaskbar = false;
			dialog.StartPosition = FormStartPosition.CenterParent;
			dialog.Text = resMan.GetString( "AppName" );
			return dialog;
		}
	}
}
