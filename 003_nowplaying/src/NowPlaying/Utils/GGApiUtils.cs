using System.Text.Json;
using now_playing;

namespace NowPlaying.Utils;

public class GGApiUtils
{
    private static string _ggBaseAddress;

    public static string GetGGAddress()
    {
        try {
            // Once the address is set, the file is never read again during the process.
            if (string.IsNullOrEmpty(_ggBaseAddress))
            {
                string jsonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                  "/SteelSeries/SteelSeries Engine 3/coreProps.json";
                CoreProps core = JsonSerializer.Deserialize<CoreProps>(File.ReadAllText(jsonPath));
                _ggBaseAddress = "http://" + core.address + "/";
            }
        }
        catch (Exception ex) {
            Console.WriteLine("An unexpected error occurred.");
            Console.WriteLine(ex.Message);
        }

        return _ggBaseAddress;
    }
}
