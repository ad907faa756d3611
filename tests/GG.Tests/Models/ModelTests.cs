using System.Reflection;
using System.Text.Json;
using GG.Models.ApplicationSettings;
using GG.Models.Attributes;
using GG.Models.WebSocket.Events;

namespace GG.Tests.Models;

public class ModelTests
{
	[Fact]
	public void ApplicationSettingsDefaultsComeFromTheirAttributes()
	{
		var defaults = typeof(ApplicationSettings).GetProperties().ToDictionary(
			p => p.Name,
			p => (object?)p.GetCustomAttribute<AppSettingBoolAttribute>()?.DefaultValue
				?? (object?)p.GetCustomAttribute<AppSettingStringAttribute>()?.DefaultValue
				?? p.GetCustomAttribute<AppSettingDateTimeAttribute>()?.DefaultValue);

		Assert.Equal(true, defaults[nameof(ApplicationSettings.PersonalizationEnabled)]);
		Assert.Equal(false, defaults[nameof(ApplicationSettings.LoadoutsEligible)]);
		Assert.Equal("system_default", defaults[nameof(ApplicationSettings.Locale)]);
		Assert.Equal(new DateTimeOffset(9999, 1, 1, 0, 0, 0, TimeSpan.Zero), defaults[nameof(ApplicationSettings.AdvancedAudioFirstViewDate)]);
	}

	[Fact]
	public void AnEventIsSentAsEventAndData()
	{
		Assert.Equal("""{"event":"EVENT_LOADOUT_MODIFIED","data":{"version":1,"loadout_ids":["a"]}}""",
			JsonSerializer.Serialize(LoadoutModifiedMessage.Build(["a"])));
	}
}
