using System;

namespace UnityEngine
{
    /// <summary>
    ///   <para>Used to make the System.Type field released to the inspector.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class TypeRestrictionAttribute : PropertyAttribute
    {
        /// <summary>
        /// Read by a property drawer through PropertyAttribute. The constructor stores it
        /// unchanged.
        /// </summary>
        public readonly Type type;

        public TypeRestrictionAttribute(Type type)
        {
            this.type = type;
        }
    }
}
