using System;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace MibeNo
{
	/// <summary>
	/// Starts the web product's access verifier from the install folder as the web app's Windows
	/// account; its exit code tells whether that account can write where the web app needs to.
	/// </summary>
	public class RunCommandShellAs
	{
		private const string Verifier = "VerifyDBAccess.exe";

		/// <summary>
		/// Checks, as the account, that the database's supplemental folders can be written.
		/// </summary>
		public static bool RunDBVerification( string installPath, string domain, string userName, string password, string host, string dbName, string dbUser, string dbPassword, AdminLogger.Logger log )
		{
			return RunVerifier( installPath, domain, userName, password, new string[] { host, dbName, dbUser, dbPassword }, 2, log );
		}

		/// <summary>
		/// Starts the verifier as the account with the given arguments; only the first shown of them
		/// are logged, so no password reaches the log. True when it exits with 0.
		/// </summary>
		internal static bool RunVerifier( string installPath, string domain, string userName, string password, string[] arguments, int shown, AdminLogger.Logger log )
		{
			log.StartEntry( "RunCommandShellAs" );
			try
			{
				ProcessStartInfo info = new ProcessStartInfo( Path.Combine( installPath, Verifier ), "\"" + string.Join( "\" \"", arguments ) + "\"" );
				info.WorkingDirectory = installPath;
				info.UseShellExecute = false;
				info.CreateNoWindow = true;
				info.RedirectStandardOutput = true;
				info.Domain = domain;
				info.UserName = userName;
				info.Password = new SecureString();
				foreach( char c in password )
				{
					info.Password.AppendChar( c );
				}
				log.AddLog( domain + "\\" + userName + ": " + info.FileName + " " + string.Join( " ", arguments, 0, shown ), "Command" );
				using( Process process = Process.Start( info ) )
				{
					log.AddLog( process.StandardOutput.ReadToEnd(), "Output" );
					process.WaitForExit();
					log.AddLog( process.ExitCode.ToString(), "ExitCode" );
					return process.ExitCode == 0;
				}
			}
			catch( Exception exc )
			{
				log.AddLog( exc.Message, "Message" );
				return false;
			}
			finally
			{
				log.EndEntry();
			}
		}
	}
}
