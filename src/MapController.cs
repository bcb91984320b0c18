/*
 * Runs the world map screen. On enable it reads the active input scheme, gathers every
 * MapLocationUI in the scene, initialises them and subscribes to the pointer and map input
 * actions, and it undoes those subscriptions on disable. Input callbacks only store positions and
 * flags, and Update consumes them each frame: it pans the camera on drag, steps the selection with
 * the stick, detects which node was pressed and fills the sliding location panel with that node's
 * minimum bet, character and names. PayCost then records the selected location and visit index in
 * shared variables and starts the visit. On mobile, or with the static-camera test flag, the
 * camera stays fixed and dragging does nothing.
 */
using DG.Tweening;
using Fentafen.Localisation;
using Save;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MapController : MonoBehaviour
{
    /// <summary>
    /// Seconds DOTween takes to slide the location panel from its hidden offset to anchored
    /// position zero.
    /// </summary>
    private const float LOCATION_PANEL_SLIDE_DURATION = 0.6f;

    [InspectorButton("InitializeMap")]
    [SerializeField] private MapLocationVar currentLocation;
    [SerializeField] private IntVar currentVisit;
    [SerializeField] private Transform map = default;
    [SerializeField] private Rect mapDragBounds;
    [SerializeField] private RectTransform locationPanel;
    [SerializeField] private TMP_Text amount;
    [SerializeField] private TMP_Text greyedAmount;
    [SerializeField] private LocalisedText localisedLocationName;
    [SerializeField] private LocalisedText localisedCharacterName;
    [SerializeField] private TMP_Text locationName;
    [SerializeField] private TMP_Text characterName;
    [SerializeField] private Image characterPortrait;
    [SerializeField] private GameObject locationPanelButton;
    [SerializeField] private GameObject locationPanelGreyedButton;
    [SerializeField] private Transform playerLocation;

    [SerializeField] private GameObject backButton;
    [SerializeField] private IntVar money;
    [SerializeField] private CameraAct m_camera;
    [SerializeField] private bool m_testStaticCamera = false;

    /// <summary>
    /// The node whose details fill the location panel. It is null until a node is pressed, and
    /// CleanupMap sets it back to null.
    /// </summary>
    private MapLocationUI selectedLocationUI;
    private readonly List<MapLocationUI> locationUIs = new();
    /// <summary>
    /// MousePressed sets this when the press lands on UI or on a collider with an Interaction, so
    /// MouseDragged ignores that press instead of panning.
    /// </summary>
    private bool isInvalidDrag = false;

    // The minimum bet for accessing a location or talking to a character
    private int m_minimumBet;

    private GameplayInputActions m_inputActions;

    private Vector2 m_inputPosition;
    private Vector2 m_lastInputPosition;
    private bool m_inputPressed;

    /// <summary>
    /// Reused for every node raycast, so RaycastNonAlloc drops any hits beyond 16.
    /// </summary>
    private readonly RaycastHit2D[] raycastResultsBuffer = new RaycastHit2D[16];

    private bool m_controllerInputDevice;
    private Vector2 m_controllerInputDirection;
    /// <summary>
    /// Latch for the stick: it stays true while the stick is held past the 0.1 dead zone, so one
    /// push moves the selection only once.
    /// </summary>
    private bool m_controllerInputPressed;
    /// <summary>
    /// Set when the validate binding starts and cleared by Update after one trigger, so holding the
    /// button fires it once.
    /// </summary>
    private bool m_controllerValidateInput;
    private bool m_mobileInput;

    #region Event Bindings
    private void Awake()
    {
        // Cached once so that OnEnable and OnDisable subscribe and unsubscribe on the same
        // instance.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnPointerInteractionOnperformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    private void OnPointerPressOnstarted(InputAction.CallbackContext ctx)
    {
        MousePressed();
    }

    private void OnPointerPressOncanceled(InputAction.CallbackContext ctx)
    {
        m_inputPressed = false;
    }

    private void OnDPadInteractionOnperformed(InputAction.CallbackContext ctx)
    {
        m_controllerInputDirection = ctx.ReadValue<Vector2>();
    }

    private void OnValidateBindingOnstarted(InputAction.CallbackContext ctx)
    {
        m_controllerValidateInput = true;
    }

    private void OnValidateBindingOncanceled(InputAction.CallbackContext ctx)
    {
        m_controllerValidateInput = false;
    }

    private void MoneyCheat(InputAction.CallbackContext ctx)
    {
        // Adds 200 each time the MoneyCheat action is performed.
        money.value += 200;
    }
    #endregion

    private void OnEnable()
    {
        // Both scheme flags are read before InitializeMap, which uses them to pin the camera and
        // to auto-select the player's node.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        m_mobileInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;

        InitializeMap();

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.Map.Get());

        m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionOnperformed;
        m_inputActions.Pointer.PointerPress.started += OnPointerPressOnstarted;
        m_inputActions.Pointer.PointerPress.canceled += OnPointerPressOncanceled;

        m_inputActions.Map.DPadInteraction.performed += OnDPadInteractionOnperformed;
        m_inputActions.Map.ValidateBinding.started += OnValidateBindingOnstarted;
        m_inputActions.Map.ValidateBinding.canceled += OnValidateBindingOncanceled;
        m_inputActions.Map.MoneyCheat.performed += MoneyCheat;
    }

    private void OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.Map.Get());

        // Mirrors OnEnable, so a disabled map keeps no handlers on the shared input actions.
        m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionOnperformed;
        m_inputActions.Pointer.PointerPress.started -= OnPointerPressOnstarted;
        m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressOncanceled;

        m_inputActions.Map.DPadInteraction.performed -= OnDPadInteractionOnperformed;
        m_inputActions.Map.ValidateBinding.started -= OnValidateBindingOnstarted;
        m_inputActions.Map.ValidateBinding.canceled -= OnValidateBindingOncanceled;
        m_inputActions.Map.MoneyCheat.performed -= MoneyCheat;
    }

    public void ResetMap()
    {
        // The nodes are destroyed and then gathered again, so the list is rebuilt from the scene.
        CleanupMap();
        InitializeMap();
    }

    private void CleanupMap()
    {
        // Returns the map root to the world origin before the nodes are rebuilt.
        map.transform.position = Vector3.zero;
        foreach (var ui in locationUIs)
        {
            Destroy(ui.gameObject);
        }
        selectedLocationUI = null;
    }

    /// <summary>
    /// Locks map to starting position
    /// </summary>
    private void InitializeMap()
    {
        // The panel starts hidden and pushed right by its own width; Update slides it from this
        // offset to zero.
        locationPanel.gameObject.SetActive(false);
        locationPanel.anchoredPosition = new Vector2(locationPanel.rect.width, 0);
        locationUIs.Clear();
        locationUIs.AddRange(FindObjectsOfType<MapLocationUI>());
        // Mobile and the static test mode fix the camera height at -6, and MouseDragged also
        // returns early in these modes, so the view never pans.
        if (m_mobileInput || m_testStaticCamera)
        {
            var pos = m_camera.transform.localPosition;
            m_camera.transform.localPosition = new Vector3(pos.x, -6, pos.z);
        }

        // The loop walks backwards so that RemoveAt on a failed node does not shift the indices
        // still to be visited.
        for (int i = locationUIs.Count - 1; i >= 0; i--)
        {
            var locationUI = locationUIs[i];
            // Init returns false when the node has no location or the location is not unlocked,
            // and that node is then dropped from the list.
            if (!locationUI.Init())
            {
                locationUIs.RemoveAt(i);
            }

            // The node matching the last visited location gets the player marker.
            if (locationUI.location == MapManager.Instance.State.LastLocation)
            {
                playerLocation.position = locationUI.transform.position;

                // Select active location node on controller
                if (m_controllerInputDevice)
                {
                    // Simulating a press makes Update pick this node, so a gamepad starts with a
                    // selection.
                    locationUI.interaction.OnPointerPress();
                }
            }
        }
    }

    /// <summary>
    /// Handles input and UI updates in map. Also checks if location panel should 
    /// be activated if a location is selected.
    /// </summary>
    private void Update()
    {
        // MousePressed sets m_inputPressed only when the press missed both UI and nodes, and
        // release clears it.
        if (m_inputPressed)
        {
            MouseDragged();
        }

        // Start stick input push
        if (!m_controllerInputPressed && Mathf.Abs(m_controllerInputDirection.magnitude) > 0.1f)
        {
            m_controllerInputPressed = true;
            ControllerPointSelect();
        }

        // Detect if stick input has been released
        if (Mathf.Abs(m_controllerInputDirection.magnitude) < 0.1f && m_controllerInputPressed)
        {
            m_controllerInputPressed = false;
        }

        // Check which node the player has pressed on
        foreach (var locationUI in locationUIs)
        {
            // Only a node other than the current selection triggers a switch, so pressing the
            // selected node again does not rebuild the panel.
            if (locationUI != selectedLocationUI && locationUI.interaction.hasPressed)
            {
                if (selectedLocationUI != null)
                {
                    selectedLocationUI.Unselected();
                }
                selectedLocationUI = locationUI;
                selectedLocationUI.Selected();

                // Enable location panel
                locationPanel.gameObject.SetActive(true);
                // Slides the panel back to anchored x 0 over the slide duration.
                locationPanel.DOAnchorPos(Vector2.zero, LOCATION_PANEL_SLIDE_DURATION);

                var location = selectedLocationUI.location;
                bool isUnavailable = MapManager.Instance.State.IsUnavailable(location);
                int visitIndex = location.NextVisitIndex;

                // Get the minimum bet for character/location
                m_minimumBet = location.GetMinimumBet(visitIndex);

                // For example, a bet of 50 with 80 money shows the normal button and its amount,
                // while a bet of 120 shows the greyed one. An unavailable location hides both
                // buttons in either case.
                if (m_minimumBet <= money)
                {
                    locationPanelButton.SetActive(!isUnavailable);
                    locationPanelGreyedButton.SetActive(false);
                    amount.text = $"{m_minimumBet}{"<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>"}";
                }
                else
                {
                    locationPanelGreyedButton.SetActive(!isUnavailable);
                    locationPanelButton.SetActive(false);
                    greyedAmount.text = $"{m_minimumBet}{"<size=65%><sprite=\"UIAtlas\" name=\"UIMoney_Greyed\"></size>"}";
                }

                var talker = location.GetCharacter(visitIndex);
                // If Ref() gives null, ?. passes a null name and portrait on instead of throwing.
                localisedCharacterName.SetText(talker.Ref()?.characterName);
                characterPortrait.sprite = talker.Ref()?.GetPortrait("neutral", true);
                localisedLocationName.SetText(location.MainName);
                // Stops after the first newly pressed node, so at most one selection change
                // happens per frame.
                break;
            }
        }

        // Controller button input
        if (m_controllerValidateInput)
        {
            // Cleared before the trigger runs, so each button press acts once.
            m_controllerValidateInput = false;
            ControllerButtonTrigger();
        }
    }

    private void ControllerButtonTrigger()
    {
        // Only the affordable button is checked, so validate does nothing while the greyed button
        // is shown.
        if (locationPanelButton.activeInHierarchy)
        {
            Button button = locationPanelButton.GetComponentInChildren<Button>();
            if (button != null)
            {
                button.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// For controller input. Selects a different node on directional pad press.
    /// </summary>
    private void ControllerPointSelect()
    {
        MapLocationUI nextSelectUI = null;
        // With nothing selected, a stick push picks the first gathered node instead of searching
        // by direction.
        if (selectedLocationUI == null)
        {
            if (locationUIs.Count > 0)
            {
                locationUIs[0].interaction.OnPointerPress();
            }
            return;
        }

        Vector3 currentPos = selectedLocationUI.transform.position;
        Vector2 controllerInput = m_controllerInputDirection.normalized;
        // These starting values set the bar: a node must lie within 100 units and be aligned with
        // the stick by more than 0.25.
        float bestDot = 0f;
        float closestDistance = 100f;

        foreach (var locationUI in locationUIs)
        {
            if (locationUI != selectedLocationUI)
            {
                Vector2 dirVector = locationUI.transform.position - currentPos;
                Vector2 dirNormalized = dirVector.normalized;

                float currentDist = Vector2.Distance(locationUI.transform.position, currentPos);
                float newDot = Vector2.Dot(dirNormalized, controllerInput);

                // A node replaces the current best only when it is both better aligned and closer,
                // so the result depends on iteration order. Example with the stick pushed right
                // from (0,0): a node at (3,0) has dot 1 and distance 3, so it is kept. A later
                // node at (2,2) has dot 0.71 and distance 2.83, and it is rejected because its dot
                // is lower.
                if (newDot > bestDot && newDot > 0.25f && currentDist < closestDistance)
                {
                    nextSelectUI = locationUI;
                    bestDot = newDot;
                    closestDistance = currentDist;
                }
            }
        }

        // Select next node
        if (nextSelectUI != null)
        {
            // Releasing the old node's interaction and pressing the new one lets Update perform
            // the switch.
            selectedLocationUI.interaction.OnPointerRelease();
            nextSelectUI.interaction.OnPointerPress();
        }
    }

    /// <summary>
    /// Detects mouse presses on location nodes. Enable map panning if no nodes are selected.
    /// </summary>
    private void MousePressed()
    {
        m_inputPosition = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();
        // A press over a UI element never pans the map.
        isInvalidDrag = EventSystem.current.IsPointerOverGameObject();
        if (isInvalidDrag)
        {
            return;
        }

        // check if we hit anything
        Ray ray = Camera.main.ScreenPointToRay(m_inputPosition);
        int numHitResults = Physics2D.RaycastNonAlloc(ray.origin, ray.direction, raycastResultsBuffer);
        for (int i = 0; i < numHitResults; i++)
        {
            // Hitting any collider with an Interaction means a node was pressed, so the press
            // selects rather than pans.
            if (raycastResultsBuffer[i].collider.GetComponent<Interaction>())
            {
                isInvalidDrag = true;
                return;
            }
        }

        m_inputPressed = true;
        // The drag starts from the press point, so the first delta is zero.
        m_lastInputPosition = m_inputPosition;
    }

    /// <summary>
    /// Calculates movement of the map and moves the map around.
    /// </summary>
    private void MouseDragged()
    {
        if (isInvalidDrag || m_mobileInput || m_testStaticCamera)
        {
            return;
        }

        Vector2 posDelta = m_inputPosition - m_lastInputPosition;
        var cam = Camera.main;
        // Subtracting the world point of the screen origin turns the pixel delta into a
        // world-space delta.
        Vector3 deltaInWorldSpace = cam.ScreenToWorldPoint(posDelta) - cam.ScreenToWorldPoint(Vector3.zero);

        m_lastInputPosition = m_inputPosition;
        // Moving the camera opposite to the drag makes the map follow the pointer.
        m_camera.transform.position -= deltaInWorldSpace;

        var bounds = m_camera.GetBounds();

        // Get distance from left of screen, depending on if location panel is active or not
        float locationPanelLeft = locationPanel.gameObject.activeSelf
            ? bounds.xMin + 0.7f * bounds.width
            : bounds.xMax;

        // With the panel open, the right edge of the view is taken at 70% of its width, so the
        // clamp keeps map content left of the panel. For example, a view with xMin 0 and width 10
        // uses 7 instead of 10.
        if (bounds.xMin < mapDragBounds.xMin)
        {
            // Each overshoot shifts the rect back inside. For example, xMin -12 against a bound of
            // -10 moves the rect right by 2.
            bounds.x += mapDragBounds.xMin - bounds.xMin;
        }
        if (locationPanelLeft > mapDragBounds.xMax)
        {
            bounds.x -= locationPanelLeft - mapDragBounds.xMax;
        }
        if (bounds.yMin < mapDragBounds.yMin)
        {
            bounds.y += mapDragBounds.yMin - bounds.yMin;
        }
        if (bounds.yMax > mapDragBounds.yMax)
        {
            bounds.y -= bounds.yMax - mapDragBounds.yMax;
        }

        // The camera is recentred on the clamped rect and keeps its own z.
        m_camera.transform.position = bounds.center.AsVector3(m_camera.transform.position.z);
    }

    public void BackButton()
    {
    }

    /// <summary>
    /// Run visit on current location.
    /// </summary>
    public void PayCost()
    {
        // Check player has enough money to visit location or character
        if (money.value < m_minimumBet)
        {
            return;
        }

        // This step needs a selected node. The location, and the visit index read before
        // DoNextVisit runs, are stored in the shared variables.
        currentLocation.value = selectedLocationUI.location;
        currentVisit.value = selectedLocationUI.location.NextVisitIndex;

        selectedLocationUI.location.DoNextVisit();
    }

    private void OnDrawGizmos()
    {
        // Draws the drag bounds in the Scene view so they can be tuned against the map.
        Gizmos.DrawWireCube(mapDragBounds.center, mapDragBounds.size.AsVector3(1));
    }
}
