namespace C1.Util.Licensing {
/// <summary>
/// License validation status.
/// </summary>
internal enum LicenseStatus
{
    /// <summary>
    /// License is valid.
    /// </summary>
    Valid,

    /// <summary>
    /// License expired.
    /// </summary>
    Expired,

    /// <summary>
    /// License is using evaluation key.
    /// </summary>
    Unlicensed
}
}
