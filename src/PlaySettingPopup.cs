/*
 * In-game settings popup with one sound toggle and buttons that close it. Home, Help and Reset
 * close it with a string result, and Play and Close close it with none. The toggle is seeded from
 * the BGM flag on entry. When the toggle changes, it sets BGM and SFX together and saves them.
 */
using UnityEngine;
using Alpha;

public class PlaySettingPopup : APPopupHandler
{
    [SerializeField]
    UGUIToggle soundToggle;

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

        // Set before the popup shows so the toggle matches the stored flag. Only BGM is read,
        // since OnClickSound writes the same value to both flags.
        soundToggle.IsOn = APSound.EnableBGM;
    }

    public override void OnDidEnter(object param)
    {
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
    void OnEscape()
    {
        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        Hide();
    }
    public void OnClickPlay()
    {
        APSound.Play("btn");
        Hide();
    }
    public void OnClickHome()
    {
        APSound.Play("btn");
        Hide("home");
    }

    public void OnClickSound(bool isOn)
    {
        // Both flags get the same value and are saved at once, before the click sound plays.
        APSound.EnableBGM = APSound.EnableSFX = isOn;
        APSound.Save();

        APSound.Play("btn");
    }

    public void OnClickHelp()
    {
        APSound.Play("btn");
        Hide("help");
    }

    public void OnClickReset()
    {
        APSound.Play("btn");
        Hide("reset");
    }

    public void OnClickGDPR()
    {
        // The platform enum's name is sent as the os query value. A recover point is set before
        // the URL is opened outside the app.
        string osType = Application.platform.ToString();
        string url = string.Format("https://help.studio.example/faq/terms_private?os={0}", osType);
        PriveLio.Platform.SetRecoverPoint("privacypolicynotice");
        Application.OpenURL(url);
    }
}
