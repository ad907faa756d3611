using System.IO.Abstractions;
using GG.Services.ApplicationConfiguration;

namespace GG.Services.AppID
{
    /// <summary>
    /// Each identifier is a GUID kept in a file of the data folder (the engine's in engine_guid.txt,
    /// which the update service proxy reads too), made the first time it is asked for.
    /// </summary>
    public class AppIDService : IAppIDService
    {
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly Lock _lock = new();

        public AppIDService(IFileSystem fileSystem, IApplicationConfigurationService applicationConfigurationService)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
        }

        public string EngineID => ReadOrCreate("engine_guid.txt");

        public string AnonymousID => ReadOrCreate("anonymous_id.txt");

        private string ReadOrCreate(string fileName)
        {
            lock (_lock)
            {
                var path = _fileSystem.Path.Combine(_applicationConfigurationService.DataPath, fileName);
                if (_fileSystem.File.Exists(path))
                {
                    return _fileSystem.File.ReadAllText(path).Trim();
                }

                var id = Guid.NewGuid().ToString();
                _fileSystem.Directory.CreateDirectory(_applicationConfigurationService.DataPath);
                _fileSystem.File.WriteAllText(path, id);
                return id;
            }
        }
    }
}
