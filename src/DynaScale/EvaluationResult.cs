namespace InstanceControllerWorker.DynaScale
{
    /// <summary>
    /// The decision of Evaluation.EvaluateSystemStatus: scale in, no change, or scale out.
    /// </summary>
    public enum EvaluationResult
    {
        Dec = -1,
        NoAction = 0,
        Inc = 1
    }
}
