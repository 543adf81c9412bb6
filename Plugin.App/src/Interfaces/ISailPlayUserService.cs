/*
 * Looks up a loyalty guest by card number or by phone number.
 */
using Clients.SailPlay.Models;

namespace Plugin.App.Interfaces
{
    public interface ISailPlayUserService
    {
        UserData GetUserData(string card);
        UserData GetUserDataByPhone(string phone);
    }
}
