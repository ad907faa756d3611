/*
 * Keeps track of which content items have been viewed, keyed by string id, through the injected
 * content view history service. The single-id GET and POST routes read or set one item's viewed
 * flag. The collection routes read several items from a comma-separated query string and mark
 * several from a JSON body of ids. Reads return small JSON records, and writes return an empty 200
 * response.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using GG.Services.ContentViewHistory;
using Microsoft.AspNetCore.Mvc;

namespace GG.API.Controllers;

[Route("contentViewHistory")]
public class ContentViewHistoryController : ControllerBase
{
    private readonly IContentViewHistoryService _contentViewHistoryService;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="contentViewHistoryService">The content view history service.</param>
    public ContentViewHistoryController(IContentViewHistoryService contentViewHistoryService)
    {
        _contentViewHistoryService = contentViewHistoryService ?? throw new ArgumentNullException(nameof(contentViewHistoryService));
    }

    [HttpGet("{id}")]
    public IActionResult Get(string id)
    {
        bool hasContentBeenViewed = _contentViewHistoryService.HasContentBeenViewed(id);

        return Ok(new HasContentBeenViewedResponse()
        {
            HasContentBeenViewed = hasContentBeenViewed
        });
    }

    [HttpPost("{id}")]
    public IActionResult Post(string id)
    {
        _contentViewHistoryService.SetContentViewed(id);

        return Ok();
    }

    [HttpGet]
    public IActionResult GetMultiple([FromQuery] string ids)
    {
        // A missing ids query becomes an empty string, and Split then gives one empty entry, so no
        // ids gives [""] while "a,b" gives ["a","b"]. Entries are not trimmed, so "a, b" gives "a"
        // and " b".
        string[] idsArray = (ids ?? string.Empty).Split(',');

        // Both parts of the returned tuple are copied into the nested response unchanged.
        var (idsViewed, allViewed) = _contentViewHistoryService.HasMultipleContentBeenViewed(idsArray);

        return Ok(new HasMultipleContentBeenViewedResponse
        {
            HasContentBeenViewed = new ContentViewedMultipleResponse
            {
                IdsViewed = idsViewed,
                AllViewed = allViewed
            }
        });
    }

    [HttpPost]
    public IActionResult PostMultiple([FromBody] SetMultipleContentViewedBody body)
    {
        try
        {
            // A null body sends null on to the service, so the handling of an absent list rests
            // with the service.
            _contentViewHistoryService.SetMultipleContentViewed(body?.Ids);

            return Ok();
        }
        catch (JsonException _)
        {   // We don't care about the body. No big deal!
            // A JsonException raised from the service call is swallowed, so the caller gets the
            // same 200 as on success, while any other exception still propagates.
            return Ok();
        }
    }

    public record SetMultipleContentViewedBody
    {
        /// <summary>
        /// Ids is neither required nor initialised, so a body without an ids field leaves it null.
        /// </summary>
        [JsonPropertyName("ids")]
        public IList<string> Ids { get; set; }
    }

    public record HasContentBeenViewedResponse
    {
        [JsonPropertyName("hasContentBeenViewed")]
        public required bool HasContentBeenViewed { get; set; }
    }

    public record ContentViewedMultipleResponse
    {
        [JsonPropertyName("idsViewed")]
        public required IList<string> IdsViewed { get; set; }

        [JsonPropertyName("allViewed")]
        public required bool AllViewed { get; set; }
    }

    public record HasMultipleContentBeenViewedResponse
    {
        /// <summary>
        /// This nests the list and the flag under a hasContentBeenViewed object, so the single and
        /// multiple GETs share that top-level key but give it different shapes.
        /// </summary>
        [JsonPropertyName("hasContentBeenViewed")]
        public required ContentViewedMultipleResponse HasContentBeenViewed { get; set; }
    }
}
