/*
 * Holds the login and password the integration account signs in with.
 */
namespace Solo.Butler.Options;

public sealed class IntegrationAccountCredentials
{
	public string Login { get; set; }
	public string Password { get; set; }
}
