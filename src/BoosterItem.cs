/*
 * A pooled effect that hands itself back to ObjectPoolManager two seconds after each enable. Init
 * only sets its world position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoosterItem : MonoBehaviour
{
    Transform myTransform;

    void Awake()
    {
        myTransform = transform;
    }

    void OnEnable()
    {
        StartCoroutine(CoRemove());
    }

    IEnumerator CoRemove()
    {
        yield return new WaitForSeconds(2);
        ObjectPoolManager.Instance.Release(gameObject);
    }

    public void Init(Vector3 pos)
    {
        myTransform.position = pos;
    }
}
