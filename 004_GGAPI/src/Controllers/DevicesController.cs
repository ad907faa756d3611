/*
 * Serves GET /v1/devices. It asks the injected device service for its device list, maps each
 * device to a DeviceEntry and returns them wrapped in a DevicesResult as an OK response. The
 * nested records set the camel-case JSON property names of that response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GG.Models.Devices;
using GG.Services.Devices;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

[Route("/v1/devices")]
public class DevicesController : ControllerBase
{
    private readonly IDeviceService _deviceService;

    public DevicesController(
        IDeviceService deviceService)
    {
        // A null service fails here, at construction, instead of later inside GetDevices.
        _deviceService = deviceService ?? throw new System.ArgumentNullException(nameof(deviceService));
    }

    [HttpGet]
    public IActionResult GetDevices()
    {
        IReadOnlyList<Device> devices = _deviceService.GetUserDevices();

        // An empty device list gives an empty devices array, not null, because Select followed by
        // ToArray on an empty list still builds an array.
        return Ok(new DevicesResult
        {
            Devices = devices.Select(ToDeviceEntry).ToArray()
        });
    }

    /// <summary>
    /// Copies each field one to one with no conversion.
    /// </summary>
    internal static DeviceEntry ToDeviceEntry(Device info)
    {
        return new DeviceEntry
        {
            ModuleName = info.ModuleName,
            ProductName = info.ProductName,
            Connected = info.Connected,
            Hidden = info.Hidden,
            OptimizedFor = info.OptimizedFor,
            FirstPlugin = info.FirstPlugin,
            FirstConnectionTime = info.FirstConnectionTime
        };
    }

    public record DevicesResult
    {
        [System.Text.Json.Serialization.JsonPropertyName("devices")]
        public required DeviceEntry[] Devices { get; init; }
    }

    /// <summary>
    /// Every property except ModuleName is required, so any object initializer must set it.
    /// </summary>
    public record DeviceEntry
    {
        [System.Text.Json.Serialization.JsonPropertyName("moduleName")]
        public string? ModuleName { get; init; }

        [System.Text.Json.Serialization.JsonPropertyName("productName")]
        public required string ProductName { get; init; }

        [System.Text.Json.Serialization.JsonPropertyName("connected")]
        public required bool Connected { get; init; }

        [System.Text.Json.Serialization.JsonPropertyName("hidden")]
        public required bool Hidden { get; init; }

        [System.Text.Json.Serialization.JsonPropertyName("optimizedFor")]
        public required int OptimizedFor { get; init; }

        [System.Text.Json.Serialization.JsonPropertyName("firstPlugin")]
        public required bool FirstPlugin { get; init; }

        [System.Text.Json.Serialization.JsonPropertyName("firstConnectionTime")]
        public required DateTimeOffset FirstConnectionTime { get; init; }
    }
}
