/*
 * Places, shows and hides the shooter image at the ball's position. SetBooster shows sprites[1]
 * for booster mode and sprites[0] otherwise. Init shows the image at the ball and switches back to
 * the normal sprite.
 */
using UnityEngine;

public class ShooterHandler : MonoBehaviour
{
    [SerializeField] Sprite[] sprites;

    [SerializeField] SpriteRenderer spriteRenderer;

    [SerializeField] private Transform imgShooter;
    float gap = 0.15f;

    public void SetScale(float camSize)
    {
    }

    public void Init(Vector3 ballPos)
    {
        imgShooter.gameObject.SetActive(true);
        imgShooter.position = ballPos;
        SetBooster(false);
    }

    public void Show(Vector3 ballPos)
    {
        imgShooter.position = ballPos;
        imgShooter.gameObject.SetActive(true);
    }

    public void Hide()
    {
        imgShooter.gameObject.SetActive(false);
    }

    public void SetBooster(bool isBooster)
    {
        if (isBooster)
        {
            spriteRenderer.sprite = sprites[1];
        }
        else
        {
            spriteRenderer.sprite = sprites[0];
        }
    }
}
