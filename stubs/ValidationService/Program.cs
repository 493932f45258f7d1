// Stand-in for the web product's validation web service at
// http://localhost/AFWValidationSrvc/ValidateAFWServer.asmx: the SOAP 1.1 call ValidateUser
// answers the account the service runs as (domain\user); other paths answer 404. It prints
// "Listening" once it accepts calls and runs until it is stopped.
using System;
using System.Net;
using System.Text;
using System.Xml;

namespace ValidationService
{
	static class Program
	{
		const string ServicePath = "/AFWValidationSrvc/ValidateAFWServer.asmx";
		const string Namespace = "http://tempuri.org/";
		const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		static void Main()
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( "http://localhost:80/" );
			listener.Start();
			Console.WriteLine( "Listening" );
			while( true )
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer( context );
				}
				catch( Exception exc )
				{
					Console.Error.WriteLine( exc );
				}
				context.Response.Close();
			}
		}

		static void Answer( HttpListenerContext context )
		{
			HttpListenerResponse response = context.Response;
			if( !string.Equals( context.Request.Url.AbsolutePath, ServicePath, StringComparison.OrdinalIgnoreCase ) )
			{
				response.StatusCode = 404;
				return;
			}
			XmlDocument request = new XmlDocument();
			request.Load( context.Request.InputStream );
			XmlNamespaceManager names = new XmlNamespaceManager( request.NameTable );
			names.AddNamespace( "soap", SoapNamespace );
			names.AddNamespace( "s", Namespace );
			string body;
			if( request.SelectSingleNode( "/soap:Envelope/soap:Body/s:ValidateUser", names ) != null )
			{
				string account = Environment.UserDomainName + "\\" + Environment.UserName;
				body = "<ValidateUserResponse xmlns=\"" + Namespace + "\"><ValidateUserResult>" + System.Security.SecurityElement.Escape( account ) + "</ValidateUserResult></ValidateUserResponse>";
			}
			else
			{
				response.StatusCode = 500;
				body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown call.</faultstring></soap:Fault>";
			}
			byte[] bytes = Encoding.UTF8.GetBytes( "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNamespace + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>" );
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write( bytes, 0, bytes.Length );
		}
	}
}
