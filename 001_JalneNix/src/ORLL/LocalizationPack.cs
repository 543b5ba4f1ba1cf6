/*
 * Loads one language pack's manifest eagerly and its unit files lazily, and answers key lookups
 * for Localizer. Load parses pack.json into the five metadata strings. TryGetText then reads a
 * unit's JSON file the first time that unit path is asked for and caches the resulting dictionary
 * in units, storing an empty one for a missing or unreadable file, so a cached unit path is never
 * read from disk again. Messages go to the logger passed in, which may be null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace ORLL
{
    /// <summary>
    /// One language pack: a folder holding pack.json and its units as JSON files named by unit
    /// path (unit "UI/System" is UI/System.json, a flat object of key to text).
    /// </summary>
    public sealed class LocalizationPack
    {
        /// <summary>
        /// Unit files may contain comments and trailing commas and still parse.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private readonly string directory;
        /// <summary>
        /// Keyed by the unit path exactly as passed, so "UI/System" and "ui/system" are separate
        /// cache entries even where the file system would open the same file.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> units =
            new Dictionary<string, Dictionary<string, string>>();

        public string DisplayName { get; }
        public string Guid { get; }
        public string Description { get; }
        public string Author { get; }
        public string AuthorDescription { get; }

        /// <summary>
        /// A manifest field that is absent or not a string becomes an empty string, and a root that
        /// is not an object leaves all five empty.
        /// </summary>
        private LocalizationPack(string directory, JsonElement manifest)
        {
            this.directory = directory;
            DisplayName = ReadString(manifest, nameof(DisplayName));
            Guid = ReadString(manifest, nameof(Guid));
            Description = ReadString(manifest, nameof(Description));
            Author = ReadString(manifest, nameof(Author));
            AuthorDescription = ReadString(manifest, nameof(AuthorDescription));
        }

        /// <summary>
        /// Reads directory/pack.json; null when it is missing or unreadable.
        /// </summary>
        internal static LocalizationPack Load(string directory, ILocalizerLogger logger)
        {
            var file = Path.Combine(directory, "pack.json");
            if (!File.Exists(file)) return null;
            try
            {
                // The manifest is parsed with the same relaxed rules as unit files; the document
                // can be disposed here because GetString has already copied each value out.
                using (var document = JsonDocument.Parse(File.ReadAllText(file),
                           new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    return new LocalizationPack(directory, document.RootElement);
                }
            }
            catch (Exception e) when (e is JsonException || e is IOException || e is InvalidOperationException)
            {
                // Only the three listed exception types are turned into a logged null; any other
                // exception reaches the caller.
                logger?.LogError($"[ORLL] Cannot read {file}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Units are read on first use and kept; a missing or broken unit file counts as empty.
        /// </summary>
        internal bool TryGetText(string unitPath, string key, ILocalizerLogger logger, out string text)
        {
            // On a cache miss the loaded dictionary, empty or not, is stored, so a missing unit
            // file warns once per pack and unit path.
            if (!units.TryGetValue(unitPath, out var unit))
            {
                unit = LoadUnit(unitPath, logger);
                units.Add(unitPath, unit);
            }

            // A key mapped to JSON null deserializes to a null string; it counts as missing, so
            // Localizer goes on to the fallback pack.
            return unit.TryGetValue(key, out text) && text != null;
        }

        private Dictionary<string, string> LoadUnit(string unitPath, ILocalizerLogger logger)
        {
            var file = Path.Combine(directory, unitPath + ".json");
            if (!File.Exists(file))
            {
                logger?.LogWarning($"[ORLL] Pack \"{DisplayName}\" has no unit \"{unitPath}\".");
                return new Dictionary<string, string>();
            }

            try
            {
                // A file holding only the literal null deserializes to null and also becomes an
                // empty unit; any value that is not a string, such as a number, raises
                // JsonException and empties the whole unit.
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file), JsonOptions)
                       ?? new Dictionary<string, string>();
            }
            catch (Exception e) when (e is JsonException || e is IOException)
            {
                logger?.LogError($"[ORLL] Cannot read {file}: {e.Message}");
                return new Dictionary<string, string>();
            }
        }

        private static string ReadString(JsonElement element, string name)
        {
            return element.ValueKind == JsonValueKind.Object &&
                   element.TryGetProperty(name, out var value) &&
                   value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : "";
        }
    }
}
