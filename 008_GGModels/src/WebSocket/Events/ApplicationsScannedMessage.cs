/*
 * Packages a list of scanned library games into a WebSocketEvent with the applications-scanned
 * name. Build wraps the list in ApplicationsScannedData, so the payload is an object whose
 * applications property holds the list, not a bare array.
 */
using System.Text.Json.Serialization;
using GG.Models.ApplicationScanning;

// ReSharper disable once CheckNamespace
namespace GG.Models.WebSocket.Events;
public static class ApplicationsScannedMessage
{
	public static readonly string s_applicationsScanned = "EVENT_APPLICATIONS_SCANNED";

	public static WebSocketEvent Build( IReadOnlyList<CondensedLibraryGame> applications )
		=> new WebSocketEvent
		{
			Event = s_applicationsScanned
			,
			Data = new ApplicationsScannedData()
			{
				Applications = applications
			}
		};

	public sealed record ApplicationsScannedData
	{
		[JsonPropertyName( "applications" )]
		public required IReadOnlyList<CondensedLibraryGame> Applications { get; init; }
	}
}
