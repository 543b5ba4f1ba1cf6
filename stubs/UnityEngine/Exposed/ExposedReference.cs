// Stand-in for UnityEngine.ExposedReference<T>: a name looked up in a resolver, with a fallback.
namespace UnityEngine
{
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;

        public Object defaultValue;

        /// <summary>
        /// The resolver's object when it knows the name, else defaultValue; null when not a T.
        /// </summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var value = resolver.GetReferenceValue(exposedName, out var idValid);
                if (idValid) return value as T;
            }

            return defaultValue as T;
        }
    }
}
