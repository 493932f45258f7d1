using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Act.UI;
using Microsoft.Win32;
using MibeNo;
using Xunit;

namespace MibeNo.Tests
{
	/// <summary>
	/// Does the host's part for one test, as the start does: a fresh install folder from the start's
	/// data, the stand-ins pointed into it, the plug-in loaded and Admin logged on to Demo.
	/// </summary>
	public abstract class HostTest : IDisposable
	{
		protected static readonly string InstallPath = Path.Combine( Path.GetTempPath(), "mibeno-tests" );
		protected static readonly ResourceManager Strings = new ResourceManager( "MibeNo.Strings", typeof( AdminPanel ).Assembly );
		protected readonly ActApplication App = new ActApplication();

		protected HostTest()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			if( Directory.Exists( InstallPath ) )
				Directory.Delete( InstallPath, true );
			foreach( string file in Directory.GetFiles( Path.Combine( bin, "Install" ), "*", SearchOption.AllDirectories ) )
			{
				string target = InstallPath + file.Substring( Path.Combine( bin, "Install" ).Length );
				Directory.CreateDirectory( Path.GetDirectoryName( target ) );
				File.Copy( file, target );
			}
			File.Copy( Path.Combine( bin, "VerifyDBAccess.exe" ), Path.Combine( InstallPath, "VerifyDBAccess.exe" ) );
			File.Copy( Path.Combine( bin, "ActSdk.dll" ), Path.Combine( InstallPath, "ActSdk.dll" ) );
			using( RegistryKey key = Registry.LocalMachine.CreateSubKey( "SOFTWARE\\ACT\\Install" ) )
				key.SetValue( "InstallPath", InstallPath );
			Registry.LocalMachine.DeleteSubKeyTree( "SOFTWARE\\AspNetProcess", false );
			Environment.SetEnvironmentVariable( "ACT_HOST_DATA", Path.Combine( InstallPath, "hostdata.xml" ) );
			Environment.SetEnvironmentVariable( "IIS_METABASE", Path.Combine( InstallPath, "metabase.xml" ) );
			if( !Environment.GetEnvironmentVariable( "PATH" ).StartsWith( InstallPath ) )
				Environment.SetEnvironmentVariable( "PATH", InstallPath + ":" + Environment.GetEnvironmentVariable( "PATH" ) );
			AppDomain.CurrentDomain.SetData( ".appPath", InstallPath + "/" );
			AppDomain.CurrentDomain.SetData( ".appVPath", "/" );
			AppDomain.CurrentDomain.SetData( ".:!MonoAspNetHostedApp!:.", "yes" );
			new AdminPlugin().OnLoad( App );
			App.LogOn( "Admin", "admin", "localhost", "Demo" );
		}

		public virtual void Dispose()
		{
			foreach( Form form in Application.OpenForms.Cast<Form>().ToArray() )
				form.Dispose();
		}

		protected static T Field<T>( object owner, string name )
		{
			return (T)owner.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance ).GetValue( owner );
		}

		/// <summary>
		/// Opens the panel as the plug-in's panel command does, but modeless, so the test can
		/// work it.
		/// </summary>
		protected AdminPanel OpenPanel()
		{
			AdminPanel panel = new AdminPanel( App, InstallPath );
			panel.Show();
			Application.DoEvents();
			return panel;
		}

		/// <summary>
		/// Opens the panel on its database tab, as after the web server and account were set up,
		/// and waits for the web sites and directories to load.
		/// </summary>
		protected AdminPanel OpenDatabaseTab()
		{
			SetPreference( AdminPlugin.Pref_ValidPages, "True\tTrue\tFalse\t" );
			AdminPanel panel = OpenPanel();
			Field<TabControl>( panel, "tabControl1" ).SelectedIndex = 2;
			WaitFor( () => Field<ListBox>( panel, "lbVirtDir" ).Items.Count > 0 );
			return panel;
		}

		/// <summary>
		/// Publishes databases (name, valid) in APFW as an earlier panel would have.
		/// </summary>
		protected static void WriteAdminXml( params string[] databases )
		{
			string xml = "<VirtualDirectoryStore><virtualDirectory name=\"APFW\">";
			for( int i = 0; i < databases.Length; i += 2 )
				xml += "<database dbName=\"" + databases[ i ] + "\" dbHost=\"localhost\" valid=\"" + databases[ i + 1 ] + "\" />";
			File.WriteAllText( Path.Combine( InstallPath, "PadFiles", "Admin.xml" ), xml + "</virtualDirectory></VirtualDirectoryStore>" );
		}

		protected static string[] Rows( AdminPanel panel )
		{
			return Field<ListBox>( panel, "lbDatabases" ).Items.Cast<System.Data.DataRowView>().Select( row => row[ "dbName" ] + " " + row[ "valid" ] ).ToArray();
		}

		protected static Dialogs LogOnAs( Dialogs dialogs, string user, string password )
		{
			return dialogs.Answer<LogonForm>( form =>
			{
				Field<TextBox>( form, "txtUserName" ).Text = user;
				Field<TextBox>( form, "txtPassword" ).Text = password;
				form.DialogResult = DialogResult.OK;
			} );
		}

		protected void SetPreference( string name, string value )
		{
			App.ActFramework.Preferences.UserPreferences.SetStringValue( name, value );
		}

		protected string Log
		{
			get { return File.ReadAllText( Path.Combine( InstallPath, "AdminPanel.log" ) ); }
		}

		/// <summary>
		/// Pumps the window messages until the condition holds.
		/// </summary>
		protected static void WaitFor( Func<bool> condition )
		{
			DateTime end = DateTime.Now.AddSeconds( 30 );
			while( !condition() )
			{
				Assert.True( DateTime.Now < end, "timed out" );
				Application.DoEvents();
				System.Threading.Thread.Sleep( 10 );
			}
		}
	}

	/// <summary>
	/// Answers, in order, the modal dialogs that the test's next steps open: each answer waits for
	/// a dialog of its kind and acts on it once the message loop runs again. Message box texts are
	/// collected. A dialog that no answer fits is cancelled after a while, and fails the test.
	/// </summary>
	public class Dialogs : IDisposable
	{
		private readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> answers = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
		private readonly HashSet<Form> answered = new HashSet<Form>();
		private readonly Timer timer = new Timer();
		private readonly List<string> unexpected = new List<string>();
		private DateTime lastProgress = DateTime.Now;
		public readonly List<string> Messages = new List<string>();

		public Dialogs()
		{
			timer.Interval = 50;
			timer.Tick += Tick;
			timer.Start();
		}

		public Dialogs Message( DialogResult result = DialogResult.OK )
		{
			return Answer<Form>( form => form.GetType().Name == "MessageBoxForm", form =>
			{
				Messages.Add( (string)form.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form ) );
				form.DialogResult = result;
			} );
		}

		public Dialogs Answer<T>( Action<T> act ) where T : Form
		{
			return Answer<T>( form => true, act );
		}

		public Dialogs Answer<T>( Func<T, bool> fits, Action<T> act ) where T : Form
		{
			answers.Enqueue( new KeyValuePair<Func<Form, bool>, Action<Form>>( form => form is T && fits( (T)form ), form => act( (T)form ) ) );
			return this;
		}

		public Dialogs Press<T>( string button ) where T : Form
		{
			return Answer<T>( form => ( (Button)form.GetType().GetField( button, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form ) ).PerformClick() );
		}

		/// <summary>
		/// Picks the file in the open-file dialog of the form that owns it.
		/// </summary>
		public Dialogs File( FileDialog dialog, string path )
		{
			return Answer<Form>( form => form == typeof( FileDialog ).GetField( "form", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( dialog ), form =>
			{
				( (ComboBox)typeof( FileDialog ).GetField( "fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( dialog ) ).Text = path;
				( (Button)typeof( FileDialog ).GetField( "openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( dialog ) ).PerformClick();
			} );
		}

		private void Tick( object sender, EventArgs e )
		{
			// A dialog such as the open-file dialog is shown again by the same form.
			answered.RemoveWhere( form => !form.Visible );
			Form top = Application.OpenForms.Cast<Form>().LastOrDefault( form => form.Modal && form.Visible && !answered.Contains( form ) );
			if( top == null )
				return;
			if( answers.Count > 0 && answers.Peek().Key( top ) )
			{
				answered.Add( top );
				Action<Form> act = answers.Dequeue().Value;
				lastProgress = DateTime.Now;
				top.BeginInvoke( new MethodInvoker( () => act( top ) ) );
			}
			else if( DateTime.Now - lastProgress > TimeSpan.FromSeconds( 20 ) )
			{
				FieldInfo text = top.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance );
				unexpected.Add( top.GetType().Name + " " + ( text == null ? top.Text : text.GetValue( top ) ) );
				answered.Add( top );
				top.DialogResult = DialogResult.Cancel;
			}
		}

		public void Dispose()
		{
			timer.Dispose();
			Assert.Empty( unexpected );
			Assert.Empty( answers );
		}
	}
}
