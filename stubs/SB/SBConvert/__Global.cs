// Stands in for the library's SBConvert unit, which the charset units import and call nothing from.
namespace SBConvert
{
	public partial class __Global
	{
	}
}
