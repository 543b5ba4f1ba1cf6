/*
 * Scans a folder of language packs once, chooses a current pack and a fallback pack, and answers
 * text lookups by trying the current pack first and the fallback second. Initialize builds the
 * pack list and replaces the static Instance. SwitchPack changes the current pack among those
 * found and notifies subscribers. Unit handles keep a unit path and forward each GetText to the
 * instance that made them, so they follow later switches. The logger is static and shared, so
 * SetLogger must run before Initialize for load messages to be seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;

namespace ORLL
{
    /// <summary>
    /// Holds the packs found under a root folder and serves texts from the current pack, then
    /// from the fallback pack. There is one instance, made by Initialize.
    /// </summary>
    public sealed class Localizer
    {
        /// <summary>
        /// Static because Initialize hands it to pack loading before any instance exists; while it
        /// is null, no message is written.
        /// </summary>
        private static ILocalizerLogger logger;

        public static Localizer Instance { get; private set; }

        private readonly List<LocalizationPack> packs;
        /// <summary>
        /// Null when fallbackGuid matches no pack; GetText then asks only the current pack.
        /// </summary>
        private readonly LocalizationPack fallbackPack;
        private readonly Subject<LocalizationPack> onCurrentLocalizationPackChanged = new Subject<LocalizationPack>();

        /// <summary>
        /// Ordered by folder name.
        /// </summary>
        public IReadOnlyList<LocalizationPack> Packs => packs;

        public LocalizationPack CurrentPack { get; private set; }

        /// <summary>
        /// Emits the new pack after each SwitchPack that changes it.
        /// </summary>
        public IObservable<LocalizationPack> OnCurrentLocalizationPackChanged => onCurrentLocalizationPackChanged;

        private Localizer(List<LocalizationPack> packs, string packGuid, string fallbackGuid)
        {
            this.packs = packs;
            fallbackPack = Find(fallbackGuid);
            // An unknown pack id falls back to the fallback pack, then to the first pack.
            CurrentPack = Find(packGuid) ?? fallbackPack ?? packs.FirstOrDefault();
            if (CurrentPack == null)
            {
                logger?.LogError("[ORLL] No language pack found.");
            }
            else if (CurrentPack != Find(packGuid))
            {
                // Also reached when packGuid is null or empty, since Find then matches nothing.
                // For example, an unknown packGuid with the fallback present logs this warning and
                // uses the fallback pack.
                logger?.LogWarning($"[ORLL] Pack \"{packGuid}\" not found; using \"{CurrentPack.DisplayName}\".");
            }
        }

        public static void SetLogger(ILocalizerLogger newLogger)
        {
            logger = newLogger;
        }

        /// <summary>
        /// Reads every folder of rootDir that holds a pack.json and makes the new Instance.
        /// </summary>
        public static void Initialize(string rootDir, string packGuid, string fallbackGuid)
        {
            var found = new List<LocalizationPack>();
            if (Directory.Exists(rootDir))
            {
                // Ordinal sorting makes the pack order, and so Packs and the first-pack default,
                // independent of the order the file system lists folders in.
                foreach (var directory in Directory.GetDirectories(rootDir).OrderBy(d => d, StringComparer.Ordinal))
                {
                    var pack = LocalizationPack.Load(directory, logger);
                    if (pack == null) continue;
                    // Guids compare case-insensitively, so "ABC" and "abc" clash; the first folder
                    // in sorted order keeps the Guid and later ones are skipped.
                    if (string.IsNullOrEmpty(pack.Guid) || found.Any(p => string.Equals(p.Guid, pack.Guid, StringComparison.OrdinalIgnoreCase)))
                    {
                        logger?.LogWarning($"[ORLL] Pack in {directory} has an empty or duplicate Guid; skipped.");
                        continue;
                    }

                    found.Add(pack);
                }
            }
            else
            {
                logger?.LogError($"[ORLL] Localization folder {rootDir} not found.");
            }

            // Instance is replaced even when no pack was found; CurrentPack is then null and every
            // lookup returns the caller's fallback. Handles made from an earlier Instance keep
            // reading through that older object.
            Instance = new Localizer(found, packGuid, fallbackGuid);
            logger?.Log($"[ORLL] {found.Count} pack(s); current \"{Instance.CurrentPack?.DisplayName}\".");
        }

        public void SwitchPack(LocalizationPack pack)
        {
            if (pack == null) throw new ArgumentNullException(nameof(pack));
            if (!packs.Contains(pack)) throw new ArgumentException("The pack is not one of Packs.", nameof(pack));
            // Choosing the current pack again raises no event, so subscribers only see real
            // changes.
            if (pack == CurrentPack) return;

            CurrentPack = pack;
            logger?.Log($"[ORLL] Switched to \"{pack.DisplayName}\".");
            // Subscribers run synchronously inside SwitchPack, after CurrentPack already points to
            // the new pack.
            onCurrentLocalizationPackChanged.OnNext(pack);
        }

        public ILocalizationUnitHandle RequestUnitHandleWithFallback(string unitPath)
        {
            if (unitPath == null) throw new ArgumentNullException(nameof(unitPath));
            return new UnitHandle(this, unitPath);
        }

        /// <summary>
        /// path is the unit path, '/', then the key: "UI/System/Progress_SavingMessage".
        /// </summary>
        internal string GetTextByPath(string path, string fallback)
        {
            // split <= 0 covers a null path, no slash and a leading slash, so "Key" and "/Key"
            // return fallback; "UI/System/Key" splits at the last slash into unit "UI/System" and
            // key "Key".
            var split = path?.LastIndexOf('/') ?? -1;
            return split <= 0 ? fallback : GetText(path.Substring(0, split), path.Substring(split + 1), fallback);
        }

        private string GetText(string unitPath, string key, string fallback)
        {
            if (CurrentPack != null && CurrentPack.TryGetText(unitPath, key, logger, out var text)) return text;
            // The fallback pack is skipped when it is the current pack, so the same pack is not
            // asked twice.
            if (fallbackPack != null && fallbackPack != CurrentPack &&
                fallbackPack.TryGetText(unitPath, key, logger, out text)) return text;
            return fallback;
        }

        private LocalizationPack Find(string guid)
        {
            // The first match wins; a null or unknown guid gives null.
            return packs.FirstOrDefault(p => string.Equals(p.Guid, guid, StringComparison.OrdinalIgnoreCase));
        }

        private sealed class UnitHandle : ILocalizationUnitHandle
        {
            private readonly Localizer owner;
            private readonly string unitPath;
            /// <summary>
            /// Dispose only sets this flag; afterwards GetText throws ObjectDisposedException, and
            /// nothing in the owner is released.
            /// </summary>
            private bool disposed;

            public UnitHandle(Localizer owner, string unitPath)
            {
                this.owner = owner;
                this.unitPath = unitPath;
            }

            public string GetText(string key, string fallback)
            {
                if (disposed) throw new ObjectDisposedException(nameof(ILocalizationUnitHandle));
                return owner.GetText(unitPath, key, fallback);
            }

            public void Dispose()
            {
                disposed = true;
            }
        }
    }
}
