namespace InstanceControllerWorker.DynaScale
{
    /// <summary>
    /// What one averaged window says. An empty window slot holds 0 and so counts as NoInd.
    /// </summary>
    public enum EvaluationIndication
    {
        Dec = -1,
        NoInd = 0,
        Inc = 1
    }
}
