namespace ORLL
{
    /// <summary>
    /// Receives the Localizer's messages (see Localizer.SetLogger).
    /// </summary>
    public interface ILocalizerLogger
    {
        void Log(string message);
        void LogWarning(string message);
        void LogError(string message);
    }
}
