namespace GiftForPlayerOne
{
    /// <summary>
    /// Unity stores these as integers; add new kinds only at the end.
    /// </summary>
    public enum NarrativeStepType
    {
        Dialogue,
        Wait,
        Choice,
        SetStage,
        SetMomentum,
        SetGameObjectActive,
        AnimatorTrigger
    }
}
