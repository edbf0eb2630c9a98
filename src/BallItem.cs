/*
 * Animates one ball through a timed sequence. MoveAndChange starts a coroutine that tweens the
 * ball down to y -3.05 over 0.5 s. It then snaps the ball to y -3.115, marks it changed, and waits
 * frame by frame until GameManager reports an end point. After that it tweens the ball to that
 * point in 0.3 s and hides the sprite. Init stops any running sequence and shows the sprite again,
 * which makes the object ready for another run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BallItem : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;

    Transform myTransform;

    bool isChanged = false;
    public bool IsChanged { get { return isChanged; } }

    Coroutine coroutine;

    void Awake()
    {
        myTransform = transform;
    }

    public void Init()
    {
        if(coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        isChanged = false;
        spriteRenderer.enabled = true;
    }

    public void MoveAndChange(Vector3 endPos)
    {
        coroutine = StartCoroutine(CoChangeBall(endPos));
    }

    public void MoveDown()
    {
        Vector3 pos = new Vector3(myTransform.localPosition.x, -3.05f, 99);
        transform.DOMove(pos, 0.5f);
    }

    public void MoveEndPoint(Vector3 endPos)
    {
        myTransform.DOMove(endPos, 0.3f);
    }

    public void ChangeBall()
    {
        isChanged = true;

        Vector3 position = new Vector3(myTransform.localPosition.x,
            -3.115f, 0);

        myTransform.localPosition = position;
    }

    IEnumerator CoChangeBall(Vector3 endPos)
    {
        MoveDown();
        // This wait matches the 0.5 s MoveDown tween, so the snap in ChangeBall happens after the
        // tween has finished.
        yield return new WaitForSeconds(0.5f);
        ChangeBall();

        while (!GameManager.Instance.HasEndPoint)
        {
            yield return new WaitForEndOfFrame();
        }

        MoveEndPoint(GameManager.Instance.EndPoint);

        // This wait matches the 0.3 s MoveEndPoint tween, so the sprite is hidden only after the
        // ball arrives.
        yield return new WaitForSeconds(0.3f);

        spriteRenderer.enabled = false;
        coroutine = null;
    }
}
