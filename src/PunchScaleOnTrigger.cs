/*
 * Plays a DOTween punch-scale on this transform when any trigger event is raised, and also on
 * enable if punchOnEnable is set. Only one punch runs at a time: starting a new one completes the
 * running tween first.
 */
using DG.Tweening;
using UnityEngine;

public class PunchScaleOnTrigger : MonoBehaviour, IGameEventListener
{
    [SerializeField, Range(0f, 2f)] float scale;
    [SerializeField] float duration;
    [SerializeField, Range(0, 20)] int vibrato;
    [SerializeField, Range(0f, 1f)] float elasticity;
    [Space]
    [SerializeField] GameEvent[] triggers;
    [SerializeField] bool punchOnEnable;

    Tween m_Tween;
    public bool IsAnimating => m_Tween != null;

    protected void OnEnable()
    {
        if (punchOnEnable)
        {
            Punch();
        }

        foreach (var trigger in triggers) trigger.RegisterListener(this);
    }

    protected void OnDisable()
    {
        foreach (var trigger in triggers) trigger.UnregisterListener(this);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        // Currently unused argument
        Punch();
    }

    public void Punch()
    {
        // Kill(true) jumps the running tween to its end, so the next punch starts from the settled
        // scale and not from the middle of a bounce.
        if (m_Tween != null) m_Tween.Kill(true); // Complete current animation if one is running
        
        m_Tween = transform
            .DOPunchScale(scale * Vector3.one, duration, vibrato, elasticity)
            .OnComplete(() => m_Tween = null);
    }
}
