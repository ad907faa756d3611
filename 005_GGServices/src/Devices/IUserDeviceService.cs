/*
 * Declares listing a user's devices and adding one by id with its connection time, returning a
 * bool.
 */
using GG.Models.Devices;
using System;
using System.Collections.Generic;

namespace GG.Services.Devices
{
    public interface IUserDeviceService
    {
        IReadOnlyList<Device> GetDevices();

        bool AddDevice(int deviceId, DateTimeOffset connectedAt);
    }
}
