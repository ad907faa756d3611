using GG.Models.Devices;
using GG.Services.Devices;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

/// <summary>
/// Controller for the v1/allDevices endpoints.
/// </summary>
[Route("/v1/allDevices")]
public class AllDevicesController : ControllerBase
{
    private readonly IDeviceService _deviceService;

    /// <summary>
    /// Creates a new <see cref="AllDevicesController"/>.
    /// </summary>
    /// <param name="deviceService">The device service</param>
    public AllDevicesController(IDeviceService deviceService)
    {
        _deviceService = deviceService ?? throw new ArgumentNullException(nameof(deviceService));
    }

    /// <summary>
    /// A GET route to obtain all devices.
    /// </summary>
    [HttpGet]
    public IActionResult GetAllDevices()
    {
        IReadOnlyList<Device> allDevices = _deviceService.GetDevices();

        // Entries are copied into an array so an empty device list still serializes as an empty
        // array.
        return Ok(new DevicesController.DevicesResult()
        {
            Devices = allDevices.Select(DevicesController.ToDeviceEntry).ToArray()
        });
    }

    /// <summary>
    /// A GET route to obtain all connected devices.
    /// </summary>
    [HttpGet("connected")]
    public IActionResult GetConnectedDevices()
    {
        // Same response shape as the full list, so clients can parse both routes with one model.
        IReadOnlyList<Device> connectedDevices = _deviceService.GetConnectedDevices();

        return Ok(new DevicesController.DevicesResult()
        {
            Devices = connectedDevices.Select(DevicesController.ToDeviceEntry).ToArray()
        });
    }
}
