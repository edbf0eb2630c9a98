/// <summary>
/// Placeholder block that starts removed with zero life, ignores collisions and triggers, and keeps
/// its sprite and text hidden.
/// </summary>
public class EmptyBlock : CBlock
{
    public override void SetInfo(Data.TileData tileData)
    {
        base.SetInfo(tileData);
        life = 0; //검에 맞지 않게
        isRemove = true;
    }

    public override void OnCollistion(UnityEngine.Collision2D collision)
    {
    }

    public override void OnTrigger(UnityEngine.Collider2D collider)
    {
    }

    public override void Show()
    {
        spriteRenderer.enabled = false;
        textLife.enabled = false;
    }
}
