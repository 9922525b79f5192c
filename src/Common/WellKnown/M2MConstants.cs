namespace Solo.Butler.Common.WellKnown;

/// <summary>
/// M2M (machine-to-machine) related constants used to identify internal service calls.
/// </summary>
public static class M2MConstants
{
    /// <summary>
    /// Application setting name for configured Service Account Id.
    /// </summary>
    public const string ServiceAccountIdSetting = "solo:service_account_id";

    /// <summary>
    /// Application setting name for configured legacy user account id.
    /// </summary>
    public const string LegacyUserAccountIdSetting = "solo:legacy_user_account_id";

    /// <summary>
    /// Target service scope names.
    /// </summary>
    public const string SoloScope = "solo.api";
    /// <summary>
    /// Scope names are compared ordinally (case-sensitive) in the sets below, so a caller's
    /// requested scope must match these strings exactly.
    /// </summary>
    public const string OrgStructureScope = "org-structure.api";
    public const string MdmScope = "mdm.api";
    public const string ButlerScope = "butler.api";
    /// <summary>
    /// Also listed in TargetScopes but not in LegacyDefaultScopes, so legacy callers only get it
    /// when it is requested explicitly.
    /// </summary>
    public const string BridgeScope = "1c-bridge.api";

    /// <summary>
    /// Resource (audience) used for the 1С Bridge scope.
    /// </summary>
    public const string BridgeAudience = "1c-bridge.api";

    /// <summary>
    /// Maps a scope to its resource (audience). Only the bridge scope has its own audience
    /// constant; every other scope is returned unchanged, as is any unknown string.
    /// </summary>
    public static string GetResource(string scope) =>
        scope == BridgeScope ? BridgeAudience : scope;

    /// <summary>
    /// Default scopes for legacy callers. This set deliberately
    /// excludes <see cref="BridgeScope"/>.
    /// </summary>
    public static readonly IReadOnlySet<string> LegacyDefaultScopes = new HashSet<string>(StringComparer.Ordinal)
    {
        SoloScope,
        OrgStructureScope,
        MdmScope,
        ButlerScope,
    };

    /// <summary>
    /// All target scopes supported for delegation.
    /// </summary>
    public static readonly IReadOnlySet<string> TargetScopes = new HashSet<string>(StringComparer.Ordinal)
    {
        SoloScope,
        OrgStructureScope,
        MdmScope,
        ButlerScope,
        BridgeScope,
    };
}
