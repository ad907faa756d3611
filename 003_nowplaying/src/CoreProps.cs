/*
 * Holds the address field that GGApiUtils reads from coreProps.json.
 */
namespace now_playing;

public class CoreProps
{
    public string address { get; set; }
}
