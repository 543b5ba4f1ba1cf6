namespace Ixrolor
{
    /// <summary>
    /// The two stores a variable reference can name.
    /// </summary>
    public interface IVariableStoreContainer
    {
        IVariableStore TemporaryVariables { get; }
        IVariableStore EventVariables { get; }
    }
}
