// Stands in for the library's SBSimpleSSL unit (not shipped), which the HTTPS client's callers import; the TLS itself is .NET's.
namespace SBSimpleSSL
{
	public partial class __Global
	{
	}
}
