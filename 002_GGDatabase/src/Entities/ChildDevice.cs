/*
 * Maps child_devices rows, each tied by the required ParentDeviceId to its parent. Name and
 * FullName may be null, and IsDefault is false unless set.
 */
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;

namespace GG.Database.Entities;
    
[Table("child_devices")]
public record ChildDevice : IdentifiableBaseEntity<int>
{
    [Column("parent_device_id")]
    public required int ParentDeviceId { get; set; }
    [Column("name")]
    public string? Name { get; set; }
    [Column("full_name")]
    public string? FullName { get; set; }
    [Column("is_default")]
    public bool IsDefault { get; set; } = false;
}
