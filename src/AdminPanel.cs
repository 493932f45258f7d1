/*
 * Runs a four-tab admin dialog that checks the local web server, sets the Windows account the site
 * runs as, attaches databases to virtual directories and sets the site's session timeout. Each of
 * the first three tabs records a pass or fail in validPages, which Load reads from and Closing
 * writes to user preferences. ShowBannerMessage and HideBannerMessage flip those flags and lock or
 * unlock the later tabs, and a disabled tab can't be opened unless Shift is held. Opening the
 * database tab starts a WebSiteFinder whose callbacks, LoadServers and LoadDirectories, fill the
 * lists and load Admin.xml into a DataSet that the database list binds to; WriteXML saves that
 * DataSet back before server changes, site tests and closing. Adding or testing a database
 * validates a logon, grants the Windows account folder rights and runs a verification as that
 * account.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Diagnostics;
using Act.Framework;
using Act.Framework.Licensing;
using Act.Shared.Windows.Forms;
using Act.Shared.Licensing;
using AFWADMINAIDLib;
using Microsoft.Win32;
using AdminLogger;
using Act.Data;
using System.Security.AccessControl;

namespace MibeNo
{
	/// <summary>
	/// Tab indexes follow the order in InitializeComponent: 0 web server test, 1 user account, 2
	/// databases, 3 session options. validPages and the Banner_Page resource keys use the same
	/// numbering for the first three tabs.
	/// </summary>
	public class AdminPanel : System.Windows.Forms.Form
	{
		private Act.UI.ActApplication actApp;
		/// <summary>
		/// Folder the plugin is installed in; passed to the logger, WebSiteFinder, EditUserAccount
		/// and the database verification, and the base of the Admin.xml path that GetVirtualDirName
		/// reads.
		/// </summary>
		private string installPath;
		/// <summary>
		/// Set once server discovery has been started for the database tab, so later visits to the
		/// tab only re-enable it instead of searching again.
		/// </summary>
		private bool databasePageSetup;
		/// <summary>
		/// Path of the virtual directories found for the selected server; Admin.xml lives in a
		/// PadFiles folder under its parent. Stays null until LoadDirectories finds at least one
		/// directory.
		/// </summary>
		private string virtualDirectoryPath;
		/// <summary>
		/// Admin.xml as loaded by ReadAdminXml: Tables[0] holds virtualDirectory rows and
		/// Tables[1], present only once the file holds a database element, holds database rows
		/// linked to their parent. Null while a server's directories are loading, which WriteXML
		/// treats as nothing to save.
		/// </summary>
		private DataSet dataset;
		private System.Resources.ResourceManager resMan;
		private ACTHelpProvider actHelpProvider;
		/// <summary>
		/// Keeps LoadDirectories from running SetupPrintFolder more than once per dialog.
		/// </summary>
		private bool printDirSetup;
		/// <summary>
		/// Account name reported by the web service during the web server test; handed to
		/// EditUserAccount and saved to preferences on closing.
		/// </summary>
		private string aspnetAccountName;
		/// <summary>
		/// Text of the banner now shown, or empty when none. Restored from preferences, so a failed
		/// step still shows its banner when the dialog is opened again.
		/// </summary>
		private string errorMessage;
		/// <summary>
		/// Pass or fail for tabs 0 to 2, indexed by tab number.
		/// </summary>
		private bool[] validPages;
		/// <summary>
		/// True while Shift is held on the tab strip; lets a tab change open a disabled page.
		/// </summary>
		private bool shiftKeyIsDown;
		/// <summary>
		/// Shared with the dialogs this form creates; replaced by a new logger in each AdminPanel
		/// constructor and closed by the Close button.
		/// </summary>
		public static AdminLogger.Logger log = null;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TabPage userAccountPage;
		private System.Windows.Forms.TabPage databasePage;
		private System.Windows.Forms.Label userAccountInstructions;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.ComboBox cbDomain;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.ComboBox cbVirtualServers;
		private System.Windows.Forms.Label lblVirtualServer;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label lblVirtWait;
		private System.Windows.Forms.ListBox lbVirtDir;
		private System.Windows.Forms.Label lblVirtualDirectories;
		private System.Windows.Forms.Label lblDatabases;
		private System.Windows.Forms.Label noDatabaseMessage;
		private System.Windows.Forms.ListBox lbDatabases;
		private System.Windows.Forms.Label lblHostHeader;
		private System.Windows.Forms.Label lblDatabaseHeader;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.TabPage webServerPage;
		private System.Windows.Forms.Label lblMainMessage;
		private System.Windows.Forms.Label lblInstructions;
		private System.Windows.Forms.Button btnTestWebServer;
		private Act.Shared.Windows.Forms.HidingInfoArea errorInfoArea;
		private System.Windows.Forms.Button btnTestUser;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label lblSecondaryMessage;
		private System.Windows.Forms.Button btnTestDB;
		private System.Windows.Forms.ToolTip databaseErrorToolTip;
		private System.Windows.Forms.TabPage optionsPage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbSessionTimeout;
		private System.Windows.Forms.Button btnApply;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Site folder used by SetupPrintFolder. It is not assigned in this class, and while it is
		/// empty no print folder is set up.
		/// </summary>
		public static string WebSitePath = "";

		/// <summary>
		/// Callback types handed to WebSiteFinder. Server and directory lists arrive through the
		/// first two, and LoadServers and LoadDirectories use the CallBack pair to re-run
		/// themselves on the UI thread.
		/// </summary>
		public delegate void LoadVirtualServers( ServerListItem[] servers );
		public delegate void LoadVirtualDirectories( string path, string[] directories );
		public delegate void CloseWaitDialog( UserValidator validator );
		public delegate void LoadServersCallBack( ServerListItem[] servers );
		public delegate void LoadDirectoriesCallBack( string path, string[] directories );

		public AdminPanel( Act.UI.ActApplication app, string path )
		{
			InitializeComponent();

			actApp = app;
			installPath = path;
			databasePageSetup = false;
			// Restores the banner text from the last session; AdminPanel_Load shows it, or
			// collapses the banner area when it is empty.
			this.errorMessage= actApp.ActFramework.Preferences.UserPreferences.GetStringValue( AdminPlugin.Pref_ErrorMessage, "" );
			resMan = new System.Resources.ResourceManager("MibeNo.Strings",
				Assembly.GetExecutingAssembly());
			// Subscribed before Load runs, so the SelectedIndex assignments in AdminPanel_Load
			// pass through the page gating and can start server discovery when the database tab is
			// restored.
			this.tabControl1.SelectedIndexChanged += new EventHandler(tabControl1_SelectedIndexChanged);
			actHelpProvider = Act.UI.Help.UIHelpManager.GetHelpProvider(this,"50");

			// The static log is replaced here, so every handler of this dialog writes to a logger
			// rooted in the install folder.
			log = new AdminLogger.Logger( installPath );
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdminPanel));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.webServerPage = new System.Windows.Forms.TabPage();
			this.lblSecondaryMessage = new System.Windows.Forms.Label();
			this.btnTestWebServer = new System.Windows.Forms.Button();
			this.lblInstructions = new System.Windows.Forms.Label();
			this.lblMainMessage = new System.Windows.Forms.Label();
			this.userAccountPage = new System.Windows.Forms.TabPage();
			this.btnTestUser = new System.Windows.Forms.Button();
			this.btnEdit = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.lblUserName = new System.Windows.Forms.Label();
			this.cbDomain = new System.Windows.Forms.ComboBox();
			this.lblDomain = new System.Windows.Forms.Label();
			this.userAccountInstructions = new System.Windows.Forms.Label();
			this.databasePage = new System.Windows.Forms.TabPage();
			this.btnTestDB = new System.Windows.Forms.Button();
			this.btnTest = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.noDatabaseMessage = new System.Windows.Forms.Label();
			this.lbDatabases = new System.Windows.Forms.ListBox();
			this.lblHostHeader = new System.Windows.Forms.Label();
			this.lblDatabaseHeader = new System.Windows.Forms.Label();
			this.lblVirtWait = new System.Windows.Forms.Label();
			this.lbVirtDir = new System.Windows.Forms.ListBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lblVirtualDirectories = new System.Windows.Forms.Label();
			this.cbVirtualServers = new System.Windows.Forms.ComboBox();
			this.lblVirtualServer = new System.Windows.Forms.Label();
			this.lblDatabases = new System.Windows.Forms.Label();
			this.optionsPage = new System.Windows.Forms.TabPage();
			this.btnApply = new System.Windows.Forms.Button();
			this.cbSessionTimeout = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.errorInfoArea = new Act.Shared.Windows.Forms.HidingInfoArea();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.databaseErrorToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tabControl1.SuspendLayout();
			this.webServerPage.SuspendLayout();
			this.userAccountPage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.databasePage.SuspendLayout();
			this.optionsPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.webServerPage);
			this.tabControl1.Controls.Add(this.userAccountPage);
			this.tabControl1.Controls.Add(this.databasePage);
			this.tabControl1.Controls.Add(this.optionsPage);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// webServerPage
			// 
			this.webServerPage.Controls.Add(this.lblSecondaryMessage);
			this.webServerPage.Controls.Add(this.btnTestWebServer);
			this.webServerPage.Controls.Add(this.lblInstructions);
			this.webServerPage.Controls.Add(this.lblMainMessage);
			resources.ApplyResources(this.webServerPage, "webServerPage");
			this.webServerPage.Name = "webServerPage";
			// 
			// lblSecondaryMessage
			// 
			resources.ApplyResources(this.lblSecondaryMessage, "lblSecondaryMessage");
			this.lblSecondaryMessage.Name = "lblSecondaryMessage";
			// 
			// btnTestWebServer
			// 
			resources.ApplyResources(this.btnTestWebServer, "btnTestWebServer");
			this.btnTestWebServer.Name = "btnTestWebServer";
			this.btnTestWebServer.Click += new System.EventHandler(this.btnTestWebServer_Click);
			// 
			// lblInstructions
			// 
			resources.ApplyResources(this.lblInstructions, "lblInstructions");
			this.lblInstructions.Name = "lblInstructions";
			// 
			// lblMainMessage
			// 
			resources.ApplyResources(this.lblMainMessage, "lblMainMessage");
			this.lblMainMessage.Name = "lblMainMessage";
			// 
			// userAccountPage
			// 
			this.userAccountPage.Controls.Add(this.btnTestUser);
			this.userAccountPage.Controls.Add(this.btnEdit);
			this.userAccountPage.Controls.Add(this.groupBox1);
			this.userAccountPage.Controls.Add(this.userAccountInstructions);
			resources.ApplyResources(this.userAccountPage, "userAccountPage");
			this.userAccountPage.Name = "userAccountPage";
			// 
			// btnTestUser
			// 
			resources.ApplyResources(this.btnTestUser, "btnTestUser");
			this.btnTestUser.Name = "btnTestUser";
			this.btnTestUser.Click += new System.EventHandler(this.btnTestUser_Click);
			// 
			// btnEdit
			// 
			resources.ApplyResources(this.btnEdit, "btnEdit");
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.txtPassword);
			this.groupBox1.Controls.Add(this.lblPassword);
			this.groupBox1.Controls.Add(this.txtUserName);
			this.groupBox1.Controls.Add(this.lblUserName);
			this.groupBox1.Controls.Add(this.cbDomain);
			this.groupBox1.Controls.Add(this.lblDomain);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// txtPassword
			// 
			resources.ApplyResources(this.txtPassword, "txtPassword");
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.TabStop = false;
			// 
			// lblPassword
			// 
			resources.ApplyResources(this.lblPassword, "lblPassword");
			this.lblPassword.Name = "lblPassword";
			// 
			// txtUserName
			// 
			resources.ApplyResources(this.txtUserName, "txtUserName");
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.TabStop = false;
			// 
			// lblUserName
			// 
			resources.ApplyResources(this.lblUserName, "lblUserName");
			this.lblUserName.Name = "lblUserName";
			// 
			// cbDomain
			// 
			resources.ApplyResources(this.cbDomain, "cbDomain");
			this.cbDomain.Name = "cbDomain";
			this.cbDomain.TabStop = false;
			// 
			// lblDomain
			// 
			resources.ApplyResources(this.lblDomain, "lblDomain");
			this.lblDomain.Name = "lblDomain";
			// 
			// userAccountInstructions
			// 
			resources.ApplyResources(this.userAccountInstructions, "userAccountInstructions");
			this.userAccountInstructions.Name = "userAccountInstructions";
			// 
			// databasePage
			// 
			this.databasePage.Controls.Add(this.btnTestDB);
			this.databasePage.Controls.Add(this.btnTest);
			this.databasePage.Controls.Add(this.btnRemove);
			this.databasePage.Controls.Add(this.btnAdd);
			this.databasePage.Controls.Add(this.noDatabaseMessage);
			this.databasePage.Controls.Add(this.lbDatabases);
			this.databasePage.Controls.Add(this.lblHostHeader);
			this.databasePage.Controls.Add(this.lblDatabaseHeader);
			this.databasePage.Controls.Add(this.lblVirtWait);
			this.databasePage.Controls.Add(this.lbVirtDir);
			this.databasePage.Controls.Add(this.progressBar1);
			this.databasePage.Controls.Add(this.lblVirtualDirectories);
			this.databasePage.Controls.Add(this.cbVirtualServers);
			this.databasePage.Controls.Add(this.lblVirtualServer);
			this.databasePage.Controls.Add(this.lblDatabases);
			resources.ApplyResources(this.databasePage, "databasePage");
			this.databasePage.Name = "databasePage";
			// 
			// btnTestDB
			// 
			resources.ApplyResources(this.btnTestDB, "btnTestDB");
			this.btnTestDB.Name = "btnTestDB";
			this.btnTestDB.Click += new System.EventHandler(this.btnTestDB_Click);
			// 
			// btnTest
			// 
			resources.ApplyResources(this.btnTest, "btnTest");
			this.btnTest.Name = "btnTest";
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// btnRemove
			// 
			resources.ApplyResources(this.btnRemove, "btnRemove");
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnAdd
			// 
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// noDatabaseMessage
			// 
			this.noDatabaseMessage.BackColor = System.Drawing.SystemColors.Window;
			this.noDatabaseMessage.ForeColor = System.Drawing.SystemColors.GrayText;
			resources.ApplyResources(this.noDatabaseMessage, "noDatabaseMessage");
			this.noDatabaseMessage.Name = "noDatabaseMessage";
			// 
			// lbDatabases
			// 
			this.lbDatabases.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			resources.ApplyResources(this.lbDatabases, "lbDatabases");
			this.lbDatabases.Name = "lbDatabases";
			this.lbDatabases.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lbDatabases_DrawItem);
			this.lbDatabases.SelectedIndexChanged += new System.EventHandler(this.lbDatabases_SelectedIndexChanged);
			this.lbDatabases.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lbDatabases_MouseMove);
			// 
			// lblHostHeader
			// 
			this.lblHostHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblHostHeader.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.lblHostHeader, "lblHostHeader");
			this.lblHostHeader.Name = "lblHostHeader";
			// 
			// lblDatabaseHeader
			// 
			this.lblDatabaseHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblDatabaseHeader.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.lblDatabaseHeader, "lblDatabaseHeader");
			this.lblDatabaseHeader.Name = "lblDatabaseHeader";
			// 
			// lblVirtWait
			// 
			this.lblVirtWait.BackColor = System.Drawing.SystemColors.Info;
			resources.ApplyResources(this.lblVirtWait, "lblVirtWait");
			this.lblVirtWait.Name = "lblVirtWait";
			// 
			// lbVirtDir
			// 
			resources.ApplyResources(this.lbVirtDir, "lbVirtDir");
			this.lbVirtDir.Name = "lbVirtDir";
			this.lbVirtDir.Sorted = true;
			this.lbVirtDir.SelectedIndexChanged += new System.EventHandler(this.lbVirtDir_SelectedIndexChanged);
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// lblVirtualDirectories
			// 
			resources.ApplyResources(this.lblVirtualDirectories, "lblVirtualDirectories");
			this.lblVirtualDirectories.Name = "lblVirtualDirectories";
			// 
			// cbVirtualServers
			// 
			resources.ApplyResources(this.cbVirtualServers, "cbVirtualServers");
			this.cbVirtualServers.Name = "cbVirtualServers";
			this.cbVirtualServers.SelectedIndexChanged += new System.EventHandler(this.cbVirtualServers_SelectedIndexChanged);
			// 
			// lblVirtualServer
			// 
			resources.ApplyResources(this.lblVirtualServer, "lblVirtualServer");
			this.lblVirtualServer.Name = "lblVirtualServer";
			// 
			// lblDatabases
			// 
			resources.ApplyResources(this.lblDatabases, "lblDatabases");
			this.lblDatabases.Name = "lblDatabases";
			// 
			// optionsPage
			// 
			this.optionsPage.Controls.Add(this.btnApply);
			this.optionsPage.Controls.Add(this.cbSessionTimeout);
			this.optionsPage.Controls.Add(this.label2);
			this.optionsPage.Controls.Add(this.label1);
			resources.ApplyResources(this.optionsPage, "optionsPage");
			this.optionsPage.Name = "optionsPage";
			// 
			// btnApply
			// 
			resources.ApplyResources(this.btnApply, "btnApply");
			this.btnApply.Name = "btnApply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// cbSessionTimeout
			// 
			this.cbSessionTimeout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbSessionTimeout, "cbSessionTimeout");
			this.cbSessionTimeout.Name = "cbSessionTimeout";
			this.cbSessionTimeout.SelectedIndexChanged += new System.EventHandler(this.cbSessionTimeout_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Name = "btnClose";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// openFileDialog1
			// 
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// 
			// errorInfoArea
			// 
			resources.ApplyResources(this.errorInfoArea, "errorInfoArea");
			this.errorInfoArea.Name = "errorInfoArea";
			this.errorInfoArea.ShowInfoImage = true;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// AdminPanel
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.errorInfoArea);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdminPanel";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AdminPanel_Closing);
			this.Load += new System.EventHandler(this.AdminPanel_Load);
			this.tabControl1.ResumeLayout(false);
			this.webServerPage.ResumeLayout(false);
			this.userAccountPage.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.databasePage.ResumeLayout(false);
			this.optionsPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void AdminPanel_Load(object sender, System.EventArgs e)
		{
			// An empty stored message means no banner: the form shrinks by the banner area's
			// height so no blank strip is left.
			if(errorMessage == "")
			{
				Height -= this.errorInfoArea.Height;
				errorInfoArea.Hide();
			}
			else
			{
				errorInfoArea.ShowInfoArea( errorMessage );
			}

			validPages = new bool[3];
			// The stored form is each flag's ToString followed by a tab, so "True\tTrue\tFalse\t"
			// splits into four parts with an empty last one, and only the first three are parsed.
			// An empty or missing value counts as every page unchecked.
			string validPageString = actApp.ActFramework.Preferences.UserPreferences.GetStringValue( AdminPlugin.Pref_ValidPages, "" );
			if( validPageString != null &&  (validPageString.Length > 0) )
			{
				string[] pages = validPageString.Split( '\t' );
				for( int i = 0; i < 3; i++ )
				{
					validPages[i] = Boolean.Parse( pages[i] );
				}
			}
			else
			{
				for( int i = 0; i < 3; i++ )
				{
					validPages[i] = false;
				}
			}

			aspnetAccountName = actApp.ActFramework.Preferences.UserPreferences.GetStringValue( AdminPlugin.Pref_ASPNET_User, "" );

			string domain, username, password;
			// Credentials come from the registry. Without them Test User has nothing to check, so
			// its button stays off until Edit succeeds.
			if( RegistryEncryption.GetImpersonatingUserAndPassword( out domain, out username, out password ) )
			{
				this.cbDomain.Text = domain;
				this.txtUserName.Text = username;
				this.txtPassword.Text = password;
			}
			else
			{
				btnTestUser.Enabled = false;
			}

			// Activate the last viewed tab to make it convenient, but ONLY if the page is valid.
			int lastTab = actApp.ActFramework.Preferences.UserPreferences.GetIntValue( AdminPlugin.Pref_Last_Tab, 0 );
			// A failed web server test locks both later pages and forces the first tab. A failed
			// account step locks only the database tab and clamps the saved tab: a saved 2 or 3
			// opens tab 1, while 0 or 1 is kept.
			if( !validPages[0] )
			{
				this.databasePage.Enabled = false;
				this.userAccountPage.Enabled = false;
				this.tabControl1.SelectedIndex = 0;
			}
			else if( !validPages[1] )
			{
				this.databasePage.Enabled = false;

				if( lastTab < 2 )
				{
					this.tabControl1.SelectedIndex = lastTab;
				}
				else
				{
					this.tabControl1.SelectedIndex = 1;
				}
			}
			else
			{
				this.tabControl1.SelectedIndex = lastTab;
			}

			// Now add tab control event handler to catch shift key being down.
			tabControl1.KeyDown += new KeyEventHandler(tabControl1_KeyDown);
			tabControl1.KeyUp += new KeyEventHandler(tabControl1_KeyUp);

			// Fills the timeout choices; the options tab is enabled only if Admin.xml names a
			// virtual directory.
			LoadSessionTimeoutOptions();
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The dialog is seeded with the account shown on the page and the web service's
				// account name, and it shares the static log.
				EditUserAccount account = new EditUserAccount( actApp.ActFramework, installPath, cbDomain.Text, txtUserName.Text, txtPassword.Text, aspnetAccountName, log );
				DialogResult result = account.ShowDialog( this );
				string domain, username, password;
				// The fields are reloaded from the registry each time the dialog closes, not only
				// on OK, so they show whatever it left stored.
				if( RegistryEncryption.GetImpersonatingUserAndPassword( out domain, out username, out password ) )
				{
					this.cbDomain.Text = domain;
					this.txtUserName.Text = username;
					this.txtPassword.Text = password;
				}

				// No counts as a failed account step: the page 1 banner marks tab 1 invalid and
				// locks the database tab, while Test User stays on for a retry. OK counts only if
				// the credentials can be read back.
				if( result == DialogResult.No )
				{
					ShowBannerMessage( resMan.GetString( "Banner_Page1" ) );
					btnTestUser.Enabled = true;
				}
				else if( result == DialogResult.OK && RegistryEncryption.GetImpersonatingUserAndPassword( out domain, out username, out password ) )
				{
					HideBannerMessage();

					databasePage.Enabled = true;
					btnTestUser.Enabled = true;

					// Grants the newly set account rights on the site's Print\Temp folder.
					SetupPrintFolder();
				}
			}
			catch( Exception exc )
			{
				// Failures are only logged; the page keeps its previous state.
				log.StartEntry( "EditUserException" );
				log.AddLog( exc.Message );
				log.AddLog( exc.StackTrace );
				log.EndEntry();
			}
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Ensure we don't see these pages unless they are valid.
			if( tabControl1.SelectedTab == userAccountPage && !userAccountPage.Enabled )
			{
				// Holding Shift turns the page on without a check. Otherwise the user is told to
				// run the web server test and sent back to tab 0, which re-enters this handler and
				// matches no branch.
				if( shiftKeyIsDown )
				{
					userAccountPage.Enabled = true;
				}
				else
				{
					MessageBox.Show( this, resMan.GetString( "MustRunTest" ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
					tabControl1.SelectedIndex = 0;
				}
			}
			else if( tabControl1.SelectedTab == databasePage )
			{
				if( shiftKeyIsDown || databasePage.Enabled )
				{
					// Server discovery runs once per dialog. WebSiteFinder answers through
					// LoadServers, which selects the first server and so starts directory
					// discovery.
					if( !databasePageSetup )
					{
						databasePage.Enabled = true;

						WebSiteFinder finder = new WebSiteFinder( installPath, this );
						LoadVirtualServers servers = new LoadVirtualServers( LoadServers );
						finder.FindServers( servers );
						databasePageSetup = true;
					}
					else
					{
						databasePage.Enabled = true;
					}
				}
				else if( !shiftKeyIsDown && !databasePage.Enabled )
				{
					// The message and the target tab depend on which step is missing: a passed web
					// server test points to the account tab, otherwise the user goes back to the
					// first tab.
					if( validPages[0] )
					{
						MessageBox.Show( this, resMan.GetString( "WindowUserNotSet" ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
						tabControl1.SelectedIndex = 1;
					}
					else
					{
						MessageBox.Show( this, resMan.GetString( "MustRunTest" ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Warning );
						tabControl1.SelectedIndex = 0;
					}
				}
			}
			else if( tabControl1.SelectedTab == optionsPage )
			{
				// A disabled options tab gets another load attempt each time it is opened, so a
				// directory name written to Admin.xml after Load is picked up.
				if( !optionsPage.Enabled )
				{
					LoadSessionTimeoutOptions();
					if( !optionsPage.Enabled )
					{
						MessageBox.Show( this, resMan.GetString( "SessionTimeout.CantLoad" ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Stop );
					}
				}
			}
		}

		private void cbVirtualServers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Saves the database list of the server being left before the DataSet is dropped;
			// WriteXML does nothing while the DataSet is null.
			WriteXML();

			lbVirtDir.Items.Clear();
			lbDatabases.DataSource = null;
			// Clearing the DataSet marks the directory list as loading until LoadDirectories calls
			// ReadAdminXml again.
			dataset = null;

			progressBar1.Visible = true;
			lblVirtWait.Visible = true;

			ServerListItem item = (ServerListItem)cbVirtualServers.Items[ cbVirtualServers.SelectedIndex ];
			if( item != null )
			{
				WebSiteFinder finder = new WebSiteFinder( installPath, this );
				// Directory discovery reports progress through UpdateProgressBar and finishes in
				// LoadDirectories, which hides the wait label and progress bar again.
				finder.FindDirectories( item.ID, new ProgressBarCallBack( UpdateProgressBar ), new LoadVirtualDirectories( LoadDirectories ) );
			}
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// Remembers the tab for the next opening; AdminPanel_Load honours it only when the
			// earlier pages passed. The button's Cancel DialogResult is what closes the dialog.
			actApp.ActFramework.Preferences.UserPreferences.SetIntValue( AdminPlugin.Pref_Last_Tab, tabControl1.SelectedIndex );
			if( !lblVirtWait.Visible )
			{
				// Only write the file if the virtual directories have been loaded
				WriteXML();
			}
			log.CloseLogger();
		}

		private void lbVirtDir_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Add needs a selected directory, and the database list is rebound only then.
			btnAdd.Enabled = !(lbVirtDir.SelectedItems.Count == 0);
			
			if( btnAdd.Enabled )
			{
				try
				{
					string directory = lbVirtDir.Text;
					// Tables[1] exists only once Admin.xml holds a database element, so until then
					// the database list stays unbound.
					if( dataset.Tables.Count > 1 )
					{
						DataView dv = new DataView( dataset.Tables[1] );
						// The filter follows the relation from database rows to their
						// virtualDirectory parent by name. A quote is doubled for the filter
						// syntax, so a directory named O'Hara filters on 'O''Hara'.
						dv.RowFilter = "parent.name='" + directory.Replace( "'", "''" ) + "'";
						dv.Sort = "dbName";
						// An empty view greys out the list and its headers and shows the
						// placeholder message in their place.
						if( dv.Count > 0 )
						{
							lbDatabases.Enabled = true;
							lblDatabaseHeader.Enabled = true;
							lblHostHeader.Enabled = true;
							noDatabaseMessage.Visible = false;
						}
						else
						{
							btnRemove.Enabled = false;
							noDatabaseMessage.Visible = true;
							lbDatabases.Enabled = false;
							lblDatabaseHeader.Enabled = false;
							lblHostHeader.Enabled = false;
						}
						lbDatabases.DataSource = dv;
					}
				}
				catch( System.Exception )
				{
				}
			}

			// Test opens the site, so it is offered only when the chosen directory has at least
			// one database.
			if( lbDatabases.Items.Count > 0 )
			{
				btnTest.Enabled = true;
			}
			else
			{
				btnTest.Enabled = false;
			}		
		}

		/// <summary>
		/// Cleared after the first invalid row has been auto-selected during drawing, so later
		/// repaints don't keep moving the selection.
		/// </summary>
		bool initialLoad = true;
		private void lbDatabases_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			try
			{
				// Columns are read by position, 0 as the database name and 1 as the host, in the
				// order of the database table's columns.
				DataRowView dr = (DataRowView)lbDatabases.Items[ e.Index ];
				string database = dr[0].ToString();
				string host = dr[1].ToString();

				Graphics g = e.Graphics;

				// Each row is split into two equal columns, name on the left and host on the
				// right. For a 300 by 16 row each column is 150 wide; an invalid row gives the
				// first 16 by 16 square to the icon, and the name area starts 16 pixels in and
				// narrows to 134.
				int width = e.Bounds.Width / 2;
				int height = e.Bounds.Height;
				// The icon is loaded from the assembly for each drawn row and disposed at the end
				// of the call.
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MibeNo.decline.ico");
				Icon icon = null;
				if (stream != null)
				{
					icon = new Icon(stream);
				}
				
				Rectangle dbArea = new Rectangle( e.Bounds.X, e.Bounds.Y, width, height );
				Rectangle hostArea = new Rectangle( width, e.Bounds.Y, width - 1, height );

				// The selected row is filled with the highlight colour and drawn in highlight
				// text, other rows use window colours; both branches draw the same cell borders
				// and icon.
				if(e.Index == lbDatabases.SelectedIndices[0])
				{
					g.FillRectangle( SystemBrushes.Highlight, e.Bounds );
					
					g.DrawRectangle( SystemPens.WindowText, dbArea );
					g.DrawRectangle( SystemPens.WindowText, hostArea );

					if(icon != null)
					{
						if(dr["valid"].ToString() == false.ToString())
						{
							Rectangle iconArea = new Rectangle( e.Bounds.X, e.Bounds.Y, height, height );
							g.DrawIcon(icon, iconArea);
							dbArea = new Rectangle( e.Bounds.X + height, e.Bounds.Y, width - height, height );
						}
					}
					
					g.DrawString( database, this.Font, SystemBrushes.HighlightText, dbArea );
					g.DrawString( host, this.Font, SystemBrushes.HighlightText, hostArea );
				}
				else
				{
					g.FillRectangle( SystemBrushes.Window, e.Bounds );
					
					g.DrawRectangle( SystemPens.WindowText, dbArea );
					g.DrawRectangle( SystemPens.WindowText, hostArea );

					if(icon != null)
					{
						if(dr["valid"].ToString() == false.ToString())
						{
							Rectangle iconArea = new Rectangle( e.Bounds.X, e.Bounds.Y, height, height );
							g.DrawIcon(icon, iconArea);
							dbArea = new Rectangle( e.Bounds.X + height, e.Bounds.Y, width - height, height );
						}
					}

					g.DrawString( database, this.Font, SystemBrushes.WindowText, dbArea );
					g.DrawString( host, this.Font, SystemBrushes.WindowText, hostArea );
				}
				if( icon != null )
					icon.Dispose();
				if( stream != null )
					stream.Dispose();

				// Turn off initialLoad so we don't decide to select a database every time the form paints
				if( initialLoad && dr["valid"] != null )
				{
					string valid = dr["valid"].ToString();
					if( valid != null && valid != "" )
					{
						// bool.Parse accepts True or False in any case. The first drawn row that
						// is not valid becomes the selection, which redraws the list with that row
						// highlighted.
						bool validDB = bool.Parse( valid );
						if( !validDB )
						{
							lbDatabases.SelectedIndex = e.Index;
							initialLoad = false;
						}
					}
				}
			}
			catch( System.Exception )
			{
			}
		}

		/// <summary>
		/// The list is owner-drawn, so it is invalidated to repaint the old and the new highlight.
		/// Remove, Test Database and Test all need a selected row.
		/// </summary>
		private void lbDatabases_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			lbDatabases.Invalidate();

			btnRemove.Enabled = lbDatabases.SelectedItems.Count > 0;
			btnTestDB.Enabled = lbDatabases.SelectedItems.Count > 0;
			btnTest.Enabled = lbDatabases.SelectedItems.Count > 0;
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			if( DialogResult.OK == openFileDialog1.ShowDialog() )
			{
				string filename = openFileDialog1.FileName;

				// The PAD file supplies the database name and host; DoesDBAlreadyExist opens the
				// same file again.
				Act.Framework.PADFile padFile = new Act.Framework.PADFile();
				padFile.OpenPAD( filename );
				// A database already listed under this directory, matched by name and host
				// ignoring case, is refused with a message naming both.
				if( DoesDBAlreadyExist( filename ) )
				{
					string msg = string.Format( resMan.GetString( "DuplicateDatabaseAddAttempted" ), padFile.DatabaseName, padFile.Host, lbVirtDir.Text );
					MessageBox.Show( this, msg, resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
				else
				{
					string username, password;
					UserValidator validator = new UserValidator( actApp.ActFramework, this );
					// Only a successful logon goes on. Folder rights are granted before the
					// verification, whose failure message concerns access to the database folders,
					// and the row is added with the test's outcome, pass or fail.
					LogonResult result = validator.Validate( true, padFile.Host, padFile.DatabaseName, out username, out password );
					if(result == LogonResult.Success)
					{
						SetFolderPermissions( padFile, username, password );
						bool valid = TestDatabase( padFile.Host, padFile.DatabaseName, username, password );
						AddDb( padFile.Host, padFile.DatabaseName, valid );
					}
				}
			}
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			bool showDialog = true;
			// Whether to confirm is a user preference, and by default the RemoveDB dialog is
			// shown.
			if(actApp != null)
			{
				showDialog = actApp.ActFramework.Preferences.UserPreferences.GetBoolValue( AdminPlugin.Pref_Show_Remove_Dlg, true );
			}

			DataRowView dr = (DataRowView)lbDatabases.SelectedItem;
			string dbName = dr["dbName"].ToString();
			string dbHost = dr["dbHost"].ToString();

			string username, password;
			UserValidator validator = new UserValidator( actApp.ActFramework, this );
			// Removal goes ahead for any logon result other than InvalidLogon.
			LogonResult result = validator.Validate( false, dbHost, dbName, out username, out password );
			if(result != LogonResult.InvalidLogon)
			{
				if(showDialog)
				{
					if( DialogResult.OK == new RemoveDB(actApp).ShowDialog() )
					{
						// Delete only marks the row: the bound view hides it at once, and
						// WriteXML's AcceptChanges removes it before the file is written.
						dr.Delete();
					}
				}
				else
				{
					dr.Delete();
				}
				
				if(lbDatabases.Items.Count == 0)
				{
					btnTest.Enabled = false;
				}
			}
		}

		private void btnTest_Click(object sender, System.EventArgs e)
		{
			if( lbVirtDir.Text != null && lbVirtDir.Text != "")
			{
				string port = "";

				DirectoryEntry w3svc = new DirectoryEntry( "IIS://localhost/W3SVC" );
				foreach( DirectoryEntry entry in w3svc.Children )
				{
					if( entry.SchemaClassName.ToLower().Equals( "iiswebserver" ) )
					{
						System.DirectoryServices.PropertyValueCollection coll = entry.Properties["ServerBindings"];
						if(coll != null && coll.Value != null)
						{
							port = GetPort( coll.Value );
							port = port == "80" ? "/" : ":" + port + "/";
							break;
						}						
					}
				}

				string link = "http://" + "localhost" + port + lbVirtDir.Text + "/default.aspx";
				try
				{
					// The database list is saved first so the opened site sees it. Process.Start
					// hands the URL to the default browser, and any failure is ignored.
					WriteXML();
					Process.Start( link );
				}
				catch( Exception )
				{
				}
			}
		}

		private void btnTestWebServer_Click(object sender, System.EventArgs e)
		{
			bool success = false;
			Cursor = Cursors.WaitCursor;
			try
			{
				// Log entries nest: TestWebServer is the outer entry, closed in the finally block,
				// and each error case opens its own entry inside it.
				log.StartEntry("TestWebServer");
				log.AddLog( "Creating validation service..." );
				MibeNo.localhost.ValidateAFWServer service = GetService();

				try
				{
					log.AddLog("Call ValidateUser()");
					// The service reports the account ASP.NET runs as; an empty answer counts as a
					// failure further down.
					aspnetAccountName = service.ValidateUser();
					log.AddLog( "Call successfull.  ASP.NET account name: " + aspnetAccountName );
				}
				catch(System.Net.WebException exc)
				{
					Cursor = Cursors.Default;

					log.StartEntry("WebException");
					if( exc.Status == System.Net.WebExceptionStatus.ConnectFailure )
					{
						log.AddLog("WebExceptionStatus.ConnectFailure");
						log.AddLog(exc.Message, "Message");
						if(exc.Response != null)
						{
							log.AddLog(exc.Response.ToString(), "Response");
						}
						log.AddLog(exc.StackTrace, "StackTrace");
						string message = resMan.GetString("WebSiteNotRunning");
						if( Environment.OSVersion.Version.Major == 6 )
						{
							message += "\n\n" + resMan.GetString("VistaSP1");
						}
						MessageBox.Show( this, message, resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error );
						ShowBannerMessage( resMan.GetString("Banner_Page0") );
						log.EndEntry();
						log.EndEntry();
						return;
					}
					else if( exc.Status == System.Net.WebExceptionStatus.ProtocolError )
					{
						log.AddLog("WebExceptionStatus.ProtocolError");
						log.AddLog(exc.Message, "Message");
						if(exc.Response != null)
						{
							log.AddLog(exc.Response.ToString(), "Response");
						}
						log.AddLog(exc.StackTrace, "StackTrace");
						// An Unauthorized status gets the same warning as the registry check below
						// and ends the test.
						if( ((System.Net.HttpWebResponse)exc.Response).StatusCode == System.Net.HttpStatusCode.Unauthorized)
						{
							log.AddLog("************** Status code is \"Unauthorized\" treating as Sharepoint installed error. *******************");
							MessageBox.Show( this, resMan.GetString("SharepointInstalled"), resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
							success = false;
							HideBannerMessage();
							log.EndEntry();
							log.EndEntry();
							return;
						}
						else if( ((System.Net.HttpWebResponse)exc.Response).StatusCode == System.Net.HttpStatusCode.NotFound )
						{
							// Any other HTTP error clears the account name, which leads to the
							// missing-account message below.
							aspnetAccountName = "";
						}
						else
						{
							aspnetAccountName = "";
						}
					}
					else
					{
						log.AddLog("Unexpected error");
						log.AddLog(exc.Message, "Message");
						if(exc.Response != null)
						{
							log.AddLog(exc.Response.ToString(), "Response");
						}
						log.AddLog(exc.StackTrace, "StackTrace");
						log.EndEntry();
						// Other web failures go to the outer catch, which shows them as a failed
						// test.
						throw exc;
					}
				}
				catch(System.InvalidOperationException exc)
				{
					// The exception text holds an HTML page, and its title is cut out from between
					// the tags. For "ab<title>Err</title>", start is 2 and end is 12, so the title
					// is the 3 characters from index 9, "Err".
					int start = exc.Message.IndexOf( "<title>" );
					int end = exc.Message.IndexOf( "</title>", start );
					string title = exc.Message.Substring( start+7, end-start-7 );

					// A title equal to the ConfigurationError resource counts as reaching the
					// site, and the account is taken to be the machine's local ASPNET account.
					if( title == resMan.GetString("ConfigurationError") )
					{
						aspnetAccountName = Environment.MachineName + @"\ASPNET";
						log.AddLog("Call failed with ConfigurationError.  Brametor must be set as default path.  Treating as success.  ASP.NET account name: " + aspnetAccountName );
						log.StartEntry("InvalidOperationException");
						log.AddLog(exc.Message);
						log.AddLog(exc.StackTrace);
						log.EndEntry();
					}
					else
					{
						log.StartEntry("InvalidOperationException");
						log.AddLog(exc.Message, "Message");
						log.AddLog(exc.StackTrace, "StackTrace");
						log.EndEntry();
						throw exc;
					}
				}

				// A null or empty account name fails the test with the missing-account message and
				// the page 0 banner.
				if( aspnetAccountName == null || aspnetAccountName == "" )
				{
					Cursor = Cursors.Default;
					MessageBox.Show( this, resMan.GetString("MissingASPNETAccount"), resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error );
					ShowBannerMessage( resMan.GetString("Banner_Page0") );
				}
				else
				{
					success = true;
					// Even with an account found, the test fails if a value under this registry
					// key reads Installed; that case warns and ends the test early.
					RegistryKey sharePointKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0");
					if( sharePointKey != null )
					{
						object sharePointValue = sharePointKey.GetValue("SharePoint", null);
						if( sharePointValue != null && sharePointValue.ToString() == "Installed" )
						{
							Cursor = Cursors.Default;
							MessageBox.Show( this, resMan.GetString("SharepointInstalled"), resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
							success = false;
							log.StartEntry("SharepointFound");
							log.AddLog(@"Key: SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0\SharePoint is Equal to Installed.");
							log.EndEntry();
							HideBannerMessage();
							log.EndEntry();
							return;
						}
					}
				}
			}
			catch(System.PlatformNotSupportedException exc)
			{
				// GetService raises this when the IIS metabase can't be enumerated on OS major
				// version 6 or later; its resource message is shown as it is.
				log.StartEntry("Exception");
				log.AddLog(exc.Message, "Message");
				log.AddLog(exc.StackTrace, "StackTrace");
				log.EndEntry();

				Cursor = Cursors.Default;
				MessageBox.Show( this, exc.Message, resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				ShowBannerMessage( resMan.GetString("Banner_Page0") );
			}
			catch(System.Exception exc)
			{
				// Any other failure, including the rethrown web and title errors, is logged and
				// shown through the FailedToTestWebServer format with the exception message.
				log.StartEntry("Exception");
				log.AddLog(exc.Message, "Message");
				log.AddLog(exc.StackTrace, "StackTrace");
				log.EndEntry();

				Cursor = Cursors.Default;
				MessageBox.Show( this, string.Format( resMan.GetString("FailedToTestWebServer"), exc.Message ), resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error );
				ShowBannerMessage( resMan.GetString("Banner_Page0") );
			}
			finally
			{
				log.EndEntry();
			}

			Cursor = Cursors.Default;

			// success is true only when an account name was found and the registry check passed.
			// Every exception path leaves it false, which locks both later tabs.
			if( success )
			{
				string msg = resMan.GetString("Success");
				try
				{
					// A workstation OS adds a note to the message; if that check throws, it is
					// only logged and the success message still shows.
					if( OSHelper.IsOSWorkstation() )
					{
						msg += "\n" + resMan.GetString("NonServerOSMsg");
					}
				}
				catch( System.Exception exc )
				{
					log.StartEntry("Exception");
					log.AddLog(exc.Message, "Message");
					log.AddLog(exc.StackTrace, "StackTrace");
					log.EndEntry();
				}
				
				MessageBox.Show( this, msg, resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Information );

				// Clears the page 0 banner if it is shown, and marks tab 0 valid, which unlocks
				// the account tab.
				HideBannerMessage();
				userAccountPage.Enabled = true;
			}
			else
			{
				userAccountPage.Enabled = false;
				databasePage.Enabled = false;
			}
		}

		private void AdminPanel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Saves the account name, banner text and page flags that the constructor and Load
			// read back. The flags are written as each value followed by a tab, e.g.
			// "True\tFalse\tFalse\t".
			actApp.ActFramework.Preferences.UserPreferences.SetStringValue( AdminPlugin.Pref_ASPNET_User, aspnetAccountName );
			actApp.ActFramework.Preferences.UserPreferences.SetStringValue( AdminPlugin.Pref_ErrorMessage, errorMessage );
			StringBuilder builder = new StringBuilder();
			foreach( bool b in validPages )
			{
				builder.Append( b.ToString() );
				builder.Append( "\t" );
			}
			actApp.ActFramework.Preferences.UserPreferences.SetStringValue( AdminPlugin.Pref_ValidPages, builder.ToString() );
		}

		private void btnTestUser_Click(object sender, System.EventArgs e)
		{
			log.StartEntry("TestUser");
			try
			{
				// A throwaway EditUserAccount runs the test with the credentials shown. A pass
				// hides the page 1 banner and unlocks the database tab; a fail shows the banner
				// and locks it. Exceptions are logged inside the TestUser entry, which the finally
				// block closes.
				EditUserAccount account = new EditUserAccount( actApp.ActFramework, installPath, cbDomain.Text, txtUserName.Text, txtPassword.Text, aspnetAccountName, log );
				if( account.TestUser(this) )
				{
					HideBannerMessage();
				}
				else
				{
					ShowBannerMessage( resMan.GetString( "Banner_Page1" ) );
				}
			}
			catch(System.Exception exc)
			{
				log.StartEntry("Exception");
				log.AddLog(exc.Message, "Message");
				log.AddLog(exc.StackTrace, "StackTrace");
				log.EndEntry();
			}
			finally
			{
				log.EndEntry();
			}
		}

		private void tabControl1_KeyDown( object sender, KeyEventArgs e )
		{
			// Records Shift on any key press while the tab strip has focus, so a keyboard tab
			// switch with Shift held counts as an override in tabControl1_SelectedIndexChanged.
			shiftKeyIsDown = e.Shift;
		}

		private void tabControl1_KeyUp( object sender, KeyEventArgs e )
		{
			// Any key release clears the flag, not just Shift.
			shiftKeyIsDown = false;
		}

		private void UpdateProgressBar( int step )
		{
			// A step of 0 resets the bar for a new search. Other steps add to it, and Increment
			// keeps the value within the bar's range.
			if( step == 0 )
			{
				progressBar1.Value = 0;
			}
			else
			{
				progressBar1.Increment( step );
			}
		}

		/// <summary>
		/// Signature of the progress callback passed to WebSiteFinder.FindDirectories.
		/// </summary>
		public delegate void ProgressBarCallBack( int step );

		private void LoadServers( ServerListItem[] servers )
		{
			// WebSiteFinder can call back from another thread, so the call is re-run on the UI
			// thread through Invoke, which waits for it to finish.
			if( cbVirtualServers.InvokeRequired )
			{
				LoadServersCallBack lvs = new LoadServersCallBack( LoadServers );
				Invoke( lvs, new object[] { servers } );
			}
			else
			{
				cbVirtualServers.Items.Clear();
				foreach( ServerListItem item in servers )
				{
					cbVirtualServers.Items.Add( item );
				}
				// Selecting the first server raises cbVirtualServers_SelectedIndexChanged, which
				// starts directory discovery for it.
				cbVirtualServers.SelectedIndex = 0;
			}
		}

		private void LoadDirectories( string path, string[] directories )
		{
			// Moved to the UI thread the same way as LoadServers.
			if( lbVirtDir.InvokeRequired )
			{
				LoadDirectoriesCallBack lvd = new LoadDirectoriesCallBack( LoadDirectories );
				Invoke( lvd, new object[] { path, directories } );
			}
			else
			{
				lblVirtWait.Visible = false;
				progressBar1.Visible = false;

				foreach( string directory in directories )
				{
					lbVirtDir.Items.Add( directory );
				}

				// Order matters here: ReadAdminXml must fill the DataSet before the first
				// directory is selected, because that selection runs
				// lbVirtDir_SelectedIndexChanged, which filters the DataSet. With no directories,
				// Add stays off and virtualDirectoryPath keeps its old value.
				if( lbVirtDir.Items.Count > 0 )
				{
					virtualDirectoryPath = path;
					ReadAdminXml();

					lbVirtDir.SelectedIndex = 0;
					if( !printDirSetup )
					{
						SetupPrintFolder();
						printDirSetup = true;
					}
				}
				else
				{
					btnAdd.Enabled = false;
				}
			}
		}

		private void ReadAdminXml()
		{
			DirectoryInfo info = new DirectoryInfo( virtualDirectoryPath );
			// Admin.xml sits in PadFiles under the parent of the virtual directory folder: for
			// C:\site\web the file is C:\site\PadFiles\Admin.xml.
			string adminPath = info.Parent.FullName + "\\PadFiles\\Admin.xml";
			XmlDataDocument doc = null;
			if( File.Exists( adminPath ) )
			{
				bool write = false;
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load( adminPath );
				XmlNodeList list = xmlDoc.SelectNodes( "VirtualDirectoryStore/virtualDirectory/database" );
				if( list != null )
				{
					foreach( XmlNode node in list )
					{
						// Database entries without a valid attribute get True and the file is
						// rewritten, so every database row has the column that the list and the
						// tooltip read.
						if( node.Attributes[ "valid" ] == null )
						{
							XmlAttribute attribute = xmlDoc.CreateAttribute( "valid" );
							attribute.Value = true.ToString();
							node.Attributes.Append( attribute );
							write = true;
						}
					}
				}
				if( write )
				{
					xmlDoc.Save( adminPath );
				}

				// The schema is inferred from the file itself, so the database table exists only
				// if the file holds at least one database element.
				dataset = new DataSet( "Admin" );
				dataset.InferXmlSchema( adminPath, null );
				doc = new XmlDataDocument( dataset );
				doc.Load( adminPath );
			}
			else
			{
				// With no file yet, the embedded template gets one virtualDirectory element per
				// listed directory and is saved. The method then calls itself once more to load
				// the file through the branch above.
				Assembly assembly = Assembly.GetExecutingAssembly();
				string resourceName = "MibeNo.Admin.xml";
				Stream str = assembly.GetManifestResourceStream( resourceName );
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load( str );
				foreach( string node in lbVirtDir.Items )
				{
					XmlNode newNode = xmlDoc.CreateNode( XmlNodeType.Element, "virtualDirectory", "" );
					XmlAttribute attribute = xmlDoc.CreateAttribute( "name" );
					attribute.Value = node;
					newNode.Attributes.Append( attribute );
					xmlDoc.DocumentElement.AppendChild( newNode );
				}
				xmlDoc.Save( adminPath );
				ReadAdminXml();
			}
		}

		private bool DoesDBAlreadyExist( string padFilename )
		{
			bool exists = false;
			Act.Framework.PADFile padFile = new Act.Framework.PADFile();
			padFile.OpenPAD( padFilename );
			string padDatabase = padFile.DatabaseName.ToLower();
			string padHost = padFile.Host.ToLower();
			
			// Only rows now in the list are checked, and that list is the current directory's
			// filtered view, so the same database can still be listed under another directory.
			foreach( DataRowView row in lbDatabases.Items )
			{
				string database = row[ 0 ].ToString().ToLower();
				string host = row[ 1 ].ToString().ToLower();
				if( database == padDatabase && host == padHost )
				{
					exists = true;
					break;
				}
			}

			return exists;
		}

		private void AddDb( string dbHost, string dbName, bool valid )
		{
			noDatabaseMessage.Visible = false;
			string directory = lbVirtDir.Text;
			// Looks up the directory's row by name, with quotes doubled, and creates the row when
			// it is absent.
			DataRow[] rows = dataset.Tables[0].Select( "name='" + directory.Replace( "'", "''" ) + "'" );
			DataRow directoryRow = null;
			if( rows.Length == 0 )
			{
				directoryRow = dataset.Tables[ 0 ].NewRow();
				directoryRow[ "name" ] = directory;
				directoryRow.EndEdit();
				dataset.Tables[ 0 ].Rows.Add( directoryRow );
			}
			else
			{
				directoryRow = rows[ 0 ];
			}
            
			if( dataset.Tables.Count > 1 ) // There is already DB Data.XML
			{
				DataRow newRow = dataset.Tables[ 1 ].NewRow();
				newRow[ "dbName" ] = dbName;
				newRow[ "dbHost" ] = dbHost;
				newRow[ "valid" ] = valid.ToString();
				newRow.EndEdit();
				newRow.SetParentRow( directoryRow );
				dataset.Tables[ 1 ].Rows.Add( newRow );
			}
			else
			{
				// With no database table yet the row can't be added in memory. AddInitialDatabase
				// writes the element into the file and reloads it, and then the user is offered an
				// IIS restart.
				AddInitialDatabase( dbName, dbHost, valid );
				this.ModifyAPFWOutlookSrvcWebConfig();
			}
			// Called with null arguments only to refresh the button states.
			lbDatabases_SelectedIndexChanged( this, null );
		}

		private void AddInitialDatabase( string dbName, string dbHost, bool valid )
		{
			DirectoryInfo info = new DirectoryInfo( virtualDirectoryPath );
			string adminPath = info.Parent.FullName + "\\PadFiles\\Admin.xml";

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( adminPath );

			XmlNodeList list = xmlDoc.DocumentElement.SelectNodes( "virtualDirectory" );
			XmlNode node = null;
			foreach( XmlNode n in list )
			{
				// Directory names are matched ignoring case; if none matches, nothing is written.
				if( n.Attributes.GetNamedItem( "name" ).Value.ToLower() == lbVirtDir.Text.ToLower() )
				{
					node = n;
					break;
				}
			}

			if( node != null )
			{
				XmlNode newNode = xmlDoc.CreateNode( XmlNodeType.Element, "database", "" );
				XmlAttribute attribute = xmlDoc.CreateAttribute( "dbName" );
				attribute.Value = dbName;
				newNode.Attributes.Append( attribute );
				attribute = xmlDoc.CreateAttribute( "dbHost" );
				attribute.Value = dbHost;
				newNode.Attributes.Append( attribute );
				attribute = xmlDoc.CreateAttribute( "valid" );
				attribute.Value = valid.ToString();
				newNode.Attributes.Append( attribute );
				node.AppendChild( newNode );
				xmlDoc.Save( adminPath );
				// Reloading rebuilds the DataSet with the new database table, and rerunning the
				// directory handler rebinds the list to it.
				ReadAdminXml();
				lbVirtDir_SelectedIndexChanged(null, null);
			}
		}

		private void WriteXML()
		{
			if( dataset != null )
			{
				// AcceptChanges commits pending edits and drops deleted rows, so the written file
				// holds only current rows.
				dataset.AcceptChanges();
				DirectoryInfo info = new DirectoryInfo( virtualDirectoryPath );
				string adminPath = info.Parent.FullName + "\\PadFiles\\Admin.xml";
				dataset.WriteXml(adminPath);
			}			
		}

		private void SetFolderPermissions( Act.Framework.PADFile padFile, string username, string password )
		{
			Cursor = Cursors.WaitCursor;

			Act.Framework.ActFramework system = null;
			// A null user name reuses the application's logged-on framework. Otherwise a separate
			// session is opened on the PAD's host and database, and it is dropped if logon fails,
			// leaving nothing to grant.
			if( username == null )
			{
				system = actApp.ActFramework;
			}
			else
			{
				try
				{
					system = new Act.Framework.ActFramework();
					system.LogOn( username, password, padFile.Host, padFile.DatabaseName );
					if( !system.IsLoggedOn )
					{
						system = null;
					}
				}
				catch( Exception )
				{
				}
			}

			if( system != null )
			{
				try
				{
					AdminHelperClass helper = new AdminHelperClass();
					string user = this.cbDomain.Text + "\\" + this.txtUserName.Text;

					// Add Rights to the inetsrv directory for WinNT and comparable versions
					if( System.Environment.OSVersion.Version >= new Version( 5, 2 ) )
					{
						// Version compares major then minor, so 6.0 and 10.0 qualify and 5.1 does
						// not.
						AddPermission( System.Environment.SystemDirectory + "\\Inetsrv", user );
					}

					// Then the workgroup folder and each supplemental type folder in turn. Any
					// exception stops the remaining grants without a message.
					AddPermission( system.SupplementalFileManager.Workgroup.Path, user );

					#region SUPLLENMENTAL FOLDERS
					string path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.Scribble, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.DecisionSupport, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.FormDef, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.WebAttax, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.TranslationTable, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.Forms, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.Controls, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.Worksheet, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.DocumentActions, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
					path = system.SupplementalFileManager.Workgroup.GetTypePath( Act.Framework.SupplementalFiles.SupplementalType.Dashboard, true );
					SetFolderAndSubFolderPermissions( path, user, helper );
				
					// SF_Temp
					path = Path.GetDirectoryName( system.Preferences.PreferenceStorageProvider.GetPreferenceFilePath() );
					SetFolderAndSubFolderPermissions( path, user, helper );
					#endregion
				}
				catch( Exception )
				{
				}
				finally
				{
					// Only a separately opened session is logged off; the application's own
					// session is left as it was.
					if( system != actApp.ActFramework )
					{
						system.LogOff();
					}
				}
			}
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Applies AddPermission to this one folder; its files and subfolders get the rights
		/// through the inheritance flags that AddPermission sets.
		/// </summary>
		private void SetFolderAndSubFolderPermissions( string path, string user, AdminHelperClass helper )
		{
			AddPermission( path, user );
		}

		private void SetupPrintFolder()
		{
			if( WebSitePath.Length > 0 )
			{
				string user = this.cbDomain.Text + "\\" + this.txtUserName.Text;

				// For a site at C:\site the folder is C:\site\Print\Temp, which is created if
				// missing before rights are granted.
				string path = Path.Combine( WebSitePath, @"Print\Temp" );
				if( !Directory.Exists( path ) )
				{
					// Create the directory
					Directory.CreateDirectory( path );
				}

				AdminHelperClass helper = new AdminHelperClass();
				AddPermission( path, user );
			}
		}

		private static void AddPermission( string path, string user )
		{
			DirectoryInfo info = new DirectoryInfo(path);
			DirectorySecurity secure = info.GetAccessControl( AccessControlSections.All );
			// Protecting the ACL stops inheritance from the parent while keeping the inherited
			// rules as explicit copies, so the folder keeps its current access.
			secure.SetAccessRuleProtection( true, true );
			// Separate Read and Write allow rules for the user, inherited by files and subfolders.
			secure.AddAccessRule( new FileSystemAccessRule( user, FileSystemRights.Read, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow ) );
			secure.AddAccessRule( new FileSystemAccessRule( user, FileSystemRights.Write, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow ) );
			info.SetAccessControl( secure );
		}

		private void ShowBannerMessage( string message )
		{
			this.errorMessage= message;
			// The form grows by the banner's height only if the banner was collapsed, so repeated
			// messages don't keep enlarging it.
			bool isCollapsed = this.errorInfoArea.CurrentDisplayStatus == HidingInfoArea.DisplayStatus.Collapsed;
			errorInfoArea.ShowInfoArea( message );
			if( isCollapsed )
			{
				Height += this.errorInfoArea.Height;
			}
			// Marks the current tab failed and locks each tab after it; a failure on tab 0
			// disables both the account and the database tabs.
			validPages[ tabControl1.SelectedIndex ] = false;

			if( tabControl1.SelectedIndex == 0 )
			{
				userAccountPage.Enabled = false;
				databasePage.Enabled = false;
			}
			else if( tabControl1.SelectedIndex == 1 )
			{
				databasePage.Enabled = false;
			}
		}

		private void HideBannerMessage()
		{
			// Only the banner for the current tab is removed, found by its resource key: on tab 2
			// the text is compared with Banner_Page2. A banner from another step stays, although
			// this tab is still marked valid.
			if( this.errorMessage == this.resMan.GetString("Banner_Page"+this.tabControl1.SelectedIndex) )
			{
				errorMessage = "";
				Height -= this.errorInfoArea.Height;
				errorInfoArea.Hide();
			}
			validPages[ tabControl1.SelectedIndex ] = true;

			// Passing a tab unlocks the next one; tab 2 has no tab after it to unlock.
			switch( tabControl1.SelectedIndex )
			{
				case 0:
					userAccountPage.Enabled = true;
					break;
				case 1:
					databasePage.Enabled = true;
					break;
			}
		}

		private void LoadSessionTimeoutOptions()
		{
			this.cbSessionTimeout.Items.Clear();
			// Fifteen choices from 20 minutes to 12 hours in rising order, which the nearest-match
			// loop below depends on.
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.20Minutes" ), 20 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.30Minutes" ), 30 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.45Minutes" ), 45 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.1Hour" ), 60 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.2Hours" ), 120 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.3Hours" ), 180 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.4Hours" ), 240 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.5Hours" ), 300 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.6Hours" ), 360 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.7Hours" ), 420 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.8Hours" ), 480 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.9Hours" ), 540 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.10Hours" ), 600 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.11Hours" ), 660 ) );
			this.cbSessionTimeout.Items.Add( new SessionTimeoutItem( resMan.GetString( "SessionTimeout.12Hours" ), 720 ) );
			this.cbSessionTimeout.SelectedIndex = 0;

			// Without a directory name in Admin.xml there is no web.config to read, so the tab is
			// disabled.
			string directory = GetVirtualDirName();
			if( directory != string.Empty )
			{
				this.optionsPage.Enabled = true;

				// Opens the configuration of that application path, e.g. /web, and reads the
				// system.web sessionState timeout as a TimeSpan.
				System.Configuration.Configuration configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration( directory );
				if( configuration != null )
				{
					System.Configuration.ConfigurationSectionGroup section = configuration.SectionGroups[ "system.web" ];
					if( section != null )
					{
						System.Configuration.ConfigurationSection session = section.Sections[ "sessionState" ];
						if( session != null )
						{
							System.Configuration.PropertyInformation info = session.ElementInformation.Properties[ "timeout" ];
							if( info != null && info.Value is TimeSpan )
							{
								switch( (int)(((TimeSpan)info.Value).TotalMinutes) )
								{
									case 20:
										this.cbSessionTimeout.SelectedIndex = 0;
										break;
									case 30:
										this.cbSessionTimeout.SelectedIndex = 1;
										break;
									case 45:
										this.cbSessionTimeout.SelectedIndex = 2;
										break;
									default:
										int min = (int)(((TimeSpan)info.Value).TotalMinutes);
										// The largest option not above the value is selected, so
										// 90 minutes lands on 1 hour, 25 on 20 minutes and 800 on
										// 12 hours. A value under 20 minutes keeps the first.
										for( int i = 0; i < this.cbSessionTimeout.Items.Count; i++ )
										{
											if( ((SessionTimeoutItem)this.cbSessionTimeout.Items[ i ]).minutes <= min )
												this.cbSessionTimeout.SelectedIndex = i;
										}
										break;
								}
							}
						}
					}
				}
			}
			else
			{
				this.optionsPage.Enabled = false;
			}
			// Setting SelectedIndex above fires the handler that enables Apply, so Apply is turned
			// off again to show nothing is pending.
			this.btnApply.Enabled = false;
		}

		internal void CloseWaitDlg( UserValidator validator )
		{
			validator.CloseWaitDialog();
		}

		private void btnTestDB_Click(object sender, System.EventArgs e)
		{
			TestSelectedDatabase();
		}

		private void TestSelectedDatabase()
		{
			DataRowView dr = (DataRowView)lbDatabases.SelectedItem;
			string dbName = dr["dbName"].ToString();
			string dbHost = dr["dbHost"].ToString();
			string username, password;
			UserValidator validator = new UserValidator( actApp.ActFramework, this );
			// After a successful logon the verification runs again and its outcome is stored in
			// the row's valid column; invalidating the list redraws the icon to match.
			LogonResult result = validator.Validate( true, dbHost, dbName, out username, out password );
			if(result == LogonResult.Success)
			{
				bool valid = TestDatabase( dbHost, dbName, username, password );
				dr["valid"] = valid.ToString();
				lbDatabases.Invalidate();
			}
		}

		private bool TestDatabase( string host, string dbName, string username, string password ) 
		{
			Cursor = Cursors.WaitCursor;
			// The check runs as the Windows account from the user page, gets the database
			// credentials, and writes to the shared log.
			bool result = RunCommandShellAs.RunDBVerification( installPath, this.cbDomain.Text, this.txtUserName.Text, this.txtPassword.Text, host, dbName, username, password, AdminPanel.log );
			Cursor = Cursors.Default;

			if( !result )
			{
				MessageBox.Show( this, resMan.GetString("CantAccessDatabaseFolders"), resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Error );
				// A failure shows the page 2 banner, which marks the database tab failed.
				ShowBannerMessage( resMan.GetString( "Banner_Page2" ) );
			}
			else
			{
				MessageBox.Show( this, resMan.GetString( "Success" ), resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Information );

				//This code is to automatically select the next Invalid database
				foreach( DataRowView row in lbDatabases.Items )
				{
					if( row[ "valid" ].ToString() == false.ToString() )
					{
						// Selects the first invalid row other than the one just tested and returns
						// at once, so the banner stays while any other invalid row remains. The
						// banner is hidden only when none is left.
						if(row[ "dbName" ].ToString() != dbName || row[ "dbHost" ].ToString() != host)
						{
							lbDatabases.SelectedItem = row;
							return result;
						}
					}
				}

				HideBannerMessage();

			}
			return result;
		}

		private void lbDatabases_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				// The row index comes from the pointer height below the first visible row, so a Y of
				// 40 with 16-pixel rows gives the second row below it. The tooltip applies only
				// within the icon square at the left.
				int i = lbDatabases.TopIndex + e.Y / lbDatabases.ItemHeight;
				ListBox.ObjectCollection objs = lbDatabases.Items;

				if( i >= objs.Count )
				{
					i = -1;
				}

				if( (i >= 0) && (e.X <= lbDatabases.ItemHeight) )
				{
					if( ((DataRowView)lbDatabases.Items[i])["valid"].ToString() == false.ToString() )
					{
						// The tooltip is set only when it is empty, so moving within the icon
						// doesn't reassign it on every mouse move.
						if( databaseErrorToolTip.GetToolTip( lbDatabases ).Length == 0 )
						{
							databaseErrorToolTip.SetToolTip( lbDatabases, resMan.GetString( "ToolTipError" ) );
						}
					}
					else
					{
						this.databaseErrorToolTip.SetToolTip( this.lbDatabases, null );
					}
				}
				else
				{
					this.databaseErrorToolTip.SetToolTip( this.lbDatabases, null );
				}
			}
			catch( System.Exception )
			{
				// Any failure clears the tooltip.
				this.databaseErrorToolTip.SetToolTip( this.lbDatabases, null );
			}
		}

		private void cbSessionTimeout_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.btnApply.Enabled = true;
		}

		private void btnApply_Click(object sender, System.EventArgs e)
		{
			bool success = false;
			try
			{
				string directory = GetVirtualDirName();
				if( directory != string.Empty )
				{
					System.Configuration.Configuration configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration( directory );
					if( configuration != null )
					{
						System.Configuration.ConfigurationSectionGroup section = configuration.SectionGroups[ "system.web" ];
						if( section != null )
						{
							System.Configuration.ConfigurationSection session = section.Sections[ "sessionState" ];
							if( session != null )
							{
								System.Configuration.PropertyInformation info = session.ElementInformation.Properties[ "timeout" ];
								if( info != null && info.Value is TimeSpan )
								{
									// The chosen item's minutes become the timeout, so the 2 hours
									// item, stored as 120, is saved as a TimeSpan of 2:00:00.
									TimeSpan time = new TimeSpan( 0, ( cbSessionTimeout.SelectedItem as SessionTimeoutItem ).minutes, 0 );
									info.Value = time;
									configuration.Save();
									success = true;
								}
							}
						}
					}
				}
				else
				{
					// A missing directory name disables the tab, and since success stays false the
					// save-failed message still appears.
					this.optionsPage.Enabled = false;
				}
			}
			catch( System.Exception )
			{
			}

			if( !success )
			{
				MessageBox.Show( this, resMan.GetString( "SessionTimeout.CantSave" ), resMan.GetString( "AppName" ), MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			// Apply stays off until the selection changes again.
			this.btnApply.Enabled = false;
		}

		private string GetVirtualDirName()
		{
			string ret = string.Empty;
			// Reads Admin.xml under the install folder, not the one beside the virtual directory,
			// and returns "/" plus the first virtualDirectory's name, e.g. "/web". It returns an
			// empty string when the file, the element or the name is missing or loading fails.
			string file = Path.Combine( installPath, @"PadFiles\Admin.xml" );
			if( File.Exists( file ) )
			{
				try
				{
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					doc.Load( file );
					System.Xml.XmlNodeList nodes = doc.SelectNodes( "VirtualDirectoryStore/virtualDirectory" );
					if( nodes != null && nodes.Count > 0 )
					{
						System.Xml.XmlNode node = nodes[ 0 ].Attributes.GetNamedItem( "name" );
						if( node != null )
						{
							ret = "/" + node.Value;
						}
					}
				}
				catch( System.Exception )
				{
				}
			}
			return ret;
		}

		/// <summary>
		/// Shows the text as a warning titled with the application name, owned by this dialog.
		/// </summary>
		internal void ShowInvalidVerionMessage( string text )
		{
			MessageBox.Show( this, text, resMan.GetString("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Warning );
		}

        internal static MibeNo.localhost.ValidateAFWServer GetService()
		{
			try
			{
				// Walks the IIS metabase to the first web server entry and stops there if it has
				// server or secure bindings. An entry with neither raises an exception that the
				// catch below handles.
				DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
				foreach (DirectoryEntry entry in w3svc.Children)
				{
					if (entry.SchemaClassName.ToLower().Equals("iiswebserver"))
					{
						System.DirectoryServices.PropertyValueCollection coll = entry.Properties["ServerBindings"];
						if (coll != null && coll.Value != null)
						{
							GetPort(coll.Value);
							break;
						}

						coll = entry.Properties["SecureBindings"];
						if (coll != null && coll.Value != null)
						{
							GetPort(coll.Value);
							break;
						}

						throw new System.InvalidOperationException();
					}
				}
			}
			catch (System.Exception)
			{
				// On OS major version 6 or later any metabase failure becomes a
				// PlatformNotSupportedException with a resource message. On earlier versions the
				// failure is ignored and a proxy is still returned.
				if (System.Environment.OSVersion.Version.Major >= 6)
				{
					System.Resources.ResourceManager resMan = new System.Resources.ResourceManager("MibeNo.Strings", Assembly.GetExecutingAssembly());
					throw new System.PlatformNotSupportedException(resMan.GetString( "NeedIISCompatibilityMode"));
				}
			}

			return new MibeNo.localhost.ValidateAFWServer();
		}

		private static string GetPort( object value )
		{
			// Falls back to 80 when the value is null, or when it has 2 characters or fewer.
			string port = "80";
			if( value == null )
			{
				return port;
			}
			string s = value as string;
			if( s != null && s.Length > 2 )
			{
				port = s;
				// Drops the first and last character of the binding, so ":8080:" gives "8080".
				port = port.Substring( 1, port.Length-2 );
				return port;
			}
			// A multi-valued binding is read the same way from its first element.
			object[] array = value as object[];
			if( array != null && array.Length > 0 && array[ 0 ] != null && array[ 0 ].ToString().Length > 2 )
			{
				port = array[0].ToString();
				port = port.Substring( 1, port.Length-2 );
				return port;
			}
			return port;
		}

		private void ModifyAPFWOutlookSrvcWebConfig()
		{
			// Asks whether IIS may be restarted; only Yes runs iisreset, in a hidden window, and
			// waits for it to finish.
			ConfirmIISResetDlg dlg = new ConfirmIISResetDlg();
			DialogResult userSelection = dlg.ShowDialog(this);
			if (userSelection == DialogResult.Yes)
			{
				log.StartEntry("ResetingIIS");

                #region Restart IIS

                try
				{
					this.Cursor = Cursors.WaitCursor;
					Process p = new Process();
					p.StartInfo.FileName = "iisreset";
					p.StartInfo.UseShellExecute = true;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.Start();
					p.WaitForExit();
					// Exit code 0 is logged as success. Any other code is logged in an
					// IISResetError entry with the code, and a failure to start is logged with its
					// message and stack.
					if (p.ExitCode == 0)
					{
						log.AddLog("IIS Reset successful.");
					}
					else
					{
						log.StartEntry("IISResetError");
						log.AddLog(p.ExitCode.ToString(), "ErrorCode");
						log.EndEntry();
					}
				}
				catch (Exception e)
				{
					log.StartEntry("IISResetError");
					log.AddLog(e.Message, "Message");
					log.AddLog(e.StackTrace, "StackTrace");
					log.EndEntry();
				}
				finally
				{
					log.EndEntry();
					this.Cursor = Cursors.Default;
				}

                #endregion Restart IIS
			}
		}
    }
}
