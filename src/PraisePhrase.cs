/*
 * Shows one praise sprite chosen by index, plays a sound, then returns the object to
 * ObjectPoolManager two seconds later; Show drives each step and must be called once per reuse.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Alpha;
using UnityEngine;

public class PraisePhrase : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprites;

    [SerializeField]
    private SpriteRenderer spriteRenderer;

    private Transform myTransform;

	private void Awake()
	{
        myTransform = transform;
	}

	public void Show(int index)
    {
        // Both branches set the scale, so a reused object never keeps the size from its previous
        // index.
        if (index == 3)
        {
            myTransform.localScale = Vector3.one * 0.9f;
        }
        else
        {
            myTransform.localScale = Vector3.one;
        }

        APSound.Play("goodtext", 1f, false);
        spriteRenderer.sprite = sprites[index];
        StartCoroutine(CoRemove());
    }

    IEnumerator CoRemove()
    {
        yield return new WaitForSeconds(2f);
        Singleton<ObjectPoolManager>.Instance.Release(gameObject);
    }
}
