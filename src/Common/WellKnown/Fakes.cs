namespace Solo.Butler.Common.WellKnown;

/// <summary>
/// Values the fake mode (UseFakes) answers with.
/// </summary>
public static class Fakes
{
    /// <summary>
    /// An unsigned JWT of the fake user that FakeUserApiClient returns (user_id, nameid, email,
    /// login_provider Basic, account_type User, role Admin), expiring in 2100.
    /// </summary>
    public const string Token =
        "eyJhbGciOiJub25lIiwidHlwIjoiSldUIn0." +
        "eyJ1c2VyX2lkIjoiMjVmYTFiZDMtODkwMi00OWUxLTlmOGQtNzQxMDMwMzBhY2Q3IiwibmFtZWlkIjoidGVzdCB1c2VyIiwiZW1haWwiOiJzYW1wbGVAbWFpbC5ydSIsImxvZ2luX3Byb3ZpZGVyIjoiQmFzaWMiLCJhY2NvdW50X3R5cGUiOiJVc2VyIiwicm9sZSI6IkFkbWluIiwiZXhwIjo0MTAyNDQ0ODAwfQ.";

    /// <summary>
    /// An RSA public key in PEM whose private half nobody keeps.
    /// </summary>
    public const string PublicKey = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAktySAgV6zaiXjxYyRzAN
        NgfATR4n/pUF2IUFb7xJbnglquxNJYZLpn48ipMoXLPq30NxVe87xXH3xuFcSeyW
        oV7MBASikM0B2/tRMc4RqQ0IZjaCVgmkqPSc14NTiub4JVIfBBOeH7SKB7kq4tt6
        QGt6zNSdyfdd+5669yqjm/d1t9mZPUjsiRttDy5rq125mDaY8E2IO/GbEoaHtK/m
        WAF7iasUpmnieTKAZ0n4eXwrhJABr7yO5ywpIsrbRRpzL38je1SjDhHeOADm5wPt
        38x6h1Vmt9aYHGh1nSvRXRZIKxsSiAd3di9tH3Fomag+Zh2tS2RMlkUVDJPdCcv7
        JQIDAQAB
        -----END PUBLIC KEY-----
        """;
}
