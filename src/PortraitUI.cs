/*
 * Each frame shows the talker's neutral portrait in the image, and sets no sprite when Ref()
 * yields null.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortraitUI : MonoBehaviour
{
    [SerializeField] TalkerRef talker;
    [SerializeField] Image portrait;

    protected void Update()
    {
        if (portrait != null)
        {
            portrait.sprite = talker.value.Ref()?.GetPortrait("neutral");
        }
    }
}
