// Stand-in for Unity's UnityEngine.EventSystems: the pointer handler interfaces and the event data they receive.
namespace UnityEngine.EventSystems
{
    /// <summary>What the example hands a pointer handler: where the pointer is, in screen pixels.</summary>
    public class PointerEventData
    {
        public Vector2 position;

        public PointerEventData()
        {
        }

        public PointerEventData(Vector2 position)
        {
            this.position = position;
        }
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
