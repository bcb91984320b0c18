/*
 * Shows a duel's outcome with three icons. SetUndecided instantly shows only the undecided icon,
 * while SetWon and SetLost fade the undecided icon out over 0.2 seconds and fade their own icon
 * in. Only the won icon also scales up from 0.7 with an overshoot. Start puts the indicator in the
 * undecided state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DuelWinLoseIndicator : MonoBehaviour
{
    [InspectorButton(nameof(SetWon))]
    [InspectorButton(nameof(SetLost))]
    [InspectorButton(nameof(SetUndecided))]
    [SerializeField]
    private Image m_UndecidedIcon;

    [SerializeField]
    private Image m_LostIcon;

    [SerializeField]
    private Image m_WonIcon;

    protected void Start()
    {
        SetUndecided();
    }

    public void SetUndecided()
    {
        SetImageEnabled(m_UndecidedIcon, true);
        // A duration of 0 takes the snap path and sets the alpha straight to 1.
        FadeImage(m_UndecidedIcon, 0.0f, 1.0f, 0.0f);

        SetImageEnabled(m_LostIcon, false);

        SetImageEnabled(m_WonIcon, false);
    }

    public void SetWon()
    {
        // The icon is activated before fading so the fade-out shows even if it was inactive; it
        // ends active at alpha 0.
        SetImageEnabled(m_UndecidedIcon, true);
        FadeImage(m_UndecidedIcon, 1.0f, 0.0f, 0.2f);

        SetImageEnabled(m_LostIcon, false);

        SetImageEnabled(m_WonIcon, true);
        FadeImage(m_WonIcon, 0.0f, 1.0f, 0.2f);
        ScaleImage(m_WonIcon, 0.7f, 1.0f, 0.3f);
    }

    public void SetLost()
    {
        SetImageEnabled(m_UndecidedIcon, true);
        FadeImage(m_UndecidedIcon, 1.0f, 0.0f, 0.2f);

        SetImageEnabled(m_LostIcon, true);
        FadeImage(m_LostIcon, 0.0f, 1.0f, 0.2f);

        SetImageEnabled(m_WonIcon, false);
    }

    private void SetImageEnabled(Image image, bool isEnabled)
    {
        if (image != null)
            image.gameObject.SetActive(isEnabled);
    }

    private void FadeImage(Image image, float startAlpha, float endAlpha, float duration)
    {
        if (image != null)
        {
            // With a positive duration the alpha is first set to the start value, so the fade
            // always begins there rather than from the current alpha.
            if (duration > 0.0f)
            {
                image.color = Util.NewAlpha(image.color, startAlpha);
                image.DOFade(endAlpha, duration);
            }
            else
                image.color = Util.NewAlpha(image.color, endAlpha);
        }
    }

    private void ScaleImage(Image image, float startScale, float endScale, float duration)
    {
        if (image != null)
        {
            if (duration > 0.0f)
            {
                image.transform.localScale = new Vector3(startScale, startScale, 1.0f);
                image.transform.DOScale(new Vector3(endScale, endScale, 1.0f), duration).SetEase(Ease.OutBack);
            }
            else
                image.transform.localScale = new Vector3(endScale, endScale, 1.0f);
        }
    }
}
