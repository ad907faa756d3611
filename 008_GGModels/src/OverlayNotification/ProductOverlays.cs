/*
 * A product's overlay settings plus whether sub-app overlays are enabled.
 */
using System.Collections.Generic;

namespace GG.Models.OverlayNotification;

public sealed record ProductOverlays
{
    public List<OverlaySetting> Settings { get; set; } = [];

    public bool SubAppOverlaysEnabled { get; set; }
}
