/*
 * Contract for the synced signed-in user: it holds a UtenteModel, fetches user info, saves a user
 * with an updateExisting flag and reports success as a bool, raises SyncedUserUpdated, and handles
 * logout and disposal.
 */
using QuataNia.ModelData;
using JoinWebUI.Models;

namespace JoinWebUI.Services
{
    public interface IAuthSyncService
    {
        UtenteModel UtenteData { get; set; }

        Task<UtenteModel> GetJoinUserInfoAsync();

        Task<bool> SaveCurrentUserAsync(UtenteModel user, bool updateExisting);

        event EventHandler SyncedUserUpdated;

        Task LogoutAsync();

        void Dispose();
    }

}
