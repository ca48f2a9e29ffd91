using SBUtils;
using SBConstants;


namespace SBTSPClient
{
}
