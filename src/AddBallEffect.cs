/*
 * Shows a floating "+count" label that rises by tween and returns its object to the pool once the
 * half-second animation ends.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;

public class AddBallEffect : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro text;

    private Transform myTransform;

    private void Awake()
    {
        myTransform = transform;
    }

    public void Show(int count)
    {
        text.text = string.Format("+{0}",count);
        StartCoroutine(CoShow());
    }

    private IEnumerator CoShow()
    {
        myTransform.DOMoveY(myTransform.localPosition.y + 0.3f, 0.5f);
        // This wait matches the tween's 0.5-second duration, so the object is released just as it
        // stops moving.
        yield return new WaitForSeconds(0.5f);
        Alpha.Singleton<ObjectPoolManager>.Instance.Release(gameObject);
    }
}
