/*
 * Builds the keyboard-shortcut event for a numeric shortcut id, serialized as shortcutId. The id
 * is passed through without being checked against any list.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class KeyboardShortcutMessage
{
    public static readonly string s_keyboardShortcut = "EVENT_KEYBOARD_SHORTCUT";

    public static WebSocketEvent Build(int shortcutId)
        => new WebSocketEvent { Event = s_keyboardShortcut, Data = new KeyboardShortcutData { ShortcutId = shortcutId } };

    public sealed record KeyboardShortcutData
    {
        [JsonPropertyName("shortcutId")] public int ShortcutId { get; init; }
    }
}
