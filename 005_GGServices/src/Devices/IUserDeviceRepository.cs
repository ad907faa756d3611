using GG.Database.Entities;
using System;
using System.Collections.Generic;

namespace GG.Services.Devices
{
    /// <summary>
    /// Devices the user has ever connected.
    /// </summary>
    public interface IUserDeviceRepository
    {
        IEnumerable<UserDevice> GetAll();

        /// <summary>
        /// Returns whether the device was already linked; false when it was added.
        /// </summary>
        bool AddDevice(int deviceId, DateTimeOffset connectedAt);
    }
}
