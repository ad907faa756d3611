/*
 * Maps a sub_apps row that describes a sub-application by name and executable, with flags for
 * enablement, Windows support, browser-view support, auto start and whether settings can toggle
 * it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace GG.Database.Entities;

[Table("sub_apps")]
public record SubApp : BaseEntity.IdentifiableBaseEntity<int>
{
    [Column("name")]
    public required string Name { get; set; }
    [Column("is_enabled")]
    public bool IsEnabled { get; set; }
    [Column("is_windows_supported")]
    public bool IsWindowsSupported { get; set; }
    [Column("executable_name")]
    public required string ExecutableName { get; set; }
    [Column("toggle_via_settings")]
    public bool ToggleViaSettings { get; set; }
    [Column("auto_start")]
    public bool AutoStart { get; set; }
    [Column("is_browserview_supported")]
    public bool IsBrowserViewSupported { get; set; }
}
