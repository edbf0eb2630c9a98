using UnityEngine;
using DG.Tweening;
using Alpha;
using System;

/// <summary>
/// Base block on a grid seven slots wide; slot index is height * 7 + x, so x is 0..6 and height
/// counts rows upward from 0.
/// </summary>
public class CBlock : MonoBehaviour
{
    /// <summary>
    /// Row indices treated as game over and warning; compared against height elsewhere.
    /// </summary>
    public const int GAMEOVER_HEIGHT = 0;
    public const int WARNING_HEIGHT = 1;

    /// <summary>
    /// 블럭의 순서(ObjectPool의 인덱스번호)
    /// </summary>
    public int Index { get; protected set; }

    /// <summary>
    /// 최초 배치된 행
    /// </summary>
    protected int baseX;

    /// <summary>
    /// 2차원 배열의 행
    /// </summary>
    protected int x;
    public int X { get { return x; } }

    /// <summary>
    /// 블럭의 y좌표
    /// </summary>
    protected int height;
    public int Height { get { return height; } }

    /// <summary>
    /// 블럭을 신청한 요청여부
    /// </summary>
    protected bool isRemove;
    public bool IsRemove { get { return isRemove; } }

    /// <summary>
    /// 블럭의 기본 체력
    /// </summary>
    protected int baseLife;
    public int BaseLife { get { return baseLife; } }

    /// <summary>
    /// 블럭의 체력
    /// </summary>
    protected int life;
    public int Life { get { return life; } }

    /// <summary>
    /// 블럭의 종류
    /// </summary>
    protected TileType tileType = TileType.NONE;
    public TileType TT { get { return tileType; } }

    [HideInInspector]
    public Transform myTransform;

    /// <summary>
    /// Caches the transform so pooled blocks can be positioned and tweened without repeated
    /// lookups.
    /// </summary>
    private void Awake()
    {
        myTransform = transform;
    }

    /// <summary>
    /// [턴이 바뀔시] 해당 턴을 넘겨 턴별로 다르게 움직이는 블럭들이 보여질 이미지를 설정
    /// </summary>
    public virtual void ChangeInfoPerTurn(int info) { }

    /// <summary>
    /// [턴이 바뀔시] 볌벽강화 등 턴이 지날때마다 블럭의 sprite를 갱신하기 위한 함수
    /// </summary>
    public virtual void SetSprite() { }

    /// <summary>
    /// [thread] 다른 블럭보다 위에 그려지도록 레이어 마스크 변경하는 함수(허수 블럭만-블럭과 겹치니 위로 올림)
    /// </summary>
    public virtual void SetLayer()
    {
        gameObject.layer = UnityEngine.LayerMask.NameToLayer("block");
    }

    [SerializeField]
    protected SpriteRenderer spriteRenderer;
    [SerializeField]
    protected SpriteRenderer damageSpriteRenderer;

    [SerializeField]
    protected TMPro.TextMeshPro textLife;

    [SerializeField]
    protected Collider2D collider2D;

    /// <summary>
    /// 블럭의 기본 정보(체력, 종류)을 설정
    /// </summary>
    public virtual void SetInfo(Data.TileData tileData)
    {
        // SetInfo resets life and the removal flag, so a pooled block reused from ObjectPool
        // starts fresh.
        baseLife = tileData.life;
        life = tileData.life;
        tileType = (TileType)tileData.type;
        textLife.text = string.Format("{0}", life);
        isRemove = false;
    }

    /// <summary>
    /// [thread] 허수블럭을 일반 블럭과 겹치지 않게 하기 위해 orderLayer값 변경
    /// </summary>
    /// <param name="layer"></param>
    public void ChangeOrderInLayer(int layer = 0)
    {
        spriteRenderer.sortingOrder = layer;
    }

    /// <summary>
    /// [팝업 - 볌벽명중 보상 구매, 레이저] 블럭의 신청여부를 true로 하여 턴이 끝날때 제거되도록 하는 경우
    /// </summary>
    /// <param name="isGetScore"></param>
    public virtual void RemoveBlock(bool isGetScore = true)
    {
        // Life is forced to 0 before removal so later HitBlock calls do nothing for this block.
        life = 0;
        isRemove = true;
        GameObject crash = ObjectPoolManager.Instance.GetObject("BlockCrash");
        crash.transform.position = myTransform.position;
        GameManager.Instance.RemoveBlock(this, isGetScore);
    }

    /// <summary>
    /// 검에 맞았을때 실행되는 코드
    /// </summary>
    public virtual void HitBlock()
    {
        // Blocks already at zero life ignore hits, which keeps a block from being removed twice in
        // one turn.
        if (life > 0)
        {
            if (GameManager.Instance.boosterHandler.UseBooster)
            {
                APSound.Play("linebooster", false, 1f, false);
            }
            else
            {
                APSound.Play("ball", false, 1f, false);
            }
            // One hit always removes exactly one life, booster or not; the booster instead spreads
            // hits along the row and column.
            life--;
            ShowDamageEffect();

            // Sprite is refreshed after the decrement so subclasses that pick art by life show the
            // new value.
            SetSprite();
            if (life <= 0)
            {
                isRemove = true;
                GameObject crash = ObjectPoolManager.Instance.GetObject("BlockCrash");
                crash.transform.position = myTransform.position;
                GameManager.Instance.RemoveBlock(this);
            }
        }
    }

    /// <summary>
    /// 블럭 hit시 이펙트 추가
    /// </summary>
    public void ShowDamageEffect()
    {
        // Tween id is per instance, so completing it only finishes this block's previous hit
        // effect before starting a new one.
        string id = string.Format("{0}_damageeffect", GetInstanceID());
        DOTween.Complete(id);
        Sequence seq = DOTween.Sequence().SetId(id);
        seq.Insert(0f, textLife.transform.DOScale(Vector3.one * 1.4f, 0.1f));
        // Text is updated inside the sequence, at time 0, so the number changes as the scale pop
        // starts.
        seq.InsertCallback(0f, () => { textLife.text = string.Format("{0}", life); });
        seq.Insert(0.1f, textLife.transform.DOScale(Vector3.one, 0.1f));

        // Pop is relative to scaleRatio, so a block on a small camera pops around its shrunk size,
        // not to 1.07.
        seq.Insert(0f, myTransform.DOScale(Vector3.one * (scaleRatio * 1.07f), 0.1f));
        seq.Insert(0.1f, myTransform.DOScale(Vector3.one * scaleRatio, 0.1f));


        seq.Play();
    }

    /// <summary>
    /// Hit first, then booster spread; if this hit removed the block, the spread still runs from
    /// its position.
    /// </summary>
    public virtual void OnCollistion(Collision2D collision)
    {
        HitBlock();
        if (GameManager.Instance.boosterHandler.UseBooster)
        {
            HitBooster();
        }
    }

    /// <summary>
    /// Booster hit: every other live block in this block's row (7 slots) and column (8 rows) takes
    /// one HitBlock.
    /// </summary>
    private void HitBooster()
    {
        CBlock block = null;

        int startSlot;
        for (int i = 0; i < 7; ++i)
        {
            // Row scan: slots height*7 through height*7+6, e.g. height 2 gives 14..20.
            startSlot = height * 7 + i;
            block = GameManager.Instance.blockSlots[startSlot].Block;
            if (block == null) { continue; }
            if (this == block) { continue; }
            if (block.IsRemove) { continue; }

            block.HitBlock();
        }

        // Column scan assumes the grid holds exactly 8 rows, slots x, x+7, ... x+49.
        for (int i = 0; i < 8; ++i)
        {
            startSlot = i * 7 + x;
            block = GameManager.Instance.blockSlots[startSlot].Block;
            if (block == null) { continue; }
            if (block == this) { continue; } //아이템과 자기자신은 체크하지 않음
            if (block.IsRemove) { continue; }
            // Uses HitBlock, not OnCollistion, so hit blocks do not chain a further booster
            // spread.
            block.HitBlock();
        }

        GameObject effect;
        effect = ObjectPoolManager.Instance.GetObject("ItemBoosterLine");
        effect.transform.position = myTransform.position;
        // One effect turned 90 degrees for the column, one unrotated for the row.
        effect.transform.localEulerAngles = new Vector3(0f, 0f, 90f);

        effect = ObjectPoolManager.Instance.GetObject("ItemBoosterLine");
        effect.transform.position = myTransform.position;
        effect.transform.localEulerAngles = Vector3.zero;
    }

    public virtual void OnTrigger(Collider2D collider)
    {
    }

    /// <summary>
    /// [thread?] 블럭 간의 간격(코드 내부에서만 사용가능, 정 조정하고 싶으면 damageEffect 삭제하고 prefab의 size 조정할 것)
    /// </summary>
    /// <returns></returns>
    public virtual Vector3 GetSize()
    {
        return new Vector3(0.8f, 0.8f, 0f);
    }

    private float scaleRatio;

    /// <summary>
    /// 블럭 위치조정(x, height는 인덱스)
    /// </summary>
    public virtual void Init(float camSize, int index, int x, int height)
    {
        // Scale is camSize / 5.68, capped at 1; e.g. camSize 5.0 gives about 0.88, anything 5.68
        // or larger gives 1.
        scaleRatio = camSize / 5.68f;
        if (scaleRatio > 1) scaleRatio = 1;

        myTransform.localScale = Vector3.one * scaleRatio;
        myTransform.localEulerAngles = Vector3.zero;

        this.Index = index;
        this.x = x;
        this.baseX = x;
        this.height = height;

        // Local position is grid index times cell size 0.8, e.g. x 3, height 2 gives (2.4, 1.6).
        myTransform.localPosition = new Vector3(x * GetSize().x, height * GetSize().y, 0);
        // Name shows x and life; life here is whatever SetInfo set before Init, or a stale value
        // if SetInfo runs later.
        name = string.Format("{0}/{1}", x, life);

        if (damageSpriteRenderer != null)
        {
            damageSpriteRenderer.gameObject.SetActive(false);
        }

        Show();
        SetSprite();
    }

    /// <summary>
    /// [InitAllSlot 함수에서만 사용하는 함수-외부참조금지]
    /// 일반 블럭이윙 허수 블럭이든 background에서 참조하는 경우 생성을 바로 해주기 위한 collider on/off
    /// </summary>
    public virtual void SetCollider(bool isOn)
    {
        if (collider2D != null)
        {
            collider2D.enabled = isOn;
        }
    }

    /// <summary>
    /// 블럭을 한 층 내리는 함수 (정확히는 next slot의 정보를 가져옴)
    /// </summary>
    public virtual void MoveDown()
    {
        // Clears the old slot before decrementing height, then claims the slot one row down; the
        // slot below must already be free.
        int CheckIdx = height * 7 + this.x;
        GameManager.Instance.blockSlots[CheckIdx].Block = null;
        height--;
        CheckIdx = height * 7 + this.x;
        GameManager.Instance.blockSlots[CheckIdx].Block = this;

        //위치값 수정
        Vector3 goalPos = new Vector3(this.myTransform.localPosition.x, height * GetSize().y, this.myTransform.localPosition.z);
        // Only the y target changes; x and z keep their current local values.
        DOTween.To(() => myTransform.localPosition, x => myTransform.localPosition = x, goalPos, 0.5f).OnComplete(() => { });
    }
    public virtual void Hide()
    {
        if (collider2D != null)
        {
            collider2D.enabled = false;
        }

        // Alpha is zeroed as well as disabling, so Show can fade back in from transparent.
        Color color = spriteRenderer.color;
        color.a = 0.0f;
        spriteRenderer.color = color;
        spriteRenderer.enabled = false;

        color = textLife.color;
        color.a = 0.0f;
        textLife.color = color;
        textLife.enabled = false;
    }
    public virtual void Show()
    {
        if (collider2D != null)
        {
            collider2D.enabled = true;
        }

        // Renderers are enabled before the fade so the 0.5 second DOColor tween is visible.
        spriteRenderer.enabled = true;
        Color color = spriteRenderer.color;
        color.a = 1.0f;
        spriteRenderer.DOColor(color, 0.5f);

        color = textLife.color;
        color.a = 1.0f;
        textLife.enabled = true;
        textLife.DOColor(color, 0.5f);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        OnCollistion(collision);
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        OnTrigger(collider);
    }
}
