/*
 * Serves /v1/loadouts behind the QuickSet resource filter. Its single POST endpoint broadcasts a
 * loadouts config-metadata-change message through the event manager and returns 200 with no body.
 */
using GG.API.Filters;
using GG.Models.Eventing;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

[Route("/v1/loadouts")]
[QuickSetResourceFilter]
public class QuickSetPublicV1Controller : ControllerBase
{
    private readonly IEventManagerService _eventManagerService;

    public QuickSetPublicV1Controller(
        IEventManagerService eventManagerService)
    {
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
    }

    [HttpPost("notifyConfigMetadataChange")]
    public IActionResult NotifyConfigMetadataChange()
    {
        // The message goes to every connection; the body carries no
        // detail, so clients must refetch the metadata.
        _eventManagerService.SendMessage(
            LoadoutsConfigMetadataChangeMessage.Build(),
            ConnectionGroup.All);
        // The 200 is returned as soon as SendMessage returns; no delivery result is checked or
        // passed to the caller.
        return Ok();
    }
}
