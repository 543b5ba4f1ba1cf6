using System;

namespace ORLL
{
    /// <summary>
    /// Reads the texts of one unit (e.g. "Action/Default") from the Localizer's current pack.
    /// </summary>
    public interface ILocalizationUnitHandle : IDisposable
    {
        /// <summary>
        /// The current pack's text for key, else the fallback pack's, else fallback.
        /// </summary>
        string GetText(string key, string fallback);
    }
}
