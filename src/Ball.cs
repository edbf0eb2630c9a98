/*
 * Drives one ball on a 2D physics body. Awake caches the transform, body and circle collider. Init
 * hides and parks the ball, Move shows it and sets its velocity, and Stop or StopInPlace end a
 * shot. Pause and Resume switch simulation off and on while keeping isMove, so Resume turns the
 * collider back on only for a ball that was moving. Update and OnCollisionEnter2D share
 * nothingCollisionCount: after more than five collisions since the last Move, a velocity axis near
 * zero is pushed off zero. MoveToEndPoint tweens the ball to a point and then runs a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Ball : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprites;
    [SerializeField]
    private SpriteRenderer spriteRenderer;
    private Transform myTransform;
    private Rigidbody2D rigidbody;
    private CircleCollider2D circleCollider2D;
    private bool isMove;
    private Coroutine coroutine;

    /// <summary>
    /// Counts collisions made while moving since the last Move or Init; Update corrects the
    /// velocity only once this passes 5.
    /// </summary>
    private int nothingCollisionCount = 0;

    public float speed = 7f;
    public Transform GetTransform {
        get { return myTransform; }
    }

    public bool IsMove {
        get { return isMove; }
    }
    /// <summary>
    /// Resets the ball hidden and at rest, with no collisions and physics on; the camera size
    /// argument is not used.
    /// </summary>
    public void Init(float camSize)
    {
        circleCollider2D.enabled = false;
        rigidbody.simulated = true;
        rigidbody.velocity = Vector2.zero;
        isMove = false;
        nothingCollisionCount = 0;
        SetBooster(false);
        SetVisible(false);

        // Stops a pending end-point move so its callback cannot run after the reset.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    public void ChangeOrderInLayer(int layer = 2)
    {
        spriteRenderer.sortingOrder = layer;
    }

    public void SetBooster(bool isBooster)
    {
        // sprites[0] is the normal look and sprites[1] the booster look, so the array needs at
        // least two entries.
        if (isBooster)
        {
            spriteRenderer.sprite = sprites[1];
        }
        else
        {
            spriteRenderer.sprite = sprites[0];
        }
    }

    public void SetVisible(bool isVisible)
    {
        spriteRenderer.enabled = isVisible;
    }
    public void Move(Vector3 dir)
    {
        SetVisible(true);

        isMove = true;
        circleCollider2D.enabled = true;
        // dir is not normalized here, so its length scales the speed: a unit vector gives 7 units
        // per second at the default speed.
        rigidbody.velocity = dir * speed;
        nothingCollisionCount = 0;
    }

    public void Pause()
    {
        // Turning simulation off freezes the body in place; isMove is kept so Resume knows whether
        // to enable the collider again.
        circleCollider2D.enabled = false;
        rigidbody.simulated = false;
    }
    public void Resume()
    {
        if (isMove)
        {
            circleCollider2D.enabled = true;
        }
        rigidbody.simulated = true;
    }

    public void MoveToUp()
    {
        // Picks 0 to 80 or 280 to 360 degrees with equal chance; both ranges have cosines between
        // about 0.17 and 1, so either branch lowers x by that much.
        int k = UnityEngine.Random.Range(0, 2);
        
        Vector2 dir = rigidbody.velocity.normalized;
        if (k == 1)
        {
            k = UnityEngine.Random.Range(0, 81);
            // k is in degrees; x takes away the cosine of that angle.
            dir.x -= Mathf.Cos(k / 180f * Mathf.PI);
        }
        else
        {
            k = UnityEngine.Random.Range(280, 361);
            dir.x -= Mathf.Cos(k / 180f * Mathf.PI);
        }
        // Forcing y to be non-negative points the new direction upward or level, and renormalizing
        // restores the speed. Example: velocity (0, -7) gives dir (0, -1); k = 0 makes x -1, and y
        // becomes 1, so the result is about (-4.95, 4.95).
        dir.y = Mathf.Abs(dir.y);
        rigidbody.velocity = dir.normalized * speed;
    }

    public void MoveToEndPoint(Vector3 pos, Action callback)
    {
        coroutine = StartCoroutine(CoMoveToEndPoint(pos, callback));
    }

    private IEnumerator CoMoveToEndPoint(Vector3 pos, Action callback)
    {
        myTransform.DOMove(pos, 0.3f);
        // Waits slightly longer than the 0.3 s tween so the callback runs after the ball has
        // arrived.
        yield return new WaitForSeconds(0.31f);
        if (callback != null)
            callback();
        // Clearing the handle leaves Init nothing to stop.
        coroutine = null;
    }

    public void Stop()
    {
        isMove = false;
        circleCollider2D.enabled = false;
        rigidbody.velocity = Vector2.zero;
        // Unlike StopInPlace, this also sets local y to -0.04 and keeps x and z.
        myTransform.localPosition = new Vector3(myTransform.localPosition.x, -0.04f, myTransform.localPosition.z);
    }

    public void StopInPlace()
    {
        isMove = false;
        circleCollider2D.enabled = false;
        rigidbody.velocity = Vector2.zero;
    }

    private void Awake()
    {
        myTransform = transform;
        rigidbody = GetComponent<Rigidbody2D>();
        circleCollider2D = GetComponent<CircleCollider2D>();
    }

    private void Update()
    {
        if (isMove && nothingCollisionCount > 5)
        {
            var velocity = rigidbody.velocity;
            if (Mathf.Abs(velocity.x) < 0.05f)
            {
                // Example at speed 7: velocity (0.01, 5) becomes x 0.5 and y 5/7, so the body gets
                // (3.5, 5).
                velocity.x = 0.5f;
                velocity.y = velocity.y/speed;
                rigidbody.velocity = velocity * speed;
            }
            // This checks the local copy, which the branch above has already divided, so it fires
            // only if y was small too. For (0.01, 0.01) it gives y -0.5 and x 0.5/7, so the body
            // gets (0.5, -3.5).
            if (Mathf.Abs(velocity.y) < 0.05f)
            {
                velocity.y = -0.5f;
                velocity.x = velocity.x / speed;
                rigidbody.velocity = velocity * speed;
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (isMove)
        {
            ++nothingCollisionCount;
        }
    }
}
