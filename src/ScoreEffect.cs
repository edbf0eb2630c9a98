/*
 * Pops up a score number at a point. Show resets the text to opaque white and the scale to one,
 * and places the object 0.1 above the given position. It then runs a one-second sequence: scale up
 * to 1.5 over 0.5 s, then rise 0.3 while fading to transparent over another 0.5 s. At the end the
 * object goes back to the pool by deactivation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ScoreEffect : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro scoreText;

    private Transform myTransform;
    
    private void Awake()
    {
        this.myTransform = this.transform;
    }
    
    public void Show(int score, Vector3 pos)
    {
        scoreText.color = Color.white;
        scoreText.text = string.Format("{0}", score);
        this.myTransform.position = new Vector3(pos.x, pos.y + 0.1f, pos.z);
        this.myTransform.localScale = Vector3.one;
        StartCoroutine(CoShow());
    }

    IEnumerator CoShow()
    {
        this.myTransform.DOScale((Vector3.one * 1.5f), 0.5f);
        yield return new WaitForSeconds(0.5f);

        this.myTransform.DOMoveY(myTransform.localPosition.y + 0.3f, 0.5f);
        Color clr = Color.white;
        clr.a = 0f;
        scoreText.DOColor(clr, 0.5f);

        yield return new WaitForSeconds(0.5f);

        Alpha.Singleton<ObjectPoolManager>.Instance.Release(this.gameObject);
    }
}
