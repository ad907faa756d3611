/*
 * Exposes tab pinning over HTTP at "pinnableTab". GET returns whatever the injected service lists.
 * POST checks the body and name, then builds a PinnableTab and asks the service to update it. A
 * null result from the service becomes 404; otherwise the updated tab is sent back.
 */
using GG.API.Models;
using GG.Models.PinnableTab;
using GG.Services.PinnableTab;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

[Route("pinnableTab")]
public class PinnableTabController : ControllerBase
{
    private readonly IPinnableTabService _pinnableTabService;

    public PinnableTabController(IPinnableTabService pinnableTabService)
    {
        _pinnableTabService = pinnableTabService ?? throw new ArgumentNullException(nameof(pinnableTabService));
    }

    [HttpGet]
    public IActionResult GetPinnableTabs()
    {
        return Ok(_pinnableTabService.GetPinnableTabs());
    }
    [HttpPost]
    public IActionResult Post([FromBody] PinnableTabRequest body)
    {
        if (body == null)
        {
            return BadRequest(new ErrorResponse { Error = "Request body is required." });
        }

        // Whitespace-only names get this custom error before ModelState is consulted, so this
        // message takes precedence.
        if (string.IsNullOrWhiteSpace(body.Name))
        {
            return BadRequest(new ErrorResponse { Error = "`name` must be non-empty." });
        }

        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        var pinnableTab = new PinnableTab
        {
            Name = body.Name,
            IsPinned = body.IsPinned
        };

        // Only Name and IsPinned are copied; a null return means no tab matched that name.
        PinnableTab? updated = _pinnableTabService.UpdatePinnableTab(pinnableTab);
        if (updated == null)
        {
            return NotFound(new ErrorResponse { Error = "`body.Name` app not found" });
        }

        return Ok(updated);
    }
}
