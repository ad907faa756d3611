using System.Reflection;
using System.Runtime.Loader;

namespace GG.Services.DeviceModuleLoader;

/// <summary>
/// Collectible context, so a plugin and its dependencies can be unloaded once nothing references
/// them.
/// </summary>
public class PluginLoadContext : AssemblyLoadContext
{
    private readonly AssemblyDependencyResolver _resolver;

    /// <summary>
    ///     Collectible load context that resolves a plugin's managed and unmanaged dependencies relative to the
    ///     plugin binary.
    /// </summary>
    /// <param name="pluginPath">Path to the plugin binary</param>
    public PluginLoadContext(string pluginPath) : base(true)
    {
        _resolver = new AssemblyDependencyResolver(pluginPath);
    }

    public Assembly Load(string pluginAssemblyPath)
    {
        return LoadFromAssemblyPath(pluginAssemblyPath);
    }

    /// <summary>
    /// Returning null defers to the default context, so assemblies the plugin's deps file doesn't
    /// list, such as the shared interface assembly, resolve to the host's copy.
    /// </summary>
    protected override Assembly? Load(AssemblyName assemblyName)
    {
        string? assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
        
        if (assemblyPath != null)
        {
            return LoadFromAssemblyPath(assemblyPath);
        }

        return null;
    }

    protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
    {
        string? libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        
        if (libraryPath != null)
        {
            return LoadUnmanagedDllFromPath(libraryPath);
        }

        // IntPtr.Zero hands resolution back to the runtime's default native library search.
        return IntPtr.Zero;
    }
}
