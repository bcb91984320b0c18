using UnityEngine;
using UnityEngine.Serialization;

//Abstract class for general tecnique behaviour
public abstract class Technique : MonoBehaviour {

	[SerializeField]
	private SyncEvent finishedTechnique;

	// Suspicion settings
	[FormerlySerializedAs("techniqueData")]
	[SerializeField]
	private TechniqueSuspicionSettings suspicionSettings = null;
	[SerializeField]
	protected SuspicionSystem suspicionSystem = null;
	[SerializeField]
	protected BoolVar failedTechniqueVar;
	[SerializeField]
	protected BoolVar preventRightButtonDisplayVar;

	[SerializeField]
	private bool m_allowControlSchemeSwitching = false;

	//Name of technique
	public abstract string TechniqueName { get; }

	/* Unity Functions */
	protected void OnEnable() {
		// Suspicion settings
		if (suspicionSettings == null) {
			// Settings are passed on to the suspicion system even when null.
			Debug.LogWarning("Running technique with no TechniqueSuspicionSettings specified. Suspicion will be static.");
		}
		suspicionSystem.SetSuspicionSettings(suspicionSettings);

		// Check we are using the right input scheme
		if (!m_allowControlSchemeSwitching) {
			// Locking the scheme and subscribing here must be undone in OnDisable under the same
			// flag, or the lock and handler would leak.
			InputManager inputMan = InputManager.Instance;
			inputMan.LockScheme();
			inputMan.SchemeChanged += InputManager_SchemeChanged;
		}

		// Needed for technique-dependant dialogue
		finishedTechnique.WaitFor(TechniqueName, false);

		// Runs after the base setup, so subclasses see a locked scheme and a pending finish event.
		_OnEnable();
	}

	protected void OnDisable() {
		// Subclass teardown runs before the scheme is unlocked and the finish event resolves.
		_OnDisable();

		// Stop suspicion timer, in case player switched control scheme
		suspicionSystem.StopTiming();

		// Check we are using the right input scheme
		if (!m_allowControlSchemeSwitching) {
			InputManager inputMan = InputManager.Instance;
			inputMan.UnlockScheme();
			inputMan.SchemeChanged -= InputManager_SchemeChanged;
		}

		// Needed for technique-dependant dialogue
		finishedTechnique.Resolve(TechniqueName);
	}

	// Called during OnEnable/OnDisable to be overridden by child class
	protected virtual void _OnEnable() { }
	protected virtual void _OnDisable() { }

	/* External Functions */

	public void SetSuspicionSettings(TechniqueSuspicionSettings newTechniqueSuspicionSettings) {
		// Takes effect only on the next OnEnable, where it is handed to the suspicion system.
		suspicionSettings = newTechniqueSuspicionSettings;
	}

	private void InputManager_SchemeChanged(InputManager.Scheme scheme) {
		InputManager inputMan = InputManager.Instance;
		// Pausing leaves the technique active until the player restores the locked scheme.
		if (!inputMan.IsSchemeValid) {
			Debug.LogError(string.Format("Activated an input scheme ({0}) other than the locked one ({1})", scheme, inputMan.LockedScheme));
			// Best we can do is to open the pause overlay, and hope the player resets the settings at some point
			PauseManager.Instance.Pause("input_scheme", 0);
		}
	}

} // END */
