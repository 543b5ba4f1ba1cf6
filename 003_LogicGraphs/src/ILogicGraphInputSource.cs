namespace LogicGraphs
{
    /// <summary>
    /// Scene component a graph reads its input value from.
    /// </summary>
    public interface ILogicGraphInputSource
    {
        bool FetchLogicState();
    }
}
