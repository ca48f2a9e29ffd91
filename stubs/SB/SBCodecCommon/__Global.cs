// Stands in for the library's SBCodecCommon unit, which the charset units import and call nothing from.
namespace SBCodecCommon
{
	public partial class __Global
	{
	}
}
