/*
 * Displays the strategy held in a StrategyVar as a card sprite and a localised name. It listens to
 * that variable while enabled and redraws on every event it raises, as well as once on enable.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class StrategyCardUI : MonoBehaviour, IGameEventListener
{
    [FormerlySerializedAs("strategy")]
    [SerializeField]
    private StrategyVar m_StrategyVar;

    [FormerlySerializedAs("image")]
    [SerializeField]
    private UnityEngine.UI.Image m_Image;

    [FormerlySerializedAs("nameLabel")]
    [SerializeField]
    private Fentafen.Localisation.LocalisedText m_NameLabel;

    protected void OnEnable()
    {
        this.m_StrategyVar.Ref()?.RegisterListener(this);
        // Syncing straight after registering means the card shows the current value even if no
        // event arrives.
        this.Sync();
    }

    protected void OnDisable()
    {
        this.m_StrategyVar.Ref()?.UnregisterListener(this);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        this.Sync();
    }

    private void Sync()
    {
        Strategy strategy = this.m_StrategyVar.value;
        // A null strategy leaves the card showing whatever sprite and name it last displayed.
        if (strategy != null)
        {
            // update the image
            if (this.m_Image != null)
            {
                this.m_Image.sprite = strategy.sprite;
            }

            // update the name label
            this.m_NameLabel.Ref()?.SetText(strategy.strategyName);
        }
    }
}
