/*
 * Declares an empty sealed holder class that cannot be instantiated.
 */
using SBUtils;
using SBConstants;

namespace SBLicenseManager
{
    public sealed class __Global
    {
        private __Global() {}
    }
} // namespace SBLicenseManager
