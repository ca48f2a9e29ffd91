using SBUtils;
using SBConstants;
using SBASN1;
using SBAlgorithmIdentifier;
using SBASN1Tree;
using SBAES;

namespace SBAlgorithmIdentifier
{
}
