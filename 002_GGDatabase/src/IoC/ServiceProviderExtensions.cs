using Microsoft.Extensions.DependencyInjection;

namespace GG.IoC.Extensions;

public static class ServiceProviderExtensions
{
    /// <summary>
    /// Builds T with the given arguments, taking its other constructor parameters from the provider.
    /// </summary>
    public static T CreateInstance<T>(this IServiceProvider services, params object[] args) =>
        ActivatorUtilities.CreateInstance<T>(services, args);
}
