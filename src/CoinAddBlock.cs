/*
 * Coin brick that is collected by trigger contact rather than damaged: its hit and collision
 * overrides do nothing. OnTrigger adds one coin to the wallet and saves it, increments
 * GameManager's coin counters, and notifies OnUpdateCoin listeners when any are attached. It then
 * spawns crash and ruby effects and asks GameManager to remove it. An uncollected brick also
 * removes itself once MoveDown brings it to height 0.
 */
using Alpha;
using PriveLio;
using UnityEngine;

public class CoinAddBlock : CBlock
{
    public override void SetLayer()
    {
    }

    public override void SetInfo(Data.TileData tileData)
    {
        base.SetInfo(tileData);
    }

    public override void HitBlock()
    {
    }

    public override void OnCollistion(Collision2D collision)
    {

    }

    public override void OnTrigger(Collider2D collider)
    {
        Wallet.Gain("coin", 1, "coinblock");
        Wallet.Save();

        GameManager.Instance.gainCoinCount++;
        GameManager.Instance.amountCoinInTurn++;

        if (GameManager.Instance.OnUpdateCoin != null)
        {
            GameManager.Instance.OnUpdateCoin();
        }

        GameObject crash = ObjectPoolManager.Instance.GetObject("CoinBrickCrash");
        crash.transform.position = myTransform.position;

        RubyItem item = ObjectPoolManager.Instance.GetObject<RubyItem>("RubyItem");
        item.transform.position = myTransform.position;
        item.MoveUp();

        APSound.Play("ruby", 1, false);
        isRemove = true;
        life = 0; //더이상 블럭에 맞지 않음
        GameManager.Instance.RemoveBlock(this);
    }

    public override void MoveDown()
    {
        base.MoveDown();
        if (Height == 0)
        {
            isRemove = true;
            GameManager.Instance.RemoveBlock(this);
        }
    }
}
