/*
 * Keeps serialized inspector values and parameters of a post-processing profile in two-way sync.
 * Each typed exposition holds a selector, set by Initialize, that picks one ParameterOverride out
 * of its settings type, and it remembers the profile value it last saw. The abstract behaviour,
 * which also runs in edit mode, calls the subclass's InitializeExpositions on enable and updates
 * every exposition against its profile in LateUpdate. Reset fills the profile from a
 * PostProcessVolume on the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Seldemex.Utilities
{
    public abstract class PostProcessSettingsExposition
    {
        public abstract void Update(PostProcessProfile profile);
    }

    [Serializable]
    public class PostProcessSettingsExposition<TSettings, TValue> : PostProcessSettingsExposition
        where TSettings : PostProcessEffectSettings
        where TValue : IEquatable<TValue>
    {
        [SerializeField]
        private TValue value;

        public TValue Value
        {
            get => value;
            set => this.value = value;
        }

        private Func<TSettings, ParameterOverride<TValue>> SelectParameter { get; set; }

        private TValue tempProfileValue;

        private TSettings settings;
        private PostProcessProfile tempProfile;

        private TValue GetValue(TSettings settings)
        {
            return SelectParameter.Invoke(settings).value;
        }

        private void ApplyValue(TSettings settings, TValue value)
        {
            SelectParameter.Invoke(settings).value = value;
        }

        public void Initialize(Func<TSettings, ParameterOverride<TValue>> selectParameter)
        {
            SelectParameter = selectParameter;
        }

        public override void Update(PostProcessProfile profile)
        {
            value = InternalUpdate(profile);
        }

        /// <summary>
        /// When the cached settings are missing or the profile has changed, the settings are
        /// fetched again and the profile's value is returned without applying anything, so on a
        /// switch the profile wins over the inspector.
        /// </summary>
        private TValue InternalUpdate(PostProcessProfile profile)
        {
            // temporary profile dose not matched
            if (!settings || tempProfile != profile)
            {
                if (profile)
                {
                    tempProfile = profile;
                    settings = profile.GetSetting<TSettings>();

                    if (settings)
                    {
                        // retrieve profile value
                        tempProfileValue = GetValue(settings);
                        return tempProfileValue;
                    }
                }
            }

            // Settings are still missing here when the profile is null and none were cached, or
            // when the profile lacks this type. Update then resets the inspector value to default.
            if (!settings)
            {
                Debug.LogWarning($"PostProcessEffectSettings ({typeof(TSettings).Name}) is missing.");
                return default;
            }

            // This is compared with the last seen profile value, so an edit made to the profile
            // elsewhere is taken. Example: the last value seen is 1.0 and the profile now reads
            // 2.0, so the inspector value becomes 2.0. If the profile still reads 1.0 and the
            // inspector holds 3.0, 3.0 is written and read back.
            var profileValue = GetValue(settings);

            // profile value dose not matched temporary value
            if (!profileValue.Equals(tempProfileValue))
            {
                // profile value has been changed
                tempProfileValue = profileValue;
                return profileValue;
            }

            // apply value
            ApplyValue(settings, value);

            // retrieve updated profile value
            tempProfileValue = GetValue(settings);

            return value;
        }
    }

    [ExecuteInEditMode]
    public abstract class PostProcessProfileExpositionBehaviour : MonoBehaviour
    {
        [SerializeField]
        private PostProcessProfile profile;

        protected abstract IEnumerable<PostProcessSettingsExposition> Exposition { get; }

        protected abstract void InitializeExpositions();

        protected virtual void OnEnable()
        {
            InitializeExpositions();
        }

        protected virtual void Reset()
        {
            var volume = GetComponent<PostProcessVolume>();
            if (!volume) return;
            profile = volume.sharedProfile;
        }

        protected virtual void LateUpdate()
        {
            UpdateExpositions();
        }

        protected void UpdateExpositions()
        {
            foreach (var expo in Exposition)
            {
                expo.Update(profile);
            }
        }
    }
}
