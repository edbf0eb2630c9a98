/*
 * Drives a five-page help carousel. The snapping scroll view reports page changes through
 * OnChangeItem, which rewrites the "n/5" label, and the Prev/Next buttons step the view one page
 * at a time. Entering shows "1/5" and leaving moves back to item 0, so each opening starts on the
 * first page.
 */
using UnityEngine;
using Alpha;
using TMPro;

public class HowToPlayPopup : APPopupHandler, IScrollRectSnap
{
    [SerializeField]
    APHorizontalScrollRectSnap scrollRectSnap;
    [SerializeField]
    TextMeshProUGUI pageInfo;

    private void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    public override void OnWillEnter(object param)
    {
        APSound.Play("popup");
    }

    public override void OnDidEnter(object param)
    {
        pageInfo.text = string.Format("{0}/5", 1);
    }

    public override void OnWillLeave()
    {
        APSound.Play("popup");
    }

    public override void OnDidLeave()
    {
        scrollRectSnap.Move(0, true);
    }

    public void OnChangeItem(int itemIndex, RectTransform item)
    {
        // itemIndex is zero-based, so index 2 shows "3/5".
        pageInfo.text = string.Format("{0}/5", itemIndex + 1);
    }

    public void OnUpdateItem(int itemIndex, RectTransform item)
    {
    }

    public void OnClickClose()
    {
        APSound.Play("btn");
        Hide();
    }
    /// <summary>
    /// Escape is ignored while the popup is mid-transition or when another popup is current.
    /// </summary>
    void OnEscape()
    {
        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        Hide();
    }

    public void OnClickPrev()
    {
        APSound.Play("btn");
        scrollRectSnap.Prev(false);
    }
    public void OnClickNext()
    {
        APSound.Play("btn");
        scrollRectSnap.Next(false);
    }
}
