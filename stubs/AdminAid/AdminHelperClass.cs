// Stand-in for the web product's COM admin helper. The panel creates it and hands it on, and
// nothing calls a member of it, so it is empty.
namespace AFWADMINAIDLib
{
	public class AdminHelperClass
	{
	}
}
