/*
 * Maps app_keystore rows holding string values per app. Because the key is the App and Key pair,
 * one key name can repeat across apps but not within one.
 */
using System.ComponentModel.DataAnnotations.Schema;
using GG.Database.Entities.BaseEntity;
using Microsoft.EntityFrameworkCore;

namespace GG.Database.Entities;

[Table("app_keystore")]
[PrimaryKey(nameof(App), nameof(Key))]
public record AppKeyStore : BaseEntity.BaseEntity
{
    [Column("app")]
    public required String App { get; set; }

    [Column("key")]
    public required String Key { get; set; }

    [Column("value")]
    public required String Value { get; set; }
}
