/*
 * GameEvent whose phase finishes only when every named element waited on during it has been
 * resolved; the controller passed to BeginPhase is then told through OnPhaseFinished. BeginPhase
 * guards the raise by waiting on the phase's own name, so listeners can add their own WaitFor
 * entries before that guard is resolved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Events/Phase Event")]
[GenerateVarType(typeof(PhaseEvent))]
public class PhaseEvent : GameEvent
{
    /// <summary>
    /// Outstanding element names; WaitFor refuses duplicates.
    /// </summary>
    private readonly List<string> phaseElements = new List<string>();

    private IPhaseController m_phaseController;
    private bool m_beingPerformed;

    [InspectorButton(nameof(PrintPhaseElements))]
    [SerializeField]
    private bool debugLogWaitForAndResolves;

    public IEnumerable<string> WaitingFor => phaseElements;

    public void BeginPhase(IPhaseController phaseController)
    {
        m_phaseController = phaseController;

        // Beginning again before the phase has finished logs an error and drops the old wait list,
        // so the earlier run's pending elements no longer hold up the phase.
        if (m_beingPerformed)
        {
            Debug.LogError(
                $"Attempting to perform phase '{name}' that is already being performed. " +
                $"phaseElements='{string.Join(",", phaseElements)}'");

            phaseElements.Clear();
        }

        m_beingPerformed = true;

        // Example: a listener calls WaitFor("anim") during Raise, leaving [name, "anim"];
        // Resolve(name) leaves ["anim"], and a later Resolve("anim") empties the list and finishes
        // the phase. If no listener waits, Resolve(name) finishes it at once.
        WaitFor(name);
        Raise();
        Resolve(name);
    }

    public void WaitFor(IEnumerable<string> phaseElements)
    {
        if (phaseElements != null)
        {
            foreach (var element in phaseElements)
            {
                WaitFor(element);
            }
        }
    }

    public void WaitFor(string phaseElement)
    {
        if (debugLogWaitForAndResolves)
            Debug.Log($"{nameof(PhaseEvent)} {name}: WaitFor '{phaseElement}' @ {Time.time}");

        if (phaseElements.Contains(phaseElement))
        {
            Debug.LogWarning($"{nameof(PhaseEvent)} {name}: attempted to wait for phase element '{phaseElement}' that is already being waited on. Will not add duplicate entry to wait list.");
            return;
        }

        phaseElements.Add(phaseElement);
    }

    public void Resolve(string phaseElement)
    {
        if (debugLogWaitForAndResolves)
            Debug.Log($"{nameof(PhaseEvent)} {name}: Resolving '{phaseElement}' @ {Time.time}");

        // Resolving an unknown or already resolved element only logs a warning, so it can never
        // end a phase.
        if (!phaseElements.Remove(phaseElement))
        {
            Debug.LogWarning($"{nameof(PhaseEvent)} {name}: attempted to resolve phase element '{phaseElement}' without waiting first. Will not raise even if no more in wait list.");
            return;
        }

        if (phaseElements.Count != 0)
            return;

        m_beingPerformed = false;
        m_phaseController.OnPhaseFinished(this);
    }

    private void PrintPhaseElements()
    {
        Debug.Log(nameof(PhaseEvent) + " " + name + " is waiting on: " + string.Join(", ", phaseElements));
    }

    public void ClearPhaseElements()
    {
        m_beingPerformed = false;
        phaseElements.Clear();
    }

    public override void Reset()
    {
        base.Reset();

        phaseElements.Clear();
        m_beingPerformed = false;
    }

    [ExposedFunction("Phases/Is Phase Being Performed")]
    private static bool IsPhaseBeingPerformed(PhaseEvent phase)
    {
        return phase.m_beingPerformed;
    }
}
