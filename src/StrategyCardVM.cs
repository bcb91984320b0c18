/*
 * Shows one strategy as a card, taking its front and back sprites from the Strategy passed to
 * Init. It switches between locked and unlocked views based on the strategy manager. Toggle
 * changes from the wrapped UIToggleable are raised again as IsToggledChanged, carrying this card,
 * so a parent can tell the cards apart. Sync runs on enable and on Init. A card enabled before
 * Init therefore shows null sprites and whatever unlock state the manager reports for a null
 * strategy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UI;

public class StrategyCardVM : MonoBehaviour
{
	[SerializeField]
	private GameObject m_Locked = null;

	[SerializeField]
	private GameObject m_Unlocked = null;

	[SerializeField]
	private Image m_FrontImage = null;

	[SerializeField]
	private Image m_BackImage = null;

	[SerializeField]
	private UIToggleable m_Toggleable = null;

	/// <summary>
	/// Starts with an empty handler so it can be raised without a null check.
	/// </summary>
	public event Action<StrategyCardVM, bool> IsToggledChanged = (card, isToggled) => { };

	private Strategy m_Strategy = null;


	public Strategy Strategy => m_Strategy;

	public bool IsToggled
	{
		get => m_Toggleable.Ref()?.IsToggled ?? false;
		set => m_Toggleable.Ref()?.SetIsToggled(value);
	}

	public UIToggleGroup ToggleGroup
	{
		get => m_Toggleable.Ref()?.Group;
		set
		{
			if (m_Toggleable != null)
				m_Toggleable.Group = value;
		}
	}

	/// <summary>
	/// Looked up with GetComponent on every access rather than cached.
	/// </summary>
	public UIClickable Clickable => GetComponent<UIClickable>();


	protected void Awake()
	{
		if (m_Toggleable != null)
		{
			m_Toggleable.IsToggledChanged.AddListener(Toggleable_ValueChanged);
		}
	}

	protected void OnEnable()
	{
		Sync();
	}

	protected void OnDestroy()
	{
		if (m_Toggleable != null)
		{
			m_Toggleable.IsToggledChanged.RemoveListener(Toggleable_ValueChanged);
		}
	}


	public void Init(Strategy strategy)
	{
		m_Strategy = strategy;
		Sync();
	}


	private void Toggleable_ValueChanged(UIToggleable toggleable, bool value)
	{
		IsToggledChanged(this, value);
	}

	private void Sync()
	{
		if (m_FrontImage != null)
			m_FrontImage.sprite = m_Strategy.Ref()?.sprite;

		if (m_BackImage != null)
			m_BackImage.sprite = m_Strategy.Ref()?.backSprite;

		// Unlock state is read from StrategyManager on each Sync, and exactly one of the locked
		// and unlocked objects is active afterwards.
		bool isUnlocked = StrategyManager.Instance.IsUnlocked(m_Strategy);
		m_Locked.Ref()?.SetActive(!isUnlocked);
		m_Unlocked.Ref()?.SetActive(isUnlocked);
	}
}
