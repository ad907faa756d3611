/*
 * Declares reading a core props model and three writes, each taking one address string: GG,
 * GameSense and engine encrypted.
 */
using GG.Models.CoreProps;

namespace GG.Services.CoreProps
{
    public interface ICorePropsService
    {
        Models.CoreProps.CoreProps GetCoreProps();

        void WriteGGAddress(string ggAddress);

        void UpdateGameSenseAddress(string gamesenseAddress);

        void UpdateEngineEncryptedAddress(string engineEncryptedAddress);
    }
}
