/*
 * Runs after the OIDC sign-in builds the user. When the account carries the role claim as a JSON
 * array, it replaces whatever role claims the base factory produced with one claim per array item.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace JoinWebUI.Services
{
    /// <summary>
    /// Gives each role of the token's role array a claim of its own, so that role checks see them.
    /// </summary>
    public class RolesClaimsPrincipalFactory : AccountClaimsPrincipalFactory<RemoteUserAccount>
    {
        public RolesClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor) : base(accessor) { }

        public override async ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account, RemoteAuthenticationUserOptions options)
        {
            var user = await base.CreateUserAsync(account, options);
            // Any other shape, such as a missing property, a single string or a non-array value,
            // leaves the base factory's claims unchanged.
            if (account != null && user.Identity is ClaimsIdentity identity
                && account.AdditionalProperties.TryGetValue(options.RoleClaim!, out var roles)
                && roles is JsonElement { ValueKind: JsonValueKind.Array } array)
            {
                // ToList copies the matches first, because removing claims while enumerating
                // FindAll would change the collection under the loop.
                foreach (var claim in identity.FindAll(options.RoleClaim!).ToList())
                    identity.RemoveClaim(claim);
                // Example: ["admin","editor"] yields two separate role claims, admin and editor,
                // so a role check succeeds for either.
                foreach (var role in array.EnumerateArray())
                    identity.AddClaim(new Claim(options.RoleClaim!, role.GetString()!));
            }
            return user;
        }
    }
}
