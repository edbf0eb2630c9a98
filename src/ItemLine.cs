/*
 * Each time the object is enabled, it plays the line sound and, half a second later, deactivates
 * itself so the pool can reuse it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemLine : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(CoRemove());
    }

    IEnumerator CoRemove()
    {
        Alpha.APSound.Play("line");

        yield return new WaitForSeconds(0.5f);

        Alpha.Singleton<ObjectPoolManager>.Instance.Release(this.gameObject);
    }
}
