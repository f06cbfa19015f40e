// Stand-in for the platform's sign-in: "Authorization: Bearer <login>" signs the caller in as that login, unchecked.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Host;

public class LoginAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string SchemeName = "Bearer";

    public LoginAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    {
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var header = Request.Headers.Authorization.ToString();
        if (!header.StartsWith(SchemeName + " ", StringComparison.OrdinalIgnoreCase) || header.Length <= SchemeName.Length + 1)
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var login = header[(SchemeName.Length + 1)..].Trim();
        var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, login) }, SchemeName);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
    }
}
