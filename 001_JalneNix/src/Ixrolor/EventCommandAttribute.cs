using System;

namespace Ixrolor
{
    /// <summary>
    /// Names a command for the editor's add-command menu: category, then display name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EventCommandAttribute : Attribute
    {
        public EventCommandAttribute(string category, string displayName)
        {
            Category = category;
            DisplayName = displayName;
        }

        public string Category { get; }
        public string DisplayName { get; }
    }
}
