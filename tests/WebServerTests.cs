/*
 * Tests the admin panel's web server check button against a `ValidationService.exe` process
 * started under mono. `StartService` blocks until the process prints `Listening`, so clicks never
 * race its startup. The success test expects one message, a collapsed banner and an enabled user
 * account tab. The failure test clicks three times under different conditions and compares the
 * three messages in click order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using System.Windows.Forms;
using Act.Shared.Windows.Forms;
using Xunit;

namespace MibeNo.Tests
{
	public class WebServerTests : HostTest
	{
		private static Process StartService()
		{
			// Standard output is redirected so the readiness line can be read.
			Process service = Process.Start( new ProcessStartInfo( "mono", Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ValidationService.exe" ) ) { UseShellExecute = false, RedirectStandardOutput = true } );
			Assert.Equal( "Listening", service.StandardOutput.ReadLine() );
			return service;
		}

		[Fact]
		public void TestWebServer_ServiceAnswers_SucceedsAndOpensUserAccountTab()
		{
			// Stores an error first, so a collapsed banner proves a successful check clears it.
			SetPreference( AdminPlugin.Pref_ErrorMessage, Strings.GetString( "Banner_Page0" ) );
			Process service = StartService();
			try
			{
				// One queued `Message()` answers the single box; `Single()` fails if more appear.
				using( Dialogs dialogs = new Dialogs().Message() )
				{
					AdminPanel panel = OpenPanel();
					Field<Button>( panel, "btnTestWebServer" ).PerformClick();

					Assert.Equal( Strings.GetString( "Success" ) + "\n" + Strings.GetString( "NonServerOSMsg" ), dialogs.Messages.Single() );
					Assert.Equal( HidingInfoArea.DisplayStatus.Collapsed, Field<HidingInfoArea>( panel, "errorInfoArea" ).CurrentDisplayStatus );
					Assert.True( Field<TabPage>( panel, "userAccountPage" ).Enabled );
					Assert.Contains( "ASP.NET account name: " + Environment.UserDomainName + "\\" + Environment.UserName, Log );
				}
			}
			finally
			{
				// Killed in `finally` so the service does not outlive a failed assertion.
				service.Kill();
			}
		}

		[Fact]
		public void TestWebServer_Failures_ShowTheirMessageAndBanner()
		{
			string notRunning = Strings.GetString( "WebSiteNotRunning" );
			// On OS major version 6 the expected not-running text has an extra paragraph.
			if( Environment.OSVersion.Version.Major == 6 )
				notRunning += "\n\n" + Strings.GetString( "VistaSP1" );
			// One queued message per click of the three below.
			using( Dialogs dialogs = new Dialogs().Message().Message().Message() )
			{
				AdminPanel panel = OpenPanel();
				Button test = Field<Button>( panel, "btnTestWebServer" );
				// First click, made before any server or service is running.
				test.PerformClick();
				Assert.Equal( Strings.GetString( "Banner_Page0" ), Field<HidingInfoArea>( panel, "errorInfoArea" ).Text );
				Assert.Equal( HidingInfoArea.DisplayStatus.Expanded, Field<HidingInfoArea>( panel, "errorInfoArea" ).CurrentDisplayStatus );
				Assert.False( Field<TabPage>( panel, "userAccountPage" ).Enabled );

				// Answers one request on port 80 with 404; `BeginGetContext` is registered only
				// once.
				HttpListener notFound = new HttpListener();
				notFound.Prefixes.Add( "http://localhost:80/" );
				notFound.Start();
				notFound.BeginGetContext( result => { HttpListenerContext context = notFound.EndGetContext( result ); context.Response.StatusCode = 404; context.Response.Close(); }, null );
				test.PerformClick();
				notFound.Close();

				Process service = StartService();
				// This key makes the third click report SharePoint. Deleting with `false` does not
				// throw if the tree is absent, and it removes all of `Shared Tools`.
				Registry.LocalMachine.CreateSubKey( @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0" ).SetValue( "SharePoint", "Installed" );
				try
				{
					test.PerformClick();
				}
				finally
				{
					Registry.LocalMachine.DeleteSubKeyTree( @"SOFTWARE\Microsoft\Shared Tools", false );
					service.Kill();
				}
				// The not-running, 404 and SharePoint conditions map to these messages in order.
				Assert.Equal( new[] { notRunning, Strings.GetString( "MissingASPNETAccount" ), Strings.GetString( "SharepointInstalled" ) }, dialogs.Messages );
			}
		}
	}
}
