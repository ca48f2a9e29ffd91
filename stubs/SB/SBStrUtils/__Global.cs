// Stands in for the library's SBStrUtils unit, which the files import and call nothing from.
namespace SBStrUtils
{
	public partial class __Global
	{
	}
}
