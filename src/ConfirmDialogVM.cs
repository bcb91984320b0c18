using System;
using UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Yes/no dialog that raises Confirmed or Canceled with itself as the argument, then closes the top
/// dialog.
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
        // Listeners run before the dialog closes, so they still see it open and can show another
        // dialog or screen.
        m_Confirmed.Invoke(this);
        UIScreenManager.Instance.CloseDialog();
    }

    private void CancelButton_Clicked()
    {
        m_Canceled.Invoke(this);
        UIScreenManager.Instance.CloseDialog();
    }
}
