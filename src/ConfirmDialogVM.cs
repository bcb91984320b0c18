using System;
using UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Yes/no dialog that queues the close of the top dialog, itself, then raises Confirmed or Canceled
/// with itself as the argument.
/// </summary>
public class ConfirmDialogVM : MonoBehaviour
{
    [SerializeField] private UIDialog m_Dialog;
    [SerializeField] private UIButton m_ConfirmButton;
    [SerializeField] private UIButton m_CancelButton;
    [SerializeField] private ConfirmedEvent m_Confirmed = new ConfirmedEvent();
    [SerializeField] private CanceledEvent m_Canceled = new CanceledEvent();

    [Serializable]
    public class ConfirmedEvent : UnityEvent<ConfirmDialogVM>
    {

    }

    [Serializable]
    public class CanceledEvent : UnityEvent<ConfirmDialogVM>
    {

    }

    protected void Awake()
    {
        if (m_Dialog != null)
        {
            m_Dialog.IsShownChanged += Dialog_ShownChanged;
            m_Dialog.IsFocusedChanged += Dialog_FocusChanged;
        }
    }

    protected void Start()
    {
        m_ConfirmButton.Ref()?.Clicked.AddListener(ConfirmButton_Clicked);
        m_CancelButton.Ref()?.Clicked.AddListener(CancelButton_Clicked);
    }

    protected void OnDestroy()
    {
        m_ConfirmButton.Ref()?.Clicked.RemoveListener(ConfirmButton_Clicked);
        m_CancelButton.Ref()?.Clicked.RemoveListener(CancelButton_Clicked);
    }

    /// <summary>
    /// Throws if m_Dialog is unset, because the ID is read through a null-conditional before being
    /// passed on.
    /// </summary>
    public void Show()
    {
        UIScreenManager.Instance.ShowDialog(m_Dialog.Ref()?.ID);
    }

    public ConfirmedEvent Confirmed => m_Confirmed;
    public CanceledEvent Canceled => m_Canceled;

    private void Dialog_ShownChanged(UIBasePanel dialog, bool isShown)
    {

    }

    private void Dialog_FocusChanged(UIBasePanel dialog, bool isFocused)
    {
        if (isFocused)
        {
            // Cancel is the fallback selection, used only when no confirm button is assigned.
            GameObject defaultButton = m_CancelButton.Ref()?.gameObject;
            SelectionHelper.SetSelected(m_ConfirmButton.Ref()?.gameObject.Ref() ?? defaultButton, true);
        }
    }

    private void ConfirmButton_Clicked()
    {
        // The close is queued before the listeners run, so a dialog or screen they show comes
        // after it; the dialog is still open while they run, as the close happens later.
        UIScreenManager.Instance.CloseDialog();
        m_Confirmed.Invoke(this);
    }

    private void CancelButton_Clicked()
    {
        UIScreenManager.Instance.CloseDialog();
        m_Canceled.Invoke(this);
    }
}
