/*
 * Handles POST /windowInformation: it reads a window handle from the JSON body, asks the injected
 * parser service for that window's information, and turns the result into an HTTP response. A null
 * or invalid body gives 400. A retrieve-error status gives 500 with an ErrorResponse, using a
 * default message when the service's message is blank. Any other status returns 200 with the
 * information under "windowInformation".
 */
using System.Text.Json.Serialization;
using GG.API.Models;
using GG.Models.AppWindowParser;
using GG.Services.AppWindowParser;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

public record WindowInformationRequestBody()
{
    public required nuint Hwnd { get; set; }
};

[Route("/windowInformation")]
public class AppWindowParserController(IAppWindowParserService appWindowParserService) : ControllerBase
{
    private readonly IAppWindowParserService _appWindowParserService = appWindowParserService ?? throw new ArgumentNullException(nameof(appWindowParserService));

    [HttpPost]
    public async Task<IActionResult> GetWindowInformation([FromBody] WindowInformationRequestBody request)
    {
        if (request is null || !ModelState.IsValid)
        {
            return BadRequest("Invalid data in GetWindowInformation API");
        }

        // The handle arrives unsigned and is cast to nint for the service. With
        // CancellationToken.None, the lookup keeps running if the client disconnects.
        var windowInformationResult = await _appWindowParserService.GetWindowInformation((nint)request.Hwnd, CancellationToken.None).ConfigureAwait(false);

        if (windowInformationResult.Status == WindowInformationStatus.WindowInformationRetrieveError)
        {
            var errorMessage = string.IsNullOrWhiteSpace(windowInformationResult.ErrorMessage) ? "window parser error" : windowInformationResult.ErrorMessage;

            var response = new ErrorResponse { Error = errorMessage };
            return StatusCode(StatusCodes.Status500InternalServerError, response);
        }
        else
        {
             return Ok(new WindowInformationResponse { WindowInformation = windowInformationResult.WindowInformation });
        }

    }

    private sealed record WindowInformationResponse
    {
        [JsonPropertyName("windowInformation")]
        public required WindowInformation WindowInformation { get; init; }
    }
}
