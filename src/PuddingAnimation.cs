using UnityEngine;

namespace Brick
{
    /// <summary>
    /// Squashes and stretches its object like a pudding while enabled; disabling puts the scale back.
    /// </summary>
    public class PuddingAnimation : MonoBehaviour
    {
        [SerializeField]
        private float amount = 0.05f;
        [SerializeField]
        private float speed = 8f;

        private Vector3 baseScale;
        private float time;
        private bool isPlaying;

        private void Update()
        {
            // The scale is taken on the first frame, so one set after enabling is kept.
            if (!isPlaying)
            {
                baseScale = transform.localScale;
                time = 0;
                isPlaying = true;
            }
            time += Time.deltaTime;
            float s = Mathf.Sin(time * speed) * amount;
            transform.localScale = new Vector3(baseScale.x * (1 + s), baseScale.y * (1 - s), baseScale.z);
        }

        private void OnDisable()
        {
            if (isPlaying)
            {
                transform.localScale = baseScale;
                isPlaying = false;
            }
        }
    }
}
