/*
 * Declares fetching the current user as a User model.
 */
using GG.Models.Users;

namespace GG.Services.Users;

public interface IUserService
{
    User GetCurrentUser();
}
