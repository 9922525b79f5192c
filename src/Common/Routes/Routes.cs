namespace Solo.Butler.Common.Routes;

/// <summary>
/// Relative service paths, to be combined with a base address before sending.
/// </summary>
internal static class Routes
{
	/// <summary>
	/// Routes that are only related to public API.
	/// </summary>
	public static class Public
	{
		/// <summary>
		/// Each access builds a new Uri instance; values never change.
		/// </summary>
		public static Uri? Login => new("public/api/v1/user/login", UriKind.Relative);

		public static Uri? Logout => new("public/api/v1/user/logout", UriKind.Relative);

		public static Uri? RefreshToken => new("public/api/v1/user/refreshToken", UriKind.Relative);

		public static Uri? SubscribeToNotifications => new("public/api/v1/user/notifications/subscribe", UriKind.Relative);

		public static Uri? PublicKey => new("public/api/v1/services/publicKey", UriKind.Relative);
	}

	/// <summary>
	/// Routes only related to mobile app.
	/// </summary>
	public static class Mobile
	{
		public static Uri? Login => new("mobile/api/v1/user/login", UriKind.Relative);
	}

	/// <summary>
	/// Routes only related to tablet client app.
	/// </summary>
	public static class Tablet
	{
		/// <summary>
		/// Tablet and collector logins use service-specific path segments, unlike the public and
		/// mobile ones.
		/// </summary>
		public static Uri? Login => new("tablet/api/v1/userClientTabletService/login", UriKind.Relative);
	}

	/// <summary>
	/// Routes only related to collector client app.
	/// </summary>
	public static class Collector
	{
		public static Uri? Login => new("collector/api/v1/userClientCollectorService/login", UriKind.Relative);
	}
}
