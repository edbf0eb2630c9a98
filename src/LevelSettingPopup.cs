using UnityEngine;
using Alpha;

/// <summary>
/// Settings from the main page; the help button closes it with "help" so the caller opens the
/// how-to-play popup.
/// </summary>
public class LevelSettingPopup : APPopupHandler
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

    public void OnClickHelp()
    {
        APSound.Play("btn");
        Hide("help");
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
