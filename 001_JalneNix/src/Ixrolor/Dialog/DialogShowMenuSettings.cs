namespace Ixrolor.Dialog
{
    public class DialogShowMenuSettings
    {
        public DialogShowMenuSettings(string[] items)
        {
            Items = items;
        }

        /// <summary>
        /// The labels in display order; the selected index points into this array.
        /// </summary>
        public string[] Items { get; }
    }
}
