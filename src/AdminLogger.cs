using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace AdminLogger
{
	/// <summary>
	/// Writes the panel's log to AdminPanel.log in the install folder as nested entries, one line
	/// each, indented by depth. One logger is shared by the panel and its worker threads.
	/// </summary>
	public class Logger
	{
		private readonly string file;
		private readonly Stack<string> entries = new Stack<string>();

		public Logger( string installPath )
		{
			file = Path.Combine( installPath, "AdminPanel.log" );
		}

		public void StartEntry( string name )
		{
			lock( entries )
			{
				Write( "<" + name + " time=\"" + DateTime.Now.ToString( "s" ) + "\">" );
				entries.Push( name );
			}
		}

		public void AddLog( string text )
		{
			AddLog( text, "Log" );
		}

		public void AddLog( string text, string name )
		{
			lock( entries )
			{
				Write( "<" + name + ">" + SecurityElement.Escape( text ?? "" ) + "</" + name + ">" );
			}
		}

		/// <summary>
		/// Closes the innermost open entry; with none open it does nothing.
		/// </summary>
		public void EndEntry()
		{
			lock( entries )
			{
				if( entries.Count > 0 )
				{
					Write( "</" + entries.Pop() + ">" );
				}
			}
		}

		public void CloseLogger()
		{
			lock( entries )
			{
				while( entries.Count > 0 )
				{
					EndEntry();
				}
			}
		}

		private void Write( string line )
		{
			File.AppendAllText( file, new string( '\t', entries.Count ) + line + Environment.NewLine );
		}
	}
}
