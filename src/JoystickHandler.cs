/*
 * Turns pointer events on the joystick slider into GameManager calls. Pointer down starts a drag,
 * and later value changes go to MoveAsJoystick. Pointer up sends the final value through
 * MoveAsJoystickUp, or recenters the slider if the pointer had left. isUse records that a press is
 * held, and isClickSlider records that the press is still over the slider. SetJoystick allows
 * input only in CAN_INPUT, and it slides the stop-ball and hammer buttons in or out depending on
 * whether the state is MOVE_BALL.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class JoystickHandler : MonoBehaviour,
    IPointerDownHandler, IPointerUpHandler,
    IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject touchArea;

    [SerializeField] Image handleImage;

    [SerializeField] GameObject btnHammer;

    [SerializeField] GameObject btnBooster;

    [SerializeField] GameObject btnStopBall;

    [SerializeField] Slider slider;

    bool isClickSlider;
    bool isUse;

    public bool IsUse { get { return isUse; } }

    public void Init()
    {
        isUse = false;
        isClickSlider = false;

        slider.interactable = true;
        SetJoystick(GameManager.STATE.CAN_INPUT);
    }

    public void SetJoystick(GameManager.STATE state)
    {
        var canInput = (state == GameManager.STATE.CAN_INPUT);

        if (canInput)
        {
            handleImage.color = Color.white;
        }
        else
        {
            handleImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        }

        touchArea.SetActive(canInput);
        // Deactivating this object also stops Unity from sending it pointer events until it is
        // shown again.
        gameObject.SetActive(canInput);

        var canStopBall = (state == GameManager.STATE.MOVE_BALL);

        if (canStopBall)
        {
            FadeIn(btnStopBall);
            FadeOut(btnHammer);
        }
        else
        {
            FadeIn(btnHammer);
            FadeOut(btnStopBall);
        }
    }

    public void Reset()
    {
        // Moves the slider to the midpoint of its range; a range of 0 to 1 gives 0.5.
        slider.value = (slider.minValue + slider.maxValue) * .5f;
    }

    public void OnSliderPointerUp(Slider slider)
    {
        // If the pointer left the slider before release, isClickSlider is already false, so
        // lifting recenters the slider instead of firing.
        if (isClickSlider)
        {
            GameManager.Instance.MoveAsJoystickUp(slider.value);
        }
        else
        {
            Reset();
        }

        isUse = false;
        isClickSlider = false;
    }

    void OnSliderPointerDown()
    {
        isUse = true;

        isClickSlider = true;

        GameManager.Instance.JoystickDown();
    }

    void OnSliderPointerExit()
    {
        isClickSlider = false;

        // While the pointer is outside, the slider cannot be dragged; OnSliderPointerEnter turns
        // it back on.
        slider.interactable = false;

        GameManager.Instance.JoystickExit();
    }

    void OnSliderPointerEnter()
    {
        // Coming back while the press is still held resumes the drag and sends the current value
        // at once.
        if (isUse)
        {
            isClickSlider = true;
            GameManager.Instance.MoveAsJoystick(slider.value);
        }


        slider.interactable = true;
    }

    public void OnSliderChangeValue(float value)
    {
        if (isClickSlider)
        {
            GameManager.Instance.MoveAsJoystick(value);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnSliderPointerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnSliderPointerUp(slider);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSliderPointerEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnSliderPointerExit();
    }

    /// <summary>
    /// No alpha changes here: FadeIn tweens the anchored y to -15 over 0.5 s, and FadeOut moves it
    /// to -1000. Objects without a RectTransform are left alone.
    /// </summary>
    void FadeIn(GameObject go)
    {
        float duration = 0.5f;
        var myTransform = go.transform;
        var rectTransform = go.GetComponent<RectTransform>();

        if (rectTransform != null)
        {
            rectTransform.DOAnchorPosY(-15f, duration);
        }
    }

    void FadeOut(GameObject go)
    {
        float duration = 0.5f;
        var myTransform = go.transform;
        var rectTransform = go.GetComponent<RectTransform>();

        if (rectTransform != null)
        {
            rectTransform.DOAnchorPosY(-1000f, duration);
        }
    }
}
