namespace Solo.Butler.Options;

/// <summary>
/// Login and password of the service's account: the confidential client's id and secret, and the
/// system account that SystemTokenProvider signs in with.
/// </summary>
public sealed class ServiceAccountCredentials
{
	public string Login { get; set; }
	public string Password { get; set; }
}
