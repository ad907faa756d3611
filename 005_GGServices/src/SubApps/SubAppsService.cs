using System.Data;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;

namespace GG.Services.SubApps;

/// <summary>
/// The sub-apps as the sub_apps table records them. Only the read part is here so far.
/// </summary>
public class SubAppsService : ISubAppsService
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    public SubAppsService(IDbContextScopeFactory dbContextScopeFactory)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
    }

    public SubApp GetSubApp(string subAppName)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        return dbContextScope.DbContexts.Get<IGGDbContext>().SubApps.First(subApp => subApp.Name == subAppName);
    }

    public void EnableSubApp(string subAppName, string[] args) => throw new NotImplementedException();

    public void DisableSubApp(string subAppName) => throw new NotImplementedException();

    public bool IsSubAppRunning(string subAppName) => throw new NotImplementedException();
}
