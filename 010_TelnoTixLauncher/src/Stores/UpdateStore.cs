/*
 * Shared list of update items, filled from the update response; AddDownloadItems replaces the
 * whole list each time. UpdateRequiredItems and UpdateRequired are recomputed on every read from
 * each item's current ShouldUpdate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelnoTix.Launcher.Extensions;
using TelnoTix.Launcher.WebRequest;

namespace TelnoTix.Launcher.Stores
{
    public class UpdateStore
    {
        public IEnumerable<UpdateItem> UpdateRequiredItems => UpdateItems.Where(x => x.ShouldUpdate);
        public bool UpdateRequired => UpdateRequiredItems.Safe().Any();
        public List<UpdateItem> UpdateItems { get; } = new();

        /// <summary>
        /// The primary item is the first one whose InstallPath is null or empty. First throws if
        /// there is none.
        /// </summary>
        public UpdateItem PrimaryItem => UpdateItems.First(x => string.IsNullOrEmpty(x.InstallPath));
        public string PrimaryExecutablePath => PrimaryItem.FullExecutablePath;
        public string PrimaryProcessName => Path.GetFileNameWithoutExtension(PrimaryItem.ExecutableName);

        public void AddDownloadItems(IEnumerable<UpdateItem> updateItems)
        {
            UpdateItems.Clear();
            UpdateItems.AddRange(updateItems);
        }
    }
}
