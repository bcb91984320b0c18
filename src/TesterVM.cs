/*
 * Marks the current map visit as won on demand. A button, enabled only while a current location is
 * set, opens a confirmation dialog. Confirming records the win, tops up money when it is low and
 * loads the next scene.
 */
using System;
using Fentafen.Audio;
using Fentafen.Localisation;
using Save;
using Scenes;
using UI;
using UnityEngine;
using UnityEngine.Events;

public class TesterVM : MonoBehaviour
{
    #region Settings ---------------------------------------------------------

    [Header("Settings")]
    [SerializeField] private int m_MoneyThreshold = 100;
    [SerializeField] private int m_MoneyPerSceneCompletion = 200;

    #endregion
    
    #region Fields -----------------------------------------------------------

    [Header("Items")]
    [SerializeField] private UIButton m_CompleteScene;
    
    [Header("Dialogs")]
    [SerializeField] private ConfirmDialogVM m_ConfirmCompleteSceneDialog;

    [Header("Vars")]
    [SerializeField] private MapLocationVar m_CurrentLocation;
    [SerializeField] private IntVar m_CurrentVisit;
    [SerializeField] private IntVar m_PlayerMoney;

    [SerializeField] private MapLocation m_Versailles;

    #endregion

    #region Messages ---------------------------------------------------------

    protected void Start()
    {
        Hook(m_CompleteScene, ShowConfirmCompleteSceneDialog);
        // The dialog's Confirmed event carries out the completion; the button itself only shows
        // the dialog.
        m_ConfirmCompleteSceneDialog.Ref()?.Confirmed?.AddListener(ConfirmCompleteSceneDialog_Confirmed);
    }

    /// <summary>
    /// Polled every frame, so the button follows the current location as it is set or cleared.
    /// </summary>
    protected void Update()
        => m_CompleteScene.Ref()?
            .SetInteractable(m_CurrentLocation.Ref()?.value != null);

    #endregion

    #region Data Binding -----------------------------------------------------

    private void ConfirmCompleteSceneDialog_Confirmed(ConfirmDialogVM arg0)
    {
        MapManager.Instance.State.RecordVisitWin(m_CurrentLocation.value, m_CurrentVisit.value);

        // Money is topped up only while it is below m_MoneyThreshold. With the defaults, 50
        // becomes 250 and 150 is left unchanged.
        if (m_PlayerMoney != null
            && m_PlayerMoney.value < m_MoneyThreshold)
        {
            m_PlayerMoney.value += m_MoneyPerSceneCompletion;
        }
        
        // Winning visit 1 at the m_Versailles location loads the epilogue scene instead of
        // returning to the map.
        if (m_CurrentLocation.value == m_Versailles && m_CurrentVisit.value == 1)
        {
            SceneLoadManager.Instance.LoadScene("epilogue_location");
            return;
        }
        
        SceneLoadManager.Instance.LoadMap();
    }

    private void Hook(UIButton button, Action handler)
    {
        if (button != null)
        {
            button.Ref().Clicked?.AddListener(() => handler?.Invoke());
        }
    }
    #endregion
    
    #region Handlers ---------------------------------------------------------

    private void ShowConfirmCompleteSceneDialog() => m_ConfirmCompleteSceneDialog.Ref()?.Show();

    #endregion
}
