/*
 * Models one taskbar menu entry for JSON exchange: a uuid key, display text, a style and nested
 * child entries that form a tree.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.Taskbar;

public record MenuItem
{
    [JsonPropertyName("uuid")]
    public required string UUID { get; set; }
    
    [JsonPropertyName("text")]
    public required string Text { get; set; }
    
    [JsonPropertyName("style")]
    public required MenuItemStyle Style { get; set; }
    
    /// <summary>
    /// Starts as an empty list, so an entry built in code or read from JSON without "children" has
    /// no children; an explicit JSON null still sets it to null.
    /// </summary>
    [JsonPropertyName("children")]
    public List<MenuItem>? Children { get; set; } = new List<MenuItem>();
}
