namespace LogicGraphs
{
    /// <summary>
    /// Direction of a node port: inputs read links, outputs are read through them.
    /// </summary>
    public enum PortType
    {
        Input,
        Output
    }
}
