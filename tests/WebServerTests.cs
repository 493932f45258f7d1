using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Act.Shared.Windows.Forms;
using Xunit;

namespace MibeNo.Tests
{
	public class WebServerTests : HostTest
	{
		private static Process StartService()
		{
			Process service = Process.Start( new ProcessStartInfo( "mono", Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ValidationService.exe" ) ) { UseShellExecute = false, RedirectStandardOutput = true } );
			Assert.Equal( "Listening", service.StandardOutput.ReadLine() );
			return service;
		}

		[Fact]
		public void TestWebServer_ServiceAnswers_SucceedsAndOpensUserAccountTab()
		{
			SetPreference( AdminPlugin.Pref_ErrorMessage, Strings.GetString( "Banner_Page0" ) );
			Process service = StartService();
			try
			{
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
				service.Kill();
			}
		}
	}
}
