/*
 * Always returns a new User with Id 1, without looking anything up.
 */
using GG.Models.Users;

namespace GG.Services.Users;

public class UserService : IUserService
{
    public User GetCurrentUser()
    {
        return new User() { Id = 1 };
    }
}
