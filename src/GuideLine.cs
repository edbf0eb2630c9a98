/*
 * Draws the aim preview from pooled "Guide" dots. UpdateGuideLine casts a circle against the BG
 * layer, places dots up to the hit, and adds a ten-dot tail along the reflected direction.
 * UpdateGuideLineGoldenAim follows up to two more bounces against the BG and block layers, and
 * stops early at a collider named "down" or when a cast finds nothing. While a booster is in use,
 * both methods mark the hit block's row and column with pooled BoosterGuide objects. Neither
 * update method clears the lists, so Release (or Init) has to run before each redraw or dots pile
 * up.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuideLine : MonoBehaviour
{
    [SerializeField] private Camera camera;

    Transform myTransform;
    List<Guide> guideList = new List<Guide>();
    List<BoosterGuide> boosterguideList = new List<BoosterGuide>();

    /// <summary>
    /// Scale for every dot. Awake sets it to orthographicSize / 5.68 and each update caps it at 1.
    /// For example, a size of 4.26 gives 0.75, and a size of 7 gives about 1.23, which is then cut
    /// to 1.
    /// </summary>
    float ratio = 1f;
    /// <summary>
    /// World-unit spacing between dots. Casts reach 100 * gap, which is 10 units.
    /// </summary>
    float gap = 0.1f;
    float radius = 0.1f;

    /// <summary>
    /// Set by UseGoldenAim and cleared only by Init. This class does not read it to choose between
    /// its two update methods.
    /// </summary>
    public bool IsGoldenAim { get; private set; }

    public void UseGoldenAim()
    {
        IsGoldenAim = true;
    }

    void Awake()
    {
        myTransform = transform;
        ratio = camera.orthographicSize / 5.68f;
    }

    public void Init()
    {
       Release();
       IsGoldenAim = false;
    }

    /// <summary>
    /// Returns every dot and booster marker to the pool and empties both lists, so the next update
    /// starts with no dots.
    /// </summary>
    public void Release()
    {
        for (int i = 0; i < guideList.Count; i++)
        {
            ObjectPoolManager.Instance.Release(guideList[i].gameObject);
        }

        for (int i = 0; i < boosterguideList.Count; i++)
        {
            ObjectPoolManager.Instance.Release(boosterguideList[i].gameObject);
        }


        guideList.Clear();
        boosterguideList.Clear();
    }

    public void UpdateGuideLineGoldenAim(Vector3 ballPos, Vector3 _dir)
    {
        var curBallPos = new Vector3(ballPos.x, ballPos.y, 20);

        if (ratio > 1)
        {
            ratio = 1;
        }


        // The first cast uses a mask of the BG layer only.
        var hit = Physics2D.CircleCast(new Vector2(curBallPos.x, curBallPos.y), radius, _dir, 100 * gap, 1 << LayerMask.NameToLayer("BG"));

        if (hit && hit.collider != null)
        {
            SetGuide(hit, curBallPos, _dir);
        }

        if (GameManager.Instance.boosterHandler.UseBooster)
        {
            // Only when the first cast found something.
            if (hit.collider != null && hit.collider.gameObject.layer != LayerMask.NameToLayer("BG") && !hit.collider.isTrigger)
            {
                UpdateBoosterGuide(hit.collider.gameObject, ratio);
            }
        }

        var isContinue = false;

        // Each pass starts at the last hit point and reflects the direction off that hit's normal.
        // It then casts against both the BG and block layers, so the path shows at most three
        // segments.
        for (int i = 0; i < 2; i++)
        {
            curBallPos = new Vector2(hit.point.x, hit.point.y);
            _dir = Vector3.Reflect(_dir, hit.normal);

            var hits = Physics2D.CircleCastAll(curBallPos, radius, _dir, 100 * gap, 1 << LayerMask.NameToLayer("BG") | 1 << LayerMask.NameToLayer("block"));

            for (int j = 0; j < hits.Length; j++)
            {
                // A cast that starts on the contact point can report the collider it just bounced
                // off, so that collider is skipped.
                if (hits[j].collider == hit.collider)
                {
                    continue;
                }

                // Trigger colliders do not bend the path.
                if (hits[j].collider.isTrigger)
                {
                    continue;
                }

                hit = hits[j];
                break;
            }

            if (hit && hit.collider != null)
            {
                SetGuide(hit, curBallPos, _dir);

                if (GameManager.Instance.boosterHandler.UseBooster)
                {
                    if (hit.collider.gameObject.layer != LayerMask.NameToLayer("BG") && !hit.collider.isTrigger)
                    {
                        UpdateBoosterGuide(hit.collider.gameObject, ratio);
                    }
                }
            }

            // The "down" collider ends the path with no reflected tail, because a ball reaching it
            // stops; so does a path that hit nothing, having no point to bounce from.
            if (hit.collider == null || hit.collider.name.Equals("down"))
            {
                isContinue = true;
                break;
            }
        }

        // When the path did not end on "down" or on empty space, a ten-dot tail is drawn reflected
        // off the last hit. In booster mode, the last dot's position is then tested for a block.
        if (!isContinue)
        {
            SetLastGuide(hit, _dir, new Vector3(hit.point.x, hit.point.y, 20));

            if (GameManager.Instance.boosterHandler.UseBooster)
            {
                // A cast with zero direction and zero distance acts as an overlap test at the last
                // dot.
                var hits = Physics2D.CircleCast(new Vector2(guideList[guideList.Count - 1].transform.position.x, guideList[guideList.Count - 1].transform.position.y),
                    radius, Vector2.zero, 0, 1 << LayerMask.NameToLayer("block"));

                if (hits && hits.collider != null)
                {
                    if (!hits.collider.isTrigger)
                    {
                        UpdateBoosterGuide(hits.collider.gameObject, ratio);
                    }
                }
            }
        }
    }

    public void UpdateGuideLine(Vector3 ballPos, Vector3 _dir)
    {
        var curBallPos = new Vector3(ballPos.x, ballPos.y, 20);
        var dir = new Vector3(_dir.x, _dir.y, _dir.z);

        if(ratio > 1)
        {
            ratio = 1;
        }
        var hit = Physics2D.CircleCast(new Vector2(curBallPos.x, curBallPos.y), radius, _dir, 100 * gap, 1 << LayerMask.NameToLayer("BG"));

        if (hit && hit.collider != null)
        {
            SetGuide(hit, curBallPos, _dir);
            // The tail starts from the last dot SetGuide added, which is the last path dot before
            // the hit. If no path dot fit, it starts from the hit marker.
            SetLastGuide(hit, _dir, guideList[guideList.Count - 1].transform.position);

            if (GameManager.Instance.boosterHandler.UseBooster)
            {
                SetBoosterGuide(hit);
            }
        }
    }

    /// <summary>
    /// First places the hit marker at the hit point, then steps from the start by gap * dir, so
    /// spacing scales with dir's length. It stops when a step's squared distance reaches the hit's
    /// squared distance, or after 100 dots. For example, with a hit 0.35 away (0.1225 squared),
    /// dots go at 0.1, 0.2 and 0.3, and the step to 0.4 (0.16) stops the loop. Both callers use z
    /// 20, so z never adds to the distance.
    /// </summary>
    private void SetGuide(RaycastHit2D hit, Vector3 curBallPos, Vector3 dir)
    {
        var pos = curBallPos;
        GameObject go = null;
        Guide guide = null;
        var endPos = new Vector3(hit.point.x, hit.point.y, 20);
        var _endPos = (endPos - curBallPos).sqrMagnitude;
        go = ObjectPoolManager.Instance.GetObject("Guide");
        guide = go.GetComponent<Guide>();
        go.transform.parent = myTransform;
        go.transform.position = endPos;
        go.transform.localScale = Vector3.one * ratio;
        guide.SetImage(true);
        guideList.Add(guide);

        for (int i = 0; i < 100; i++)
        {
            var _pos = pos + gap * dir;
            _pos.z = 20;
            var _v = (_pos - curBallPos).sqrMagnitude;
            if (_v >= _endPos)
            {
                break;
            }

            go = ObjectPoolManager.Instance.GetObject("Guide");
            guide = go.GetComponent<Guide>();
            go.transform.parent = myTransform;
            go.transform.position = _pos;
            go.transform.localScale = Vector3.one * ratio;
            guide.SetImage(false);
            guideList.Add(guide);
            pos = _pos;
        }
    }

    /// <summary>
    /// Reflects dir off the hit normal and places exactly ten plain dots from endPos. It runs no
    /// collision check, so the tail can pass through blocks.
    /// </summary>
    private void SetLastGuide(RaycastHit2D hit, Vector3 dir, Vector3 endPos)
    {
        Vector3 _dir = Vector3.Reflect(dir, hit.normal);
        GameObject go = null;
        Guide guide = null;
        for (int i = 0; i < 10; i++)
        {
            var pos = endPos + gap * _dir;
            pos.z = 20;
            go = ObjectPoolManager.Instance.GetObject("Guide");
            guide = go.GetComponent<Guide>();
            go.transform.parent = myTransform;
            go.transform.position = pos;
            go.transform.localScale = Vector3.one * ratio;
            guide.SetImage(false);
            guideList.Add(guide);
            endPos = pos;
        }
    }

    /// <summary>
    /// Prefers a non-trigger block that overlaps the last dot. Only when no block collider is there
    /// does it fall back to the ray's own collider, which must be neither BG nor a trigger. If the
    /// overlapping block is a trigger, nothing is marked.
    /// </summary>
    private void SetBoosterGuide(RaycastHit2D hit)
    {
        Vector2 vector = new Vector2(guideList[guideList.Count - 1].transform.position.x, guideList[guideList.Count - 1].transform.position.y);

        var hits = Physics2D.CircleCast(vector, radius, Vector2.zero, 0, 1 << LayerMask.NameToLayer("block"));

        if (hits && hits.collider != null)
        {
            if (!hits.collider.isTrigger)
            {
                UpdateBoosterGuide(hits.collider.gameObject, ratio);
            }
            
        }        
        else if (hit.collider.gameObject.layer != LayerMask.NameToLayer("BG")
            && !hit.collider.isTrigger)
        {
            UpdateBoosterGuide(hit.collider.gameObject, ratio);
        }
    }

    /// <summary>
    /// Marks the blocks the booster spread would hit from this block: its row and its column,
    /// as CBlock.HitBooster walks them, the block itself left out.
    /// </summary>
    private void UpdateBoosterGuide(GameObject hitObject, float ratio)
    {
        // Colliders without a CBlock, such as walls, give no booster marks.
        CBlock hitBlock = hitObject.GetComponent<CBlock>();
        if (hitBlock == null)
        {
            return;
        }

        CBlock block = null;
        for (int i = 0; i < 7; ++i)
        {
            // blockSlots is indexed row by row with 7 slots per row. For Height 2 and X 3, the row
            // scan reads indices 14 to 20, and the column scan reads 3, 10, 17 and so on up to 52
            // across 8 rows.
            block = GameManager.Instance.blockSlots[hitBlock.Height * 7 + i].Block;
            if (block != hitBlock && CanShowBoosterGuide(block, i, hitBlock.Height))
            {
                MakeBoosterGuide(block, block.myTransform.position);
            }
        }

        for (int i = 0; i < 8; ++i)
        {
            block = GameManager.Instance.blockSlots[i * 7 + hitBlock.X].Block;
            if (block != hitBlock && CanShowBoosterGuide(block, hitBlock.X, i))
            {
                MakeBoosterGuide(block, block.myTransform.position);
            }
        }
    }

    /// <summary>
    /// Scales the marker by the ratio field and passes the block's TT to BoosterGuide.SetImage.
    /// </summary>
    private void MakeBoosterGuide(CBlock cb, Vector3 position)
    {
        GameObject go = null;
        BoosterGuide guide = null;
        go = ObjectPoolManager.Instance.GetObject("BoosterGuide");
        guide = go.GetComponent<BoosterGuide>();
        go.transform.parent = myTransform;
        go.transform.position = position;
        go.transform.localScale = Vector3.one * ratio;
        guide.SetImage(cb.TT);

        boosterguideList.Add(guide);
    }

    /// <summary>
    /// Rejects empty slots, blocks flagged IsRemove, and the tile types GC, ROWHIT, COLUMNHIT,
    /// BALLADD and BOOSTER. Every other block gets a marker.
    /// </summary>
    private bool CanShowBoosterGuide(CBlock cb, int x, int y)
    {
        if (cb == null)
        {
            return false;
        }

        if (cb.IsRemove)
        {
            return false;
        }

        if(cb.TT == TileType.GC)
        {
            return false;
        }

        if (cb.TT == TileType.ROWHIT)
        {
            return false;
        }

        if (cb.TT == TileType.COLUMNHIT)
        {
            return false;
        }

        if (cb.TT == TileType.BALLADD)
        {
            return false;
        }

        if (cb.TT == TileType.BOOSTER)
        {
            return false;
        }

        return true;
    }
}
