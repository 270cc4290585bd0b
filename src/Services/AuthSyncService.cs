/*
 * Keeps the signed-in user's Join record in UtenteData. GetJoinUserInfoAsync loads it from the
 * API, or builds an unregistered one from the sign-in claims. SaveCurrentUserAsync creates or
 * updates it and, only on success, replaces the cache and raises SyncedUserUpdated. LogoutAsync
 * and Dispose clear local state only.
 */
using System.Net;
using System.Security.Claims;
using AutoMapper;
using Microsoft.AspNetCore.Components.Authorization;
using ModelData.Dto;
using JoinWebUI.Models;

namespace JoinWebUI.Services
{
    /// <summary>
    /// Reads and stores the signed-in user's Join record through the API.
    /// </summary>
    public class AuthSyncService : IAuthSyncService, IDisposable
    {
        private readonly JoinWebApiClient _apiClient;
        private readonly IMapper _mapper;
        private readonly AuthenticationStateProvider _authState;

        public AuthSyncService(JoinWebApiClient apiClient, IMapper mapper, AuthenticationStateProvider authState)
        {
            _apiClient = apiClient;
            _mapper = mapper;
            _authState = authState;
        }

        /// <summary>
        /// Null until a load or a successful save, and null again after LogoutAsync or a failed
        /// load, despite its non-nullable type.
        /// </summary>
        public UtenteModel UtenteData { get; set; } = null!;

        public event EventHandler? SyncedUserUpdated;

        /// <summary>
        /// The caller's record; for a signed-in caller with no record yet, a new user (empty Id) with
        /// the sign-in's e-mail and roles, to be registered; null when the API gives neither.
        /// </summary>
        public async Task<UtenteModel> GetJoinUserInfoAsync()
        {
            var result = await _apiClient.JsonGetAsync<UtenteModel>("utenti/get-utente-attuale");
            // Any failure clears the cached user first, so a stale record never survives a failed
            // load. A transport error leaves ResponseStatusCode null, and the method returns null.
            UtenteData = result.Success ? result.ResponseContentData! : null!;
            // Only 404 counts as signed in but not registered. The new model keeps an empty Id, so
            // saving it needs updateExisting false, which sends a POST. Email comes from the email
            // claim or is empty, and Auth0Roles gets one entry per role claim.
            if (result.ResponseStatusCode == HttpStatusCode.NotFound)
            {
                var user = (await _authState.GetAuthenticationStateAsync()).User;
                UtenteData = new UtenteModel
                {
                    Email = user.FindFirst("email")?.Value ?? string.Empty,
                    Auth0Roles = user.FindAll(ClaimTypes.Role).Select(c => c.Value).ToList()
                };
            }
            return UtenteData;
        }

        public async Task<bool> SaveCurrentUserAsync(UtenteModel user, bool updateExisting)
        {
            var dto = _mapper.Map<UtenteDto>(user);
            // updateExisting picks PUT utenti/{Id} for an existing record or POST utenti for a new
            // one. The DTO comes from the registered AutoMapper profiles.
            var result = updateExisting
                ? await _apiClient.JsonPutAsync("utenti", user.IdString, dto)
                : await _apiClient.JsonPostAsync("utenti", dto);
            // The cache keeps the very instance passed in, not a copy, and subscribers run
            // synchronously before the method returns.
            if (result.Success)
            {
                UtenteData = user;
                SyncedUserUpdated?.Invoke(this, EventArgs.Empty);
            }
            return result.Success;
        }

        public Task LogoutAsync()
        {
            // Clears only the cached user; the sign-in session is not touched here.
            UtenteData = null!;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Drops all subscribers, so the disposed service holds no handlers.
            SyncedUserUpdated = null;
        }
    }
}
