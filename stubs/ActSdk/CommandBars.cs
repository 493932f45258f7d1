// Stand-in for the CRM host's command bars (Act.UI.Core) and its main window (Act.UI.Explorer):
// bars of menu controls found by URN, shown as the window's menus. Clicking an enabled entry runs
// its own handler or the command registered for its URN.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Act.UI.Core;

namespace Act.UI.Core
{
	public class CommandBarControl
	{
		internal readonly List<CommandBarControl> SubItems = new List<CommandBarControl>();
		internal EventHandler ClickHandler;

		public CommandBarControl( string text, string urn )
		{
			Text = text;
			Urn = urn;
			Enabled = true;
		}

		public string Text { get; private set; }
		public string Urn { get; private set; }
		public bool Enabled { get; set; }
		public bool HasSeparator { get; set; }

		public void AddSubItem( CommandBarControl control )
		{
			AddSubItem( control, SubItems.Count );
		}

		/// <summary>
		/// A position past the end appends the control.
		/// </summary>
		public void AddSubItem( CommandBarControl control, int position )
		{
			SubItems.Insert( Math.Min( position, SubItems.Count ), control );
		}

		public void RemoveSubItem( CommandBarControl control )
		{
			SubItems.Remove( control );
		}

		internal CommandBarControl Find( string urn )
		{
			foreach( CommandBarControl control in SubItems )
			{
				if( string.Equals( control.Urn, urn, StringComparison.OrdinalIgnoreCase ) )
					return control;
				CommandBarControl found = control.Find( urn );
				if( found != null )
					return found;
			}
			return null;
		}
	}

	public class CommandBarButton : CommandBarControl
	{
		public CommandBarButton( string text, string image, EventHandler click, string urn, string tooltip )
			: base( text, urn )
		{
			ClickHandler = click;
		}
	}

	/// <summary>
	/// The controls of one bar; the indexer finds a control anywhere below the bar.
	/// </summary>
	public class CommandBarControlCollection
	{
		internal readonly CommandBarControl Root = new CommandBarControl( "", "" );

		public CommandBarControl this[ string urn ]
		{
			get { return Root.Find( urn ); }
		}
	}

	public class CommandBar
	{
		public CommandBar( string name )
		{
			Name = name;
			ControlCollection = new CommandBarControlCollection();
		}

		public string Name { get; private set; }
		public CommandBarControlCollection ControlCollection { get; private set; }
	}

	public class CommandBarCollection
	{
		internal readonly List<CommandBar> Bars = new List<CommandBar>();

		public CommandBar this[ int index ]
		{
			get { return Bars[ index ]; }
		}

		public CommandBar this[ string name ]
		{
			get { return Bars.Find( bar => bar.Name == name ); }
		}

		public CommandBarControl GetBarControl( string urn )
		{
			foreach( CommandBar bar in Bars )
			{
				CommandBarControl control = bar.ControlCollection[ urn ];
				if( control != null )
					return control;
			}
			return null;
		}
	}
}

namespace Act.UI
{
	public class Explorer : Form
	{
		public readonly string CONNECTED_MENUBAR = "Connected Menus";
		private readonly ActApplication app;
		private readonly MenuStrip menu = new MenuStrip();

		public event EventHandler BarsReset;

		internal Explorer( ActApplication app )
		{
			this.app = app;
			Text = "CRM host";
			Width = 640;
			Height = 400;
			MainMenuStrip = menu;
			Controls.Add( menu );
			ResetBars();
		}

		public CommandBarCollection CommandBarCollection { get; private set; }

		public void SetActButtonItemEnabled( string urn, bool enabled )
		{
			CommandBarControl control = CommandBarCollection.GetBarControl( urn );
			if( control != null )
				control.Enabled = enabled;
		}

		/// <summary>
		/// Does what clicking the entry does: nothing while it is disabled.
		/// </summary>
		public void Execute( string urn )
		{
			CommandBarControl control = CommandBarCollection.GetBarControl( urn );
			if( control == null || !control.Enabled )
				return;
			if( control.ClickHandler != null )
				control.ClickHandler( control, EventArgs.Empty );
			else
				app.RunCommand( urn );
		}

		/// <summary>
		/// Restores the host's own bars, dropping what plug-ins added, then raises BarsReset.
		/// </summary>
		public void ResetBars()
		{
			CommandBarCollection = new CommandBarCollection();
			CommandBar main = new CommandBar( "Menu Bar" );
			CommandBarControl file = new CommandBarControl( "File", "act-ui://com.act/application/menu/file" );
			file.AddSubItem( new CommandBarButton( "Log off", "", ( s, e ) => app.LogOff(), "act-ui://com.act/application/menu/file/logoff", "" ) );
			file.AddSubItem( new CommandBarButton( "Reset bars", "", ( s, e ) => ResetBars(), "act-ui://com.act/application/menu/file/resetbars", "" ) );
			main.ControlCollection.Root.AddSubItem( file );
			CommandBar connected = new CommandBar( CONNECTED_MENUBAR );
			connected.ControlCollection.Root.AddSubItem( new CommandBarControl( "Tools", "act-ui://com.act/application/menu/tools" ) );
			CommandBarControl help = new CommandBarControl( "Help", "act-ui://com.act/application/menu/help" );
			help.AddSubItem( new CommandBarControl( "Online manuals", "act-ui://com.act/application/menu/help/onlinemanuals" ) );
			main.ControlCollection.Root.AddSubItem( help );
			CommandBarCollection.Bars.Add( main );
			CommandBarCollection.Bars.Add( connected );
			if( BarsReset != null )
				BarsReset( this, EventArgs.Empty );
			menu.Items.Clear();
			foreach( CommandBar bar in CommandBarCollection.Bars )
			{
				foreach( CommandBarControl control in bar.ControlCollection.Root.SubItems )
				{
					menu.Items.Add( CreateMenuItem( control ) );
				}
			}
		}

		private ToolStripMenuItem CreateMenuItem( CommandBarControl control )
		{
			ToolStripMenuItem item = new ToolStripMenuItem( control.Text );
			item.Enabled = control.Enabled;
			if( control is CommandBarButton )
			{
				item.Click += ( s, e ) => Execute( control.Urn );
				return item;
			}
			// The entries are read when the menu opens, so what plug-ins add later shows.
			item.DropDownItems.Add( new ToolStripMenuItem() );
			item.DropDownOpening += delegate
			{
				item.DropDownItems.Clear();
				foreach( CommandBarControl sub in control.SubItems )
				{
					if( sub.HasSeparator )
						item.DropDownItems.Add( new ToolStripSeparator() );
					item.DropDownItems.Add( CreateMenuItem( sub ) );
				}
			};
			return item;
		}
	}
}
