/*
 * Keeps a caller's field and one material property in two-way sync. Initialize caches the material
 * and the property ID and copies the material's value into the field, so it must run before
 * Update. Each Update then compares both sides against the last value seen. A change on the
 * material wins over the field; otherwise a changed field is written to the material. The
 * subclasses only map GetValue and SetValue onto the Material getter and setter for float,
 * Vector4, Color and int.
 */
using UnityEngine;

namespace Seldemex.Utilities
{
    /// <summary>
    /// Exposes material's value in the inspector.
    /// </summary>
    public abstract class MaterialExposition<T> where T : System.IEquatable<T>
    {
        protected Material target;
        private T tempValue;
        private int propertyKey;

        public void Initialize(Material material, string concreteParameterName, ref T value)
        {
            target = material;
            propertyKey = Shader.PropertyToID(concreteParameterName);

            tempValue = GetValue(propertyKey);
            value = tempValue;
        }
        
        public void Update(ref T value)
        {
            var materialValue = GetValue(propertyKey);
            // Example: the last value seen is 0.5 and something sets the material to 0.8, so the
            // field becomes 0.8. If the field is later set to 0.3 while the material still reads
            // 0.8, 0.3 is written. If both change before the same call, the material's value is
            // kept.
            if(!(materialValue.Equals(tempValue)))
            {
                tempValue = materialValue;
                value = tempValue;
            }
            else if(!(tempValue.Equals(value)))
            {
                tempValue = value;
                SetValue(propertyKey, tempValue);
            }
        }

        protected abstract T GetValue(int key);
        protected abstract void SetValue(int key, T value);
    }

    public class MaterialExpositionFloat : MaterialExposition<float>
    {
        protected override float GetValue(int key)
        {
            return target.GetFloat(key);
        }

        protected override void SetValue(int key, float value)
        {
            target.SetFloat(key, value);
        }
    }

    /// <summary>
    /// Exposes <see cref="Vector4"/>.
    /// </summary>
    public class MaterialExpositionVector4 : MaterialExposition<Vector4>
    {
        protected override Vector4 GetValue(int key)
        {
            return target.GetVector(key);
        }
        protected override void SetValue(int key, Vector4 value)
        {
            target.SetVector(key, value);
        }
    }

    /// <summary>
    /// Exposes <see cref="Color"/>.
    /// </summary>
    public class MaterialExpositionColor : MaterialExposition<Color>
    {
        protected override Color GetValue(int key)
        {
            return target.GetColor(key);
        }
        protected override void SetValue(int key, Color value)
        {
            target.SetColor(key, value);
        }
    }

    /// <summary>
    /// Exposes <see cref="int"/>.
    /// </summary>
    public class MaterialExpositionInt : MaterialExposition<int>
    {
        protected override int GetValue(int key)
        {
            return target.GetInt(key);
        }
        protected override void SetValue(int key, int value)
        {
            target.SetInt(key, value);
        }
    }
}
