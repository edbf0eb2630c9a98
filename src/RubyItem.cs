/*
 * Animates a ruby sprite in one of two ways and then releases it to ObjectPoolManager. StartMove
 * flies it to a target while spinning, then runs an optional callback and plays a sound. MoveUp
 * floats it upward while spinning and fading. Both entry points first reset color, rotation and
 * scale, so an object reused from the pool never keeps the fade or spin from its last run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Alpha;
using System;

public class RubyItem : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;

    private Transform myTransform;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        myTransform = transform;
    }

    public void StartMove(Vector3 startPos, Vector3 endPos, Action callback=null)
    {
        spriteRenderer.color = Color.white;
        myTransform.localEulerAngles = Vector3.zero;
        myTransform.localScale = Vector3.one;

        myTransform.position = startPos;
        StartCoroutine(CoMove(endPos, callback));
    }

    public void MoveUp()
    {
        spriteRenderer.color = Color.white;
        myTransform.localEulerAngles = Vector3.zero;
        myTransform.localScale = Vector3.one * 0.8f;
        StartCoroutine(CoMoveUp());
    }

    IEnumerator CoMoveUp()
    {
        myTransform.DOMove(new Vector3(myTransform.localPosition.x, myTransform.localPosition.y + 0.3f, myTransform.localPosition.z), 0.5f);
        // Two loops of 0.25 seconds give a 0.5-second spin, matching the move, fade and wait.
        myTransform.DORotate(new Vector3(0, 180, 0), 0.25f).SetLoops(2);

        Color clr = Color.white;
        clr.a = 0.5f;

        spriteRenderer.DOColor(clr, 0.5f);
        yield return new WaitForSeconds(0.5f);
        Singleton<ObjectPoolManager>.Instance.Release(gameObject);
    }

    IEnumerator CoMove(Vector3 endPos, Action callback)
    {
        myTransform.DOMove(endPos, 1.2f).SetEase(Ease.OutCubic);
        // Six loops of 0.2 seconds span 1.2 seconds, the same as the move and the wait below.
        myTransform.DORotate(new Vector3(0, 180, 0), 0.2f).SetLoops(6);
        // The wait equals the move duration, so the callback fires when the ruby arrives.
        yield return new WaitForSeconds(1.2f);
        if (callback != null)
        {
            callback();
        }
        APSound.Play("ruby", 1f, false);
        Singleton<ObjectPoolManager>.Instance.Release(gameObject);
    }
}
