namespace GG.Services.KeyboardShortcuts;

/// <summary>
/// The keyboard shortcuts that the old GG sub-app listens for.
/// </summary>
public interface IKeyboardShortcutsService
{
    KeyboardShortcut? GetById(int id);

    void Assign(KeyboardShortcut shortcut);

    /// <summary>Puts the shortcut back to its default trigger; false when that failed.</summary>
    bool ResetById(int id);
}
