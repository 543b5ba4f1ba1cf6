// Stand-in for UnityEngine.Rendering.PostProcessing (stack v2): volumes, profiles and settings keep their values; nothing rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Unity also has BeforeTransparent, which is missing here.
    /// </summary>
    public enum PostProcessEvent
    {
        BeforeStack = 1,
        AfterStack = 2
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        /// <summary>
        /// The arguments are dropped; the real attribute keeps them in readonly fields.
        /// </summary>
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
        }
    }

    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    [Serializable]
    public sealed class IntParameter : ParameterOverride<int>
    {
    }

    [Serializable]
    public sealed class ColorParameter : ParameterOverride<Color>
    {
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        // As the real profile: the effect settings it holds.
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (var s in settings)
            {
                if (s is T t) return t;
            }
            return null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;

        public float weight = 1f;
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }

    public sealed class PropertySheetFactory
    {
        /// <summary>
        /// A new sheet on every call, where the real factory caches one sheet per shader.
        /// </summary>
        public PropertySheet Get(Shader shader) => new PropertySheet();
    }

    public sealed class PostProcessRenderContext
    {
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();

        public CommandBuffer command { get; set; }

        public RenderTargetIdentifier source { get; set; }

        public RenderTargetIdentifier destination { get; set; }
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public abstract void Render(PostProcessRenderContext context);
    }

    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass)
        {
        }
    }
}
