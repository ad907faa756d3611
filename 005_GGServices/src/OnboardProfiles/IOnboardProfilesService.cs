namespace GG.Services.OnboardProfiles;

/// <summary>
/// Has no members: the service works from the module loader's events it subscribes to.
/// </summary>
public interface IOnboardProfilesService
{
}
