/*
 * Classifies devices into families. Undefined, Keyboards and Mice are aliases of Unknown, ApexPro
 * and Aerox.
 */
namespace GG.Models.Loadouts;

public enum DeviceFamily
{
    Unknown,
    ApexPro,
    Aerox,
    Undefined = Unknown,
    Keyboards = ApexPro,
    Mice = Aerox
}
