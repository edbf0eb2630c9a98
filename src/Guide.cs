/*
 * One dot of the aim line. SetImage shows sprites[1] for a hit-point marker and sprites[0] for a
 * plain path dot, and records the choice in IsBall.
 */
using UnityEngine;

public class Guide : MonoBehaviour 
{
    [SerializeField] private Sprite[] sprites;  
    [SerializeField] private SpriteRenderer spriteRenderer;  

    public bool IsBall { get; private set; }

    public void SetImage(bool isBall)
    {
        IsBall = isBall;
        if (IsBall)
        {
            spriteRenderer.sprite = sprites[1];
        }
        else
        {
            spriteRenderer.sprite = sprites[0];
        }
    }
}
