/*
 * Base for UI that can be shown or hidden, optionally immediately; Toggle and SetVisible route to
 * the subclass's Show and Hide based on IsVisible.
 */
using UnityEngine;

public abstract class ShowableUI : MonoBehaviour
{
    public abstract bool IsVisible { get; }

    public abstract void Show(bool immediate = false);

	public abstract void Hide(bool immediate = false);

    public void Toggle(bool immediate = false)
    {
        SetVisible(!IsVisible, immediate);
    }

    public void SetVisible(bool isVisible, bool immediate = false)
    {
        if (isVisible)
            Show(immediate);
        else
            Hide(immediate);
    }
}
