// Stand-in for the CRM host's data framework (Act.Framework, Act.Data, the licence): logon to a
// database of the stand-in's own data, its users and roles, the user's preferences and the
// database's supplemental folders. The data is plain XML in the file the setting ACT_HOST_DATA
// names: <Host><Database name host version folder><User name password role/></Database></Host>;
// a relative folder is relative to that file, and preferences are kept beside it.
using System;
using System.IO;
using System.Xml;
using Act.Data;
using Act.Framework.Licensing;
using Act.Framework.SupplementalFiles;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "MibeNo.Tests" )]

namespace Act.Framework
{
	public class ActFramework
	{
		/// <summary>
		/// The database version this framework opens.
		/// </summary>
		public const string Version = "20.0";

		public ActFramework()
		{
			Roles = new RoleManager();
			LicenseManager = new LicenseManager();
		}

		public bool IsLoggedOn { get; private set; }
		public User CurrentUser { get; private set; }
		public RoleManager Roles { get; private set; }
		public LicenseManager LicenseManager { get; private set; }
		public PreferenceManager Preferences { get; private set; }
		public SupplementalFileManager SupplementalFileManager { get; private set; }

		public void LogOn( string user, string password, string host, string database )
		{
			string dataFile = Environment.GetEnvironmentVariable( "ACT_HOST_DATA" );
			XmlDocument doc = new XmlDocument();
			doc.Load( dataFile );
			XmlElement db = null;
			foreach( XmlElement candidate in doc.SelectNodes( "Host/Database" ) )
			{
				if( string.Equals( candidate.GetAttribute( "name" ), database, StringComparison.OrdinalIgnoreCase )
					&& string.Equals( candidate.GetAttribute( "host" ), host, StringComparison.OrdinalIgnoreCase ) )
					db = candidate;
			}
			if( db == null )
				throw new DatabaseNotFoundException( "The database " + database + " was not found on " + host + "." );
			if( db.GetAttribute( "version" ) != Version )
				throw new DatabaseVersionException( "The database " + database + " is of version " + db.GetAttribute( "version" ) + ", not " + Version + "." );
			foreach( XmlElement u in db.SelectNodes( "User" ) )
			{
				if( string.Equals( u.GetAttribute( "name" ), user, StringComparison.OrdinalIgnoreCase ) && u.GetAttribute( "password" ) == password )
				{
					string dataFolder = Path.GetDirectoryName( Path.GetFullPath( dataFile ) );
					CurrentUser = new User( u.GetAttribute( "name" ), (Role)Enum.Parse( typeof( Role ), u.GetAttribute( "role" ) ) );
					Preferences = new PreferenceManager( Path.Combine( dataFolder, "Preferences", CurrentUser.Name + ".xml" ) );
					SupplementalFileManager = new SupplementalFileManager( Path.Combine( dataFolder, db.GetAttribute( "folder" ) ) );
					IsLoggedOn = true;
					return;
				}
			}
			throw new InvalidLogonException( "The user name or password is not valid." );
		}

		public void LogOff()
		{
			IsLoggedOn = false;
		}
	}

	public enum Role
	{
		Standard,
		Administrator,
	}

	public class User
	{
		internal User( string name, Role role )
		{
			Name = name;
			Role = role;
		}

		public string Name { get; private set; }
		public Role Role { get; private set; }
	}

	public class RoleManager
	{
		public Role Role_Administrator
		{
			get { return Role.Administrator; }
		}
	}

	/// <summary>
	/// A PAD file names a database and its host: &lt;PAD host="..." database="..."/&gt;.
	/// </summary>
	public class PADFile
	{
		public string Host { get; private set; }
		public string DatabaseName { get; private set; }

		public void OpenPAD( string file )
		{
			XmlDocument doc = new XmlDocument();
			doc.Load( file );
			Host = doc.DocumentElement.GetAttribute( "host" );
			DatabaseName = doc.DocumentElement.GetAttribute( "database" );
		}
	}

	public class PreferenceManager
	{
		internal PreferenceManager( string file )
		{
			UserPreferences = new UserPreferences( file );
			PreferenceStorageProvider = new PreferenceStorageProvider( file );
		}

		public UserPreferences UserPreferences { get; private set; }
		public PreferenceStorageProvider PreferenceStorageProvider { get; private set; }
	}

	public class PreferenceStorageProvider
	{
		private readonly string file;

		internal PreferenceStorageProvider( string file )
		{
			this.file = file;
		}

		public string GetPreferenceFilePath()
		{
			return file;
		}
	}

	/// <summary>
	/// The user's preferences, read from and written to their file at each call.
	/// </summary>
	public class UserPreferences
	{
		private readonly string file;

		internal UserPreferences( string file )
		{
			this.file = file;
		}

		public string GetStringValue( string name, string defaultValue )
		{
			XmlElement pref = Find( Load(), name );
			return pref == null ? defaultValue : pref.GetAttribute( "value" );
		}

		public void SetStringValue( string name, string value )
		{
			XmlDocument doc = Load();
			XmlElement pref = Find( doc, name );
			if( pref == null )
			{
				pref = doc.CreateElement( "Preference" );
				pref.SetAttribute( "name", name );
				doc.DocumentElement.AppendChild( pref );
			}
			pref.SetAttribute( "value", value );
			Directory.CreateDirectory( Path.GetDirectoryName( file ) );
			doc.Save( file );
		}

		public int GetIntValue( string name, int defaultValue )
		{
			return int.Parse( GetStringValue( name, defaultValue.ToString() ) );
		}

		public void SetIntValue( string name, int value )
		{
			SetStringValue( name, value.ToString() );
		}

		public bool GetBoolValue( string name, bool defaultValue )
		{
			return bool.Parse( GetStringValue( name, defaultValue.ToString() ) );
		}

		public void SetBoolValue( string name, bool value )
		{
			SetStringValue( name, value.ToString() );
		}

		private XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			if( File.Exists( file ) )
				doc.Load( file );
			else
				doc.AppendChild( doc.CreateElement( "Preferences" ) );
			return doc;
		}

		private static XmlElement Find( XmlDocument doc, string name )
		{
			foreach( XmlElement pref in doc.DocumentElement.ChildNodes )
			{
				if( pref.GetAttribute( "name" ) == name )
					return pref;
			}
			return null;
		}
	}

	public class SupplementalFileManager
	{
		internal SupplementalFileManager( string folder )
		{
			Workgroup = new SupplementalFolder( folder );
		}

		public SupplementalFolder Workgroup { get; private set; }
	}

	/// <summary>
	/// A database's supplemental files: one folder per type below Path.
	/// </summary>
	public class SupplementalFolder
	{
		internal SupplementalFolder( string path )
		{
			Path = path;
		}

		public string Path { get; private set; }

		public string GetTypePath( SupplementalType type, bool create )
		{
			string path = System.IO.Path.Combine( Path, type.ToString() );
			if( create )
				Directory.CreateDirectory( path );
			return path;
		}
	}
}

namespace Act.Framework.SupplementalFiles
{
	public enum SupplementalType
	{
		Scribble,
		DecisionSupport,
		FormDef,
		WebAttax,
		TranslationTable,
		Forms,
		Controls,
		Worksheet,
		DocumentActions,
		Dashboard,
	}
}

namespace Act.Framework.Licensing
{
	/// <summary>
	/// The licence answers the lower tier; only the tests (InternalsVisibleTo) may set another.
	/// </summary>
	public class LicenseManager
	{
		public Act.Shared.Licensing.ProductTier ProductTier { get; internal set; }
	}
}

namespace Act.Shared.Licensing
{
	public enum ProductTier
	{
		Standard,
		Pro,
	}
}

namespace Act.Data
{
	public class InvalidLogonException : Exception
	{
		public InvalidLogonException( string message ) : base( message ) { }
	}

	public class DatabaseNotFoundException : Exception
	{
		public DatabaseNotFoundException( string message ) : base( message ) { }
	}

	public class DatabaseVersionException : Exception
	{
		public DatabaseVersionException( string message ) : base( message ) { }
	}
}
