/*
 * Holds the numeric ids of specific devices as named integer constants, so code can match a device
 * by name instead of by a bare number. All values are currently distinct, and new entries must
 * keep it that way, because the compiler accepts two constants with the same value.
 */
namespace GG.Models.DeviceConnection;

public static class DeviceIds
{
    /// <summary>
    /// Because these are const, each value is copied into callers when they compile. A changed
    /// number reaches other assemblies only after those assemblies are rebuilt.
    /// </summary>
    public const int APEX_PRO = 161;
    public const int APEX_PRO_TKL = 162;
    public const int AEROX_3_WIRELESS = 203;
    public const int ARCTIS_NOVA_PRO = 215;
    public const int APEX_PRO_MINI = 232;
    public const int APEX_PRO_MINI_WIRELESS = 238;
    public const int APEX_PRO_TKL_2023_WIRED = 242;
    public const int APEX_PRO_TKL_2023_WIRELESS = 243;
    public const int ARCTIS_NOVA_PRO_WIRELESS_TX = 245;
    public const int ARCTIS_NOVA_PRO_WIRELESS_XBOX_TX = 248;
    public const int ARCTIS_NOVA_PRO_XBOX = 252;
    /// <summary>
    /// Models with paired _TX and _RX ids use consecutive numbers with TX first: 274 and 275 here,
    /// and likewise 276/277 and 278/279.
    /// </summary>
    public const int ARCTIS_NOVA_7_TX = 274;
    public const int ARCTIS_NOVA_7_RX = 275;
    public const int ARCTIS_NOVA_7P_TX = 276;
    public const int ARCTIS_NOVA_7P_RX = 277;
    public const int ARCTIS_NOVA_7X_TX = 278;
    public const int ARCTIS_NOVA_7X_RX = 279;
    public const int ARCTIS_NOVA_7_DIABLO_4_TX = 302;
    public const int ARCTIS_NOVA_7_DIABLO_4_RX = 303;
    public const int ARCTIS_NOVA_7X_WHITE_TX = 314;

    public const int ARCTIS_NOVA_7X_WHITE_RX = 315;

    public const int ARCTIS_NOVA_ELITE = 316;

    public const int ARCTIS_NOVA_PRO_WIRELESS_XBOX_WHITE_TX = 320;

    public const int APEX_PRO_2024_WIRED = 328;
    public const int APEX_PRO_TKL_2024_WIRED = 329;
    public const int APEX_PRO_TKL_2024_WIRELESS = 330;
    public const int ARCTIS_NOVA_7_WOW_TX = 334;
    public const int ARCTIS_NOVA_7_WOW_RX = 335;
    public const int APEX_PRO_MINI_2024 = 350;
    public const int RIVAL_3_2025 = 351;
    public const int RIVAL_3_WIRELESS_2025 = 352;
    public const int ARCTIS_NOVA_3_WIRELESS = 353;
    public const int ARCTIS_NOVA_3X_WIRELESS = 355;
    public const int CS2_DRAGON_LORE_EDITION = 357;
    public const int ARCTIS_NOVA_7_GEN2_TX = 358;
    public const int ARCTIS_NOVA_7P_GEN2_TX = 360;
    public const int ARCTIS_NOVA_7X_GEN2_TX = 362;
    /// <summary>
    /// Ascending order stops here. The values 308, 310, 340 and the rest fall between earlier ids,
    /// so check the whole class, not just the end, before choosing a new number.
    /// </summary>
    public const int ARCTIS_NOVA_5_TX = 308;
    public const int ARCTIS_NOVA_5X_TX = 310;
    public const int ARCTIS_NOVA_5X_WHITE_TX = 340;
    public const int ARCTIS_GAMEBUDS_DONGLE = 324;
    public const int ARCTIS_GAMEBUDS_X_DONGLE = 326;
    public const int ARCTIS_NOVA_PRO_OMNI = 364;
    public const int AEROX_3_WIRELESS_GEN2 = 366;
    public const int AEON_PRO = 342;

    public const int SENSEI_RIVAL_PRO = 367;

    public const int APEX_PRO_TKL_2024_CYBER = 373;
    public const int APEX_PRO_TKL_2024_STEEL = 374;
}
