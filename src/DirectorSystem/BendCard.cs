/*
 * Configures the bend technique component on the active mini-scene and starts it with the cards,
 * an optional destination pile and a count to play. It either finishes at once or waits for
 * finishedTechnique, registering before Run so an early completion is caught.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem
{
	/// <summary>
	/// Direction for initiating the bend technique.
	/// </summary>
	[CreateDirectionMenu("Techniques/Bend Card")]
	class BendCard : Direction, IGameEventListener
	{
		[HideInInspector, SerializeField] private GameEvent finishedTechnique;
		
		[SerializeField] private CardsVar cards;

		[Tooltip("The place where the bent cards are placed.")]
		[SerializeField] private CardsVar destination;
		
		[Tooltip("The number of cards to play. Use 0 or a negative number to play all the cards in the hand.")]
		[SerializeField] private IntRef cardsToPlay;

		[FormerlySerializedAs("specialLimboVersion")]
		[SerializeField] private bool limboVersion = false;
		[SerializeField] private UiMode uiMode;
		[SerializeField] private bool showLabels;

		[SerializeField] private bool continueImmediately = false;

		/// <summary>
		/// On shows both constraint displays. HideLowConstraintInitially shows them but hides the
		/// low one at first. Off shows neither.
		/// </summary>
		private enum UiMode { On, HideLowConstraintInitially, Off }

		public override void Start()
		{
			BendCardAct technique = MiniSceneManager.ActiveMiniScene.GetComponent<BendCardAct>();
			
			if(!continueImmediately) finishedTechnique.RegisterListener(this);
			
			technique.LimboVersion = limboVersion;
			technique.DisplayHighAndLowConstraints = uiMode != UiMode.Off;
			technique.HideLowConstraintUIInitially = uiMode == UiMode.HideLowConstraintInitially;
			technique.ShowLabels = showLabels;
			// When destination is unset, null is passed as the destination.
			technique.Run(cards, destination.Ref()?.value, cardsToPlay.value);
			
			if(continueImmediately) Stop();
		}

		public override void Stop()
		{
			if(!continueImmediately) finishedTechnique.UnregisterListener(this);
			
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			Stop();
		}
	}
}
