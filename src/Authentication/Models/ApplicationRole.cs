/*
 * Application roles; their enum names become the role strings used for authorization.
 */
namespace Solo.Butler.Authentication.Models;

public enum ApplicationRole
{
	Admin = 0,
	OrgUnitsRolesEditor = 1,
	ReadOnlyImpersonator = 2,
	Impersonator = 3,
	OrgStructureImporter = 4,
}
