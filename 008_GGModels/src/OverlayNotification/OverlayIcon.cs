/*
 * Lists overlay icons, numbered in order from Default (0) to Pc (20); None is 19, distinct from
 * Default.
 */
namespace GG.Models.OverlayNotification;

public enum OverlayIcon
{
    Default,
    SteelSeries,
    Moments,
    LowBattery,
    Sonar,
    Speaker,
    SpeakerMuted,
    SonarAux,
    SonarChat,
    SonarGame,
    SonarMaster,
    SonarMedia,
    SonarMic,
    VolumeLevelUp,
    VolumeLevelDown,
    HeadphoneOut,
    LineOut,
    NextDevice,
    PreviousDevice,
    None,
    Pc
}
