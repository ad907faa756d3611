namespace SteelSeries.GG.DeviceIO.Models
{
    /// <summary>
    /// HID report kinds. None = 0 is what an unset ReportType holds.
    /// </summary>
    public enum ReportType
    {
        None = 0,
        Input = 1,
        Output = 2,
        Feature = 3,
    }
    
}
