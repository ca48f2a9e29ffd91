// Stands in for the library's SBTypes unit, which the files import and call nothing from.
namespace SBTypes
{
	public partial class __Global
	{
	}
}
