/*
 * Hands any object that collides with this bottom edge to GameManager.StopBall.
 */
using UnityEngine;
using PriveLio;
public class BgBottomCollider : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D collision)
    {
        GameManager.Instance.StopBall(collision.gameObject);
    }
}
