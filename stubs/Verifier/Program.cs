// Stand-in for the web product's database-access verifier, which the plug-in starts from the
// install folder as the web app's Windows account. "VerifyDBAccess folder" checks that the folder
// can be written; "VerifyDBAccess host database user password" logs on to the database through
// the host SDK and checks that each of its supplemental folders can be written. Exit code 0 when
// all holds, 1 otherwise, with a line saying what failed.
using System;
using System.IO;
using Act.Framework;
using Act.Framework.SupplementalFiles;

namespace Verifier
{
	static class Program
	{
		static int Main( string[] args )
		{
			try
			{
				if( args.Length == 1 )
				{
					CheckWritable( args[ 0 ] );
				}
				else if( args.Length == 4 )
				{
					ActFramework framework = new ActFramework();
					framework.LogOn( args[ 2 ], args[ 3 ], args[ 0 ], args[ 1 ] );
					foreach( SupplementalType type in Enum.GetValues( typeof( SupplementalType ) ) )
					{
						CheckWritable( framework.SupplementalFileManager.Workgroup.GetTypePath( type, true ) );
					}
					framework.LogOff();
				}
				else
				{
					Console.WriteLine( "Usage: VerifyDBAccess folder | VerifyDBAccess host database user password" );
					return 1;
				}
			}
			catch( Exception exc )
			{
				Console.WriteLine( exc.Message );
				return 1;
			}
			Console.WriteLine( "Access verified." );
			return 0;
		}

		static void CheckWritable( string folder )
		{
			string file = Path.Combine( folder, Path.GetRandomFileName() );
			File.WriteAllText( file, "" );
			File.Delete( file );
		}
	}
}
