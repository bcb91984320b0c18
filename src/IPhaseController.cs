/// <summary>
/// Implementers are told which PhaseEvent finished through OnPhaseFinished.
/// </summary>
public interface IPhaseController
{
    void OnPhaseFinished(PhaseEvent finishedPhase);
}
