namespace GG.Services.KeyboardShortcuts;

public class KeyboardShortcut
{
    public int Id { get; set; }

    public string DefaultTrigger { get; set; } = string.Empty;

    /// <summary>The trigger as JSON (a ComboTrigger), null when none is set.</summary>
    public string? TriggerData { get; set; }
}
