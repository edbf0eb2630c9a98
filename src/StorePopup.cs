using UnityEngine;
using Alpha;

/// <summary>
/// Coin store; from here the player can restore earlier purchases.
/// </summary>
public class StorePopup : APPopupHandler
{
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    public override void OnWillEnter(object param)
    {
        APSound.Play("popup");
    }

    public override void OnWillLeave()
    {
        APSound.Play("popup");
    }

    public void OnClickClose()
    {
        APSound.Play("btn");
        Hide();
    }

    /// <summary>
    /// Restore opens over the store, which stays open underneath.
    /// </summary>
    public void OnClickRestore()
    {
        if (IsPlayingAnimation)
            return;

        APSound.Play("btn");
        APPopupManager.Show("RestorePopup", APPageManager.CurrentPage);
    }

    void OnEscape()
    {
        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        Hide();
    }
}
