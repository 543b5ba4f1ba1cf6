/*
 * Initializes the ORLL Localizer once, as a registered subsystem or on Awake when
 * InitializeOnAwake is set. The pack is chosen in order: a GUID saved in PlayerPrefs, then the
 * first entry whose language matches the system language (or the debug override), then the default
 * pack. Every path loads from a Localization folder under StreamingAssets and passes
 * DefaultPackGuid as the last argument. DisposeSystem does nothing.
 */
using ORLL;
using ORLL.Unity;
using UnityEngine;

namespace JalneNix.Localization
{
    public class LocalizationManager : MonoBehaviour, ISubsystem, ILoggerSubject
    {
        /// <summary>
        /// PlayerPrefs key holding the pack GUID; whenever the key is present, it takes precedence
        /// over language matching.
        /// </summary>
        public static readonly string LocalizationPackGuidKey = "Settings.System.LanguageId";

        [SerializeField] private string DefaultPackGuid;
        [SerializeField] private LocalizationPackEntry[] PackEntries;
        [SerializeField] private bool DebugMode;
        [SerializeField] private SystemLanguage LanguageForDebug;


        [SerializeField] private bool InitializeOnAwake = false;

        public string LoggerName => "LocalizationManager";



        private void Awake()
        {
            if(InitializeOnAwake)
            {
                InitializeLocalizer();
            }
        }

        private void InitializeLocalizer()
        {
            // Makes repeated calls, from Awake and from InitializeSystem, do nothing once a
            // Localizer exists.
            if(Localizer.Instance != null) return;
            ODebug.Log(this, $"InitializeLocalizer() issued!");
            if (PlayerPrefs.HasKey(LocalizationPackGuidKey))
            {
                ODebug.Log(this, $"Initializing From PlayerPrefs: {PlayerPrefs.GetString(LocalizationPackGuidKey)}");
                Localizer.SetLogger(new UnityLogger());
                // Trailing slashes or backslashes are trimmed first, so a path ending in "/" still
                // yields a single separator before Localization.
                Localizer.Initialize(Application.streamingAssetsPath.TrimEnd('\\', '/') + "/Localization", PlayerPrefs.GetString(LocalizationPackGuidKey), DefaultPackGuid);
            }
            else
            {
                var language = Application.systemLanguage;
                if (DebugMode)
                {
                    language = LanguageForDebug;
                }
                ODebug.Log(this, $"Initializing by specified language: \"{language}\"");
                foreach (var p in PackEntries)
                {
                    if (p is null) continue;

                    // Null entries are skipped, and the first entry with a matching language is
                    // used.
                    if (p.Language == language)
                    {
                        Localizer.SetLogger(new UnityLogger());
                        Localizer.Initialize(Application.streamingAssetsPath.TrimEnd('\\', '/') + "/Localization", p.PackGuid, DefaultPackGuid);
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                // If the loop left Localizer.Instance null, the default pack is loaded as the
                // fallback.
                if (Localizer.Instance == null)
                {
                    Localizer.SetLogger(new UnityLogger());
                    Localizer.Initialize(Application.streamingAssetsPath.TrimEnd('\\', '/') + "/Localization", DefaultPackGuid, DefaultPackGuid);
                }
            }
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
            InitializeLocalizer();
        }

        public void DisposeSystem()
        {

        }
    }
}
