/*
 * A serializable pair of a system language and a pack GUID. LocalizationManager uses the first
 * entry whose language matches.
 */
using System;
using UnityEngine;

namespace JalneNix.Localization
{
    [Serializable]
    public class LocalizationPackEntry
    {
        [SerializeField] private SystemLanguage language;
        [SerializeField] private string packGuid;
        public SystemLanguage Language => language;
        public string PackGuid => packGuid;
    }
}
