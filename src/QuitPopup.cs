/*
 * Confirmation popup used for two cases, chosen by its string param. With "play" it asks whether
 * to give up the round, and Yes closes it with "yes". With any other string it asks whether to
 * quit, and Yes calls Application.Quit. No and Close just hide it.
 */
using UnityEngine;
using Alpha;
using TMPro;

public class QuitPopup : APPopupHandler
{
    [SerializeField]
    TextMeshProUGUI text;

    /// <summary>
    /// Set from the param on entry, and decides what Yes does.
    /// </summary>
    bool isPlayPage;
    string callParam;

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

        // A null param leaves the earlier text, isPlayPage and callParam unchanged, so the last
        // mode is reused.
        if (param != null)
        {
            callParam = param as string;

            if (callParam.Equals("play"))
            {
                isPlayPage = true;
                text.text = string.Format("Are you sure you want to\ngive up this round?");
            }
            else
            {
                isPlayPage = false;
                text.text = string.Format("<size=28>Are you sure you want to quit?</size>");
            }
        }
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
    public void OnClickNo()
    {
        APSound.Play("btn");

        Hide();
    }
    public void OnClickYes()
    {
        APSound.Play("btn");

        if (isPlayPage)
        {
            if(callParam.Equals("play"))
            {
                Hide("yes");
            }
        }
        else
        {
            Application.Quit();
        }
    }
}
