/*
 * Role name constants; each value equals its own identifier through nameof, so renaming a constant
 * also changes the string compared with role names.
 */
namespace Solo.Butler.Authorization.Models;

public static class ApplicationRole
{
    public const string Admin = nameof(Admin);
    public const string ReadOnlyImpersonator = nameof(ReadOnlyImpersonator);
    public const string Impersonator = nameof(Impersonator);
    public const string OrgUnitsRolesEditor = nameof(OrgUnitsRolesEditor);
    public const string OrgStructureImporter = nameof(OrgStructureImporter);
    public const string OrgStructureEditor = nameof(OrgStructureEditor);
    public const string MdmEditor = nameof(MdmEditor);
}
