/*
 * Contract for a device module: Initialize, Unload and Dispose for its lifetime, queries listing
 * which property keys can be read, written or reported as status, reads and writes of property
 * maps, and events for connection, connection errors, readiness and property or status changes.
 * Ordinary properties and status properties use separate key and value types, so status values
 * come only from GetCurrentStatusProperties and StatusPropertiesChanged.
 */
using System;
using System.Collections.Generic;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.EventArguments;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace SteelSeries.GG.DeviceModuleInterface;

public interface IDeviceModuleInterfaceV1 : IDisposable
{
    void Initialize();

    void Unload();

    FirmwareVersion GetFirmwareVersion();

    GenericPropertyKey[] GetSupportedReadableProperties();

    GenericPropertyKey[] GetSupportedWritableProperties();

    GenericStatusPropertyKey[] GetSupportedStatusProperties();

    Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> GetCurrentStatusProperties();

    /// <summary>
    /// Write takes a whole map of keys to values in one call, plus profile and write flags.
    /// </summary>
    void Write(Dictionary<GenericPropertyKey, IGenericPropertyData> data, ProfileFlags profileFlags, WriteFlags writeFlags);

    /// <summary>
    /// Read takes an array of keys and returns a key-to-value map, the same shape Write accepts.
    /// </summary>
    Dictionary<GenericPropertyKey, IGenericPropertyData> Read(GenericPropertyKey[] keys);

    event EventHandler<DeviceConnectedEventArgs>? DeviceConnected;

    event EventHandler<DeviceDisconnectedEventArgs>? DeviceDisconnected;

    event EventHandler<DeviceConnectionErrorEventArgs>? DeviceConnectionError;

    event EventHandler<DeviceReadyEventArgs>? DeviceReady;

    event EventHandler<PropertiesChangedEventArgs>? PropertiesChanged;

    event EventHandler<StatusPropertiesChangedEventArgs>? StatusPropertiesChanged;
}
