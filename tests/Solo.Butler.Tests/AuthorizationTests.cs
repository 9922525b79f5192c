/*
 * Tests the authorization attributes and named policies end to end. AttributesController puts one
 * attribute or policy on each route. The theory starts the service with the Stub's settings and
 * calls each route three times: with a token for stub.Alice, with one for stub.Bob, and with none.
 * Every route refuses the tokenless call with 401. All routes except the integration-accounts
 * policy admit Alice and forbid Bob; that policy reverses the pair.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Solo.Butler.Authorization;
using Solo.Butler.Authorization.Models;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Tests;

[ApiController]
[Route("attributes")]
public sealed class AttributesController : ControllerBase
{
    /// <summary>
    /// The one identifier both identifier attributes admit. The theory expects 200 for stub.Alice
    /// and 403 for stub.Bob on those routes, so this value has to match stub.Alice's id.
    /// </summary>
    public const string AliceId = "0b6f2a52-8f1e-4f0e-9a53-1f6c2f0a7a11";

    [HttpGet("byAccountType"), AuthorizeByAccountType(AccountType.User)]
    public string ByAccountType() => "ok";

    [HttpGet("accountType"), AuthorizeAccountType(AccountType.User)]
    public string AccountTypeFilter() => "ok";

    [HttpGet("byIdentifiers"), AuthorizeByIdentifiers(AliceId)]
    public string ByIdentifiers() => "ok";

    [HttpGet("identifiers"), AuthorizeIdentifiers(AliceId)]
    public string Identifiers() => "ok";

    [HttpGet("byRoles"), AuthorizeByRoles(ApplicationRole.Admin)]
    public string ByRoles() => "ok";

    /// <summary>
    /// Takes the attribute and role enum from the Authentication namespace rather than the imported
    /// Authorization one, so both forms have to meet the same expectations.
    /// </summary>
    [HttpGet("byRoleEnum"), Authentication.AuthorizeByRoles(Authentication.Models.ApplicationRole.Admin)]
    public string ByRoleEnum() => "ok";

    [HttpGet("rolesStrict"), AuthorizeRolesStrict(ApplicationRole.Admin)]
    public string RolesStrict() => "ok";

    [HttpGet("usersOnly"), Authorize(Policy = ButlerPolicy.UsersOnly)]
    public string UsersOnly() => "ok";

    [HttpGet("integrationAccountsOnly"), Authorize(Policy = ButlerPolicy.IntegrationAccountsOnly)]
    public string IntegrationAccountsOnly() => "ok";
}

/// <summary>
/// Alice is a User with the Admin role; Bob an Integration account with no roles.
/// </summary>
public sealed class AuthorizationTests(Stub stub) : IClassFixture<Stub>
{
    [Theory]
    [InlineData("byAccountType", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("accountType", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("byIdentifiers", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("identifiers", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("byRoles", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("byRoleEnum", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("rolesStrict", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("usersOnly", HttpStatusCode.OK, HttpStatusCode.Forbidden)]
    [InlineData("integrationAccountsOnly", HttpStatusCode.Forbidden, HttpStatusCode.OK)]
    public async Task Attributes_and_policies_allow_refuse_and_ask_to_sign_in(string route, HttpStatusCode alice, HttpStatusCode bob)
    {
        // Each route case starts its own service from the same settings, so no state carries over
        // between rows.
        await using var app = await Service.StartAsync(Service.Settings(stub));

        Assert.Equal(alice, (await app.SendAsync(HttpMethod.Get, $"/attributes/{route}", stub.TokenFor(stub.Alice))).StatusCode);
        Assert.Equal(bob, (await app.SendAsync(HttpMethod.Get, $"/attributes/{route}", stub.TokenFor(stub.Bob))).StatusCode);
        // A request with no token must end in 401, not the 403 that a signed-in but refused caller
        // gets.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.SendAsync(HttpMethod.Get, $"/attributes/{route}")).StatusCode);
    }
}
