/*
 * Wraps an onboard-profiles-ready payload for OnboardProfilesReady handlers; Data's setter is
 * private.
 */
using System;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class OnboardProfilesReadyEventArgs(IOnboardProfilesReadyData data) : EventArgs
{
    public IOnboardProfilesReadyData Data { get; private set; } = data;
}
