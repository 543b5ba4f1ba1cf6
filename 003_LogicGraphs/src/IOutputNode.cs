namespace LogicGraphs
{
    /// <summary>
    /// A node the runner evaluates at the end of each pass to push values into the scene.
    /// </summary>
    public interface IOutputNode
    {
        void EvaluateOutput(IEvaluationContext context, bool isStateRestoration);
    }
}
