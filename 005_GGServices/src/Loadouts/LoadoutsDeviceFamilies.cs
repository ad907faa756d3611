using GG.Models.Loadouts;
using System.Collections.Generic;
using System.Linq;

namespace GG.Services.Loadouts
{
    internal static class LoadoutsDeviceFamilies
    {
        // Use GamesDB device family IDs to determine if we change to a different device for that particular family (e.g. [Apex Pro -> Apex Pro TKL])

        private static readonly List<LoadoutsDeviceFamily> s_loadoutsDevicesFamily = new()
        {
            new LoadoutsDeviceFamily{ Id = StrId(161), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro" },               // Apex Pro
            new LoadoutsDeviceFamily{ Id = StrId(162), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl" },           // Apex Pro TKL
            new LoadoutsDeviceFamily{ Id = StrId(232), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_mini" },          // Apex Pro Mini
            new LoadoutsDeviceFamily{ Id = StrId(238), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_mini_wireless" }, // Apex Pro Mini Wireless
            new LoadoutsDeviceFamily{ Id = StrId(242), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl_2022" },       // Apex Pro TKL 2022
            new LoadoutsDeviceFamily{ Id = StrId(243), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl_wireless" },   // Apex Pro TKL Wireless

            new LoadoutsDeviceFamily{ Id = StrId(328), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_2024" },           // Apex Pro 2024
            new LoadoutsDeviceFamily{ Id = StrId(329), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl_2024" },       // Apex Pro TKL 2024
            new LoadoutsDeviceFamily{ Id = StrId(330), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl_wireless_2024" }, // Apex Pro TKL Wireless 2024
            new LoadoutsDeviceFamily{ Id = StrId(350), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_mini_2024" },      // Apex Pro Mini 2024
            new LoadoutsDeviceFamily{ Id = StrId(373), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl_2024_cyber" },  // Apex Pro TKL 2024 - Cyber
            new LoadoutsDeviceFamily{ Id = StrId(374), DeviceFamily = DeviceFamily.Keyboards, Name = "apex_pro_tkl_2024_steel" },  // Apex Pro TKL 2024 - Steel

            new LoadoutsDeviceFamily{ Id = StrId(366), DeviceFamily = DeviceFamily.Mice, Name = "aerox_3_wireless_gen2" },         // Aerox 3 Wireless Gen2  
            new LoadoutsDeviceFamily{ Id = StrId(367), DeviceFamily = DeviceFamily.Mice, Name = "sensei_rival_pro" },              // Sensei Rival Pro                                        
        };

        /// <summary>
        /// Returns the shared list itself as read-only; callers see every entry in declaration
        /// order.
        /// </summary>
        internal static IReadOnlyList<LoadoutsDeviceFamily> GetLoadoutsDevicesFamily()
        {
            return s_loadoutsDevicesFamily;
        }

        internal static DeviceFamily DeviceFamilyByID(string id)
        {
            // An unknown or null id gives DeviceFamily.Undefined rather than throwing; if an id
            // were listed twice, the first entry would win.
            return s_loadoutsDevicesFamily.FirstOrDefault(device => device.Id == id)?.DeviceFamily ?? DeviceFamily.Undefined;
        }

        /// <summary>
        /// True only for ids listed with the keyboard family; unlisted ids give false.
        /// </summary>
        internal static bool IsKeyboardsFamily(string id)
        {
            return DeviceFamilyByID(id) == DeviceFamily.Keyboards;
        }

        /// <summary>
        /// True only for ids listed with the mouse family; unlisted ids give false.
        /// </summary>
        internal static bool IsMiceFamily(string id)
        {
            return DeviceFamilyByID(id) == DeviceFamily.Mice;
        }

        private static string StrId(int id)
        {
            // Invariant culture keeps ids as plain ASCII digits, e.g. 161 becomes "161" on every
            // locale, so they compare equal to the string ids passed to DeviceFamilyByID.
            return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

}
