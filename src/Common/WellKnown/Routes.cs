/*
 * Relative endpoint paths grouped by API prefix (public, service, mobile, tablet, collector), plus
 * a hash route for the login page. Each member is a getter that builds a new Uri on every access.
 * Every path except Hash.Login lacks a leading slash, so it resolves under the base address's
 * path.
 */
namespace Solo.Butler.Common.WellKnown;

internal static class Routes
{
    public static class Hash
    {
        /// <summary>
        /// The leading slash replaces the base path: a base with path /app/ resolves to path / with
        /// fragment #/login.
        /// </summary>
        public static Uri Login => new("/#/login", UriKind.Relative);
    }

    public static class Public
    {
        /// <summary>
        /// With a base whose path is /app/, this resolves to /app/public/api/v1/user; a base
        /// without a trailing slash loses its last segment.
        /// </summary>
        public static Uri User => new("public/api/v1/user", UriKind.Relative);
        public static Uri UserInfo => new("public/api/v1/user/info", UriKind.Relative);
        public static Uri Login => new("public/api/v1/user/login", UriKind.Relative);
        public static Uri Logout => new("public/api/v1/user/logout", UriKind.Relative);

        /// <summary>
        /// Same path as Logout; the attribute names the service-prefixed route to use instead.
        /// </summary>
        [Obsolete("Use Services.InitiateLogout instead")]
        public static Uri InitiateLogout => new("public/api/v1/user/logout", UriKind.Relative);

        [Obsolete("Use Services.ExchangeAuthorizationCode instead")]
        public static Uri ExchangeAuthorizationCode =>
            new("public/api/v1/user/exchangeAuthorizationCode", UriKind.Relative);


        [Obsolete("Use Services.RefreshUserToken instead")]
        public static Uri RefreshToken => new("public/api/v1/user/refreshToken", UriKind.Relative);

        /// <summary>
        /// This public key path sits under services, while Services.PublicKey has no such segment.
        /// </summary>
        [Obsolete("Use Services.PublicKey instead")]
        public static Uri PublicKey => new("public/api/v1/services/publicKey", UriKind.Relative);

        public static Uri SubscribeToNotifications => new("public/api/v1/user/notifications/subscribe",
            UriKind.Relative);

        public static Uri AuthenticationType => new("public/api/v1/user/getAuthenticationType", UriKind.Relative);

        public static Uri AuthenticationMethods =>
            new("public/api/v1/user/getAuthenticationMethods", UriKind.Relative);
    }

    /// <summary>
    /// Service-to-service endpoints; several stand in for the obsolete public ones above.
    /// </summary>
    public static class Services
    {
        public static Uri PublicKey => new("service/api/v1/publicKey", UriKind.Relative);
        public static Uri UserInfo => new("service/api/v1/user/info", UriKind.Relative);
        public static Uri RequestPasswordReset => new("service/api/v1/user/requestPasswordReset", UriKind.Relative);
        public static Uri InitiateLogout => new("service/api/v1/user/initiateLogout", UriKind.Relative);
        public static Uri RefreshUserToken => new("service/api/v1/user/refreshToken", UriKind.Relative);

        public static Uri ExchangeAuthorizationCode =>
            new("service/api/v1/user/exchangeAuthorizationCode", UriKind.Relative);

        /// <summary>
        /// Login and token refresh under the account segment instead of user.
        /// </summary>
        public static class Account
        {
            public static Uri Login => new("service/api/v1/account/login", UriKind.Relative);
            public static Uri RefreshToken => new("service/api/v1/account/refreshToken", UriKind.Relative);
        }
    }

    /// <summary>
    /// Mobile, tablet and collector each expose the same User and Login pair under their own
    /// prefix.
    /// </summary>
    public static class Mobile
    {
        public static Uri User => new("mobile/api/v1/user", UriKind.Relative);
        public static Uri Login => new("mobile/api/v1/user/login", UriKind.Relative);
    }

    public static class Tablet
    {
        public static Uri User => new("tablet/api/v1/user", UriKind.Relative);
        public static Uri Login => new("tablet/api/v1/user/login", UriKind.Relative);
    }

    public static class Collector
    {
        public static Uri User => new("collector/api/v1/user", UriKind.Relative);
        public static Uri Login => new("collector/api/v1/user/login", UriKind.Relative);
    }
}
