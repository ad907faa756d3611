/*
 * Handles GET /appsTray by returning 200 with whatever the injected service reports for whether
 * the apps tray is enabled. The constructor rejects a null service.
 */
using GG.Services.AppsTray;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers
{
    [Route("appsTray")]
    public class AppsTrayController : ControllerBase
    {
        private readonly IAppsTrayService _appsTrayService;

        public AppsTrayController(IAppsTrayService appsTrayService)
        {
            _appsTrayService = appsTrayService ?? throw new ArgumentNullException(nameof(appsTrayService));
        }

        [HttpGet]
        public IActionResult GetAppsTrayEnabled()
        {
            return Ok(_appsTrayService.IsAppsTrayEnabled());
        }
    }
}
