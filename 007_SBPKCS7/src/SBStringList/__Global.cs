/*
 * Empty global-scope class; its private constructor prevents creating any instances.
 */
namespace SBStringList
{
    #region Global methods
    // Global scope
    public sealed partial class __Global
    {
        private __Global()
        {
        }
    }
    #endregion
}
