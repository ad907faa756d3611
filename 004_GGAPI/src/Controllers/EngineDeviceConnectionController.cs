/*
 * Binds the /engine/device route and the QuickSet resource filter to a controller with no actions.
 */
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

[Route("/engine/device")]
[Filters.QuickSetResourceFilter]
public class EngineDeviceConnectionController : ControllerBase
{
}
