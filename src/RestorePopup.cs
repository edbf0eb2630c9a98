/*
 * Restores non-consumable purchases. OK activates a curtain object and asks the store for all
 * restorable price IDs. It grants each one whose first reward item the wallet lacks, then hides
 * the curtain and closes. While the curtain is active, escape, Cancel and OK all return early, so
 * only one restore runs at a time.
 */
using UnityEngine;
using Alpha;
using TMPro;
using Data;

public class RestorePopup : APPopupHandler
{
    [SerializeField]
    private GameObject restoreCurtain;

    public override void OnWillEnter(object param)
    {
        APSound.Play("popup");
        // Cleared on entry so that a curtain left active earlier does not block escape and the
        // buttons.
        restoreCurtain.SetActive(false);
    }

    public override void OnWillLeave()
    {
        APSound.Play("popup");
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    public void OnClickClose()
    {
        APSound.Play("btn");
        Hide();
    }

    private void OnEscape()
    {
        if (restoreCurtain.activeSelf)
            return;

        if (IsPlayingAnimation)
            return;

        if (APPopupManager.CurrentPopup != this)
            return;

        Hide();
    }

    public void OnClickCancel()
    {
        if (restoreCurtain.activeSelf)
            return;

        APSound.Play("btn");
        Hide();
    }

    public void OnClickOK()
    {
        if (restoreCurtain.activeSelf)
            return;

        restoreCurtain.SetActive(true);

        APSound.Play("btn");
        PriveLio.Store.UncleBill.RestoreAllPurchases((string[] items) =>
        {
            // A null list skips granting and skips the restored flag, but the curtain is still
            // hidden and the popup closed.
            if (items != null)
            {
                foreach (var id in items)
                {
                    var si = PriveLio.Context.UncleBill.GetShopItemByPriceID(id);
                    if (null != si)
                    {
                        if (si.consumable == false)
                        {
                            var reward = si.rewards[0];
                            var item = PriveLio.Wallet.Get(reward.itemId);
                            // Only rewards[0] is checked. The item is granted only if it is
                            // missing or at zero count, so an item already held is not granted
                            // again here.
                            if (null == item || (0 == item.count))
                            {
                                PriveLio.Wallet.Gain(si, "restore");
                            }
                        }
                    }
                }

                PlayerPrefs.SetInt("PriveLioPlatform.UncleBill.Restored", 1);
            }
            restoreCurtain.SetActive(false);

            Hide();
        });
    }
}
