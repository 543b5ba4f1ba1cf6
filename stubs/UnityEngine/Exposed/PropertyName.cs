// Stand-in for UnityEngine.PropertyName: a name compared by value (null and "" are the same name).
namespace UnityEngine
{
    public struct PropertyName
    {
        /// <summary>
        /// Keeps the string itself; Unity's PropertyName keeps only an integer id.
        /// </summary>
        private string name;

        public PropertyName(string name) => this.name = name;

        private string Name => name ?? "";

        public static bool IsNullOrEmpty(PropertyName prop) => prop.Name.Length == 0;

        public static bool operator ==(PropertyName a, PropertyName b) => a.Name == b.Name;

        public static bool operator !=(PropertyName a, PropertyName b) => a.Name != b.Name;

        public override bool Equals(object other) => other is PropertyName p && p == this;

        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;
    }
}
