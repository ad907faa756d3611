/*
 * Checks the JSON options made by GenericPropertyJsonSerializerOptions.Create. A dictionary of
 * GenericPropertyKey to IGenericPropertyData written with these options reads back as the same
 * concrete types. On reading, an entry the options cannot place goes to one of the two callbacks
 * by id and is dropped from the result. Keys on their own, in arrays or in other collections, are
 * written as plain strings.
 */
using System.Text.Json;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.Cpi;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.ProfileName;

namespace GG.Tests.ModuleInterface;

public class GenericPropertyJsonTests
{
	[Fact]
	public void PropertiesRoundTripAndUnknownOrMalformedEntriesReachTheirCallbacks()
	{
		var unrecognized = new List<string>();
		var malformed = new List<string>();
		// The first callback receives the id of an entry whose type tag matches nothing. The
		// second receives the id of an entry whose tag matches but whose fields fail to read,
		// along with the exception.
		JsonSerializerOptions options = GenericPropertyJsonSerializerOptions.Create(
			(id, type) => unrecognized.Add(id), (id, type, e) => malformed.Add(id));
		var properties = new Dictionary<GenericPropertyKey, IGenericPropertyData>
		{
			[Cpi.PropName] = new SingleCpi { Current = 800, Step = 50, Min = 100, Max = 18000, Onboard = [400, 800] },
			[ProfileName.PropName] = new ProfileNameProperty { Name = "Desktop" },
		};

		string json = JsonSerializer.Serialize(properties, options);
		var back = JsonSerializer.Deserialize<Dictionary<GenericPropertyKey, IGenericPropertyData>>(json, options)!;

		Assert.Equal(800, Assert.IsType<SingleCpi>(back[Cpi.PropName]).Current);
		Assert.Equal("Desktop", Assert.IsType<ProfileNameProperty>(back[ProfileName.PropName]).Name);

		// The cpi entry is copied from the written JSON as it stands, so the only bad entries are
		// glow, with an unknown tag, and profileName, with a number where the name string goes.
		string broken = """{"glow":{"type":"rainbow"},"profileName":{"name":5,"type":"profile_name"},"cpi":""" + JsonDocument.Parse(json).RootElement.GetProperty("cpi").GetRawText() + "}";
		back = JsonSerializer.Deserialize<Dictionary<GenericPropertyKey, IGenericPropertyData>>(broken, options)!;
		Assert.Equal(["glow"], unrecognized);
		Assert.Equal(["profileName"], malformed);
		// Both bad entries are left out, so the single entry left is the cpi entry.
		Assert.IsType<SingleCpi>(Assert.Single(back).Value);
	}

	[Fact]
	public void NullsKeyArraysAndNonObjectEntriesAreReadAndWritten()
	{
		var unrecognized = new List<string>();
		JsonSerializerOptions options = GenericPropertyJsonSerializerOptions.Create((id, type) => unrecognized.Add(id));

		string json = JsonSerializer.Serialize(new Holder(null, [Cpi.PropName], [Cpi.PropName]), options);
		// A null dictionary is written as null, and both the key array and the ICollection of keys
		// become arrays of key strings.
		Assert.Equal("""{"Properties":null,"Keys":["cpi"],"KeyList":["cpi"]}""", json);
		Holder back = JsonSerializer.Deserialize<Holder>("""{"Properties":{},"Keys":["cpi"],"KeyList":null}""", options)!;
		Assert.Equal([Cpi.PropName], back.Keys!);
		// A null key collection is read back as an empty collection, not as null.
		Assert.Empty(back.KeyList!);

		var properties = JsonSerializer.Deserialize<Dictionary<GenericPropertyKey, IGenericPropertyData>>("""{"cpi":5,"profileName":{"name":"Desktop","type":"profile_name"}}""", options)!;
		// A number in place of an object goes to the unrecognized callback, even under a known
		// key.
		Assert.Equal(["cpi"], unrecognized);
		Assert.IsType<ProfileNameProperty>(Assert.Single(properties).Value);
	}

	private record Holder(Dictionary<GenericPropertyKey, IGenericPropertyData>? Properties, GenericPropertyKey[]? Keys, ICollection<GenericPropertyKey>? KeyList);
}
