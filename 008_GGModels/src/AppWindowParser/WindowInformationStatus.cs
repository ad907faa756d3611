namespace GG.Models.AppWindowParser;

/// <summary>
/// The numeric values are set explicitly, so changing them would alter any stored or compared
/// value.
/// </summary>
public enum WindowInformationStatus
{
    /// <summary>
    ///     Method succeeded extracting window information.
    /// </summary>
    Success = 0,

    /// <summary>
    ///     Window was not found.
    /// </summary>
    NotFound = 1,

    /// <summary>
    ///     Window found, but it is still loading or is in an inactive state.
    /// </summary>
    AccessDenied = 2,

    /// <summary>
    ///     An undefined error occurred while trying to extract window information.
    /// </summary>
    Error = 3,

    /// <summary>
    ///     Method was cancelled and didn't execute.
    /// </summary>
    Cancelled = 4,

    /// <summary>
    ///     No application window was found for the handle, or the handle was null.
    /// </summary>
    NotSteelSeriesControlled = 5,

    WindowInformationRetrieveError = Error
}
