using Microsoft.AspNetCore.Authorization;

namespace Solo.Butler.Authorization;

/// <summary>
/// Атрибут авторизации по ролям.
/// </summary>
/// <remarks>
/// Учетная запись пользователя должна содержать claims <see cref="ClaimsIdentity.DefaultRoleClaimType"/> для проверки.
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class AuthorizeByRolesAttribute : AuthorizeAttribute
{
	/// <inheritdoc cref="AuthorizeByRolesAttribute"/>
	public AuthorizeByRolesAttribute(params string[] allowedRoles)
	{
		// Roles are joined with commas, which ASP.NET Core reads as "any of these roles". A role
		// name that itself contains a comma would be split in two.
		Roles = string.Join(",", allowedRoles);
	}
}
