// Stand-in for the IIS metabase as System.DirectoryServices shows it at IIS://localhost/... paths
// (Mono's DirectoryEntry speaks LDAP only). It reads the XML file the setting IIS_METABASE names:
// <Metabase><Entry name="W3SVC" class="IIsWebService"><Entry name="1" class="IIsWebServer">
// <Property name="ServerBindings">:80:</Property>...</Entry></Entry></Metabase>. A property may
// stand several times; a relative Path is relative to the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace System.DirectoryServices
{
	public class DirectoryEntry
	{
		private const string Prefix = "IIS://localhost/";
		private readonly XmlElement element;
		private readonly string folder;

		/// <summary>
		/// The real DirectoryEntry binds lazily and reports a missing path only on first use of the
		/// entry. This stub reads the file and walks the path here, so a bad path throws from the
		/// constructor.
		/// </summary>
		public DirectoryEntry( string path )
		{
			if( !path.StartsWith( Prefix, StringComparison.OrdinalIgnoreCase ) )
				throw new UriFormatException( "Not a metabase path: " + path );
			string file = Environment.GetEnvironmentVariable( "IIS_METABASE" );
			XmlDocument doc = new XmlDocument();
			doc.Load( file );
			folder = Path.GetDirectoryName( Path.GetFullPath( file ) );
			element = doc.DocumentElement;
			foreach( string name in path.Substring( Prefix.Length ).Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				element = FindChild( element, name );
				if( element == null )
					throw new DirectoryNotFoundException( "The metabase holds no " + path );
			}
		}

		private DirectoryEntry( XmlElement element, string folder )
		{
			this.element = element;
			this.folder = folder;
		}

		public string Name
		{
			get { return element.GetAttribute( "name" ); }
		}

		public string SchemaClassName
		{
			get { return element.GetAttribute( "class" ); }
		}

		public IEnumerable<DirectoryEntry> Children
		{
			get
			{
				List<DirectoryEntry> children = new List<DirectoryEntry>();
				foreach( XmlElement child in element.SelectNodes( "Entry" ) )
					children.Add( new DirectoryEntry( child, folder ) );
				return children;
			}
		}

		public PropertyCollection Properties
		{
			get { return new PropertyCollection( this ); }
		}

		internal List<object> GetValues( string name )
		{
			List<object> values = new List<object>();
			foreach( XmlElement property in element.SelectNodes( "Property" ) )
			{
				if( string.Equals( property.GetAttribute( "name" ), name, StringComparison.OrdinalIgnoreCase ) )
				{
					// Every value comes back as a string here, whereas the real metabase yields
					// typed values such as integers for numeric properties.
					string value = property.InnerText;
					if( name.Equals( "Path", StringComparison.OrdinalIgnoreCase ) )
						value = System.IO.Path.Combine( folder, value );
					values.Add( value );
				}
			}
			return values;
		}

		private static XmlElement FindChild( XmlElement parent, string name )
		{
			foreach( XmlElement child in parent.SelectNodes( "Entry" ) )
			{
				if( string.Equals( child.GetAttribute( "name" ), name, StringComparison.OrdinalIgnoreCase ) )
					return child;
			}
			return null;
		}
	}

	public class PropertyCollection
	{
		private readonly DirectoryEntry entry;

		internal PropertyCollection( DirectoryEntry entry )
		{
			this.entry = entry;
		}

		public PropertyValueCollection this[ string name ]
		{
			get { return new PropertyValueCollection( entry.GetValues( name ) ); }
		}
	}

	public class PropertyValueCollection : IEnumerable
	{
		private readonly List<object> values;

		internal PropertyValueCollection( List<object> values )
		{
			this.values = values;
		}

		public object this[ int index ]
		{
			get { return values[ index ]; }
		}

		/// <summary>
		/// The single value, an array when there are several, null when there is none.
		/// </summary>
		public object Value
		{
			get
			{
				if( values.Count == 0 )
					return null;
				return values.Count == 1 ? values[ 0 ] : values.ToArray();
			}
		}

		public IEnumerator GetEnumerator()
		{
			return values.GetEnumerator();
		}
	}
}
