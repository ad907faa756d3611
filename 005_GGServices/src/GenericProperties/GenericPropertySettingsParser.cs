/*
 * Converts generic property settings between JSON text and dictionaries keyed by
 * GenericPropertyKey, using one JsonSerializerOptions built in the constructor. The options carry
 * two warning callbacks that read the caller's context from a thread-local slot, which Parse and
 * ParseKeys set before each deserialization. Blank input gives an empty collection. JSON that
 * fails to parse also gives an empty collection, after a warning.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties.Json;
using SteelSeries.GG.Logging;

namespace GG.Services.GenericProperties
{
    public class GenericPropertySettingsParser : IGenericPropertySettingsParser
    {
        private readonly ILogger _logger;
        private readonly JsonSerializerOptions _options;
        /// <summary>
        /// Per-thread, so the shared callbacks report the context of the Parse or ParseKeys call on
        /// their own thread even when several threads parse at once.
        /// </summary>
        private readonly ThreadLocal<string> _currentContext = new();

        public GenericPropertySettingsParser(GenericPropertyRegistry genericPropertyRegistry, ILogger logger)
        {
            // The registry is only checked for null; it is not stored or used here.
            ArgumentNullException.ThrowIfNull(genericPropertyRegistry, nameof(genericPropertyRegistry));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _options = GenericPropertyJsonSerializerOptions.Create(
                new Action<string, string>((identifier, type) =>
                    _logger.Warning($"Unrecognized generic property '{identifier}' (type: {type ?? "<none>"}) encountered while parsing {_currentContext.Value}; skipping.")),
                new Action<string, string, Exception>((identifier, type, ex) =>
                    _logger.Warning($"Malformed generic property '{identifier}' (type: {type ?? "<none>"}) encountered while parsing {_currentContext.Value}: {ex.Message}; skipping.")));
        }

        public Dictionary<GenericPropertyKey, IGenericPropertyData> Parse(string json, string context)
        {
            // Null, empty or whitespace input returns a new empty dictionary without setting the
            // context or calling the serializer.
            if (string.IsNullOrWhiteSpace(json))
            {
                return new Dictionary<GenericPropertyKey, IGenericPropertyData>();
            }

            _currentContext.Value = context;
            try
            {
                // A JSON literal null reads as an empty dictionary.
                return JsonSerializer.Deserialize<Dictionary<GenericPropertyKey, IGenericPropertyData>>(json, _options)
                    ?? new Dictionary<GenericPropertyKey, IGenericPropertyData>();
            }
            catch (JsonException ex)
            {
                // Only a JsonException is turned into an empty result; any other exception from
                // the serializer or the callbacks reaches the caller.
                _logger.Warning("Failed to parse " + context + " JSON, treating as empty: " + ex.Message);
                return new Dictionary<GenericPropertyKey, IGenericPropertyData>();
            }
        }

        public ICollection<GenericPropertyKey> ParseKeys(string json, string context)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<GenericPropertyKey>();
            }

            // The context is set as in Parse, so callback warnings name this call.
            _currentContext.Value = context;
            try
            {
                // A JSON literal null reads as an empty list, as in Parse.
                return JsonSerializer.Deserialize<ICollection<GenericPropertyKey>>(json, _options)
                    ?? new List<GenericPropertyKey>();
            }
            catch (JsonException ex)
            {
                _logger.Warning("Failed to parse " + context + " JSON, treating as empty: " + ex.Message);
                return new List<GenericPropertyKey>();
            }
        }

        public string Serialize(Dictionary<GenericPropertyKey, IGenericPropertyData> settings)
        {
            // A null dictionary throws here rather than being serialized to the JSON null that
            // Parse would read back as empty.
            ArgumentNullException.ThrowIfNull(settings, nameof(settings));
            return JsonSerializer.Serialize(settings, _options);
        }
    }
}
