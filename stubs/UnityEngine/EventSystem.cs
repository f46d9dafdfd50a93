// Stand-in for the Unity engine: a minimal EventSystem. It takes the host's pointer, finds the
// topmost raycast target under it (UI graphics by their rect, ranked by Canvas sortingOrder and
// then hierarchy order, above 2D colliders) and sends pointer down/up/click and begin-drag/drag/
// end-drag to the nearest enabled handler at or above the hit object.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, pressPosition, delta;
        public GameObject pointerEnter, pointerPress, pointerDrag;
        public bool dragging;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem
    {
        /// <summary>
        /// Here an EventSystem always exists and Reset makes a fresh one, while in Unity current is
        /// null unless the scene holds an EventSystem.
        /// </summary>
        public static EventSystem current = new EventSystem();
        const float dragThreshold = 10f;
        PointerEventData data;
        GameObject clickTarget;

        public bool IsPointerOverGameObject() { return UIHits(Input.mousePosition).Any(); }

        static IEnumerable<GameObject> UIHits(Vector2 screen)
        {
            Vector2 world = Camera.main.ScreenToWorldPoint(screen);
            return Engine.SceneObjects().Select((go, order) => new { go, order })
                .Where(x => x.go.GetComponents<Graphic>().Any(g => g.raycastTarget && g.isActiveAndEnabled && g.rectTransform.WorldRect().Contains(world)))
                .OrderByDescending(x => x.go.GetComponentInParent<Canvas>()?.sortingOrder ?? 0).ThenByDescending(x => x.order)
                .Select(x => x.go);
        }

        static GameObject Raycast(Vector2 screen)
        {
            GameObject ui = UIHits(screen).FirstOrDefault();
            if (ui != null) return ui;
            Vector2 world = Camera.main.ScreenToWorldPoint(screen);
            return Engine.SceneObjects().Select((go, order) => new { go, order })
                .Where(x => x.go.GetComponents<Collider2D>().Any(c => c.isActiveAndEnabled && c.Overlaps(world, 0)))
                .OrderByDescending(x => x.go.GetComponent<SpriteRenderer>()?.sortingOrder ?? 0).ThenByDescending(x => x.order)
                .Select(x => x.go).FirstOrDefault();
        }

        static GameObject Handler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }

        static void Execute<T>(GameObject go, System.Action<T> call) where T : IEventSystemHandler
        {
            if (go == null) return;
            foreach (T h in go.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled) call(h);
        }

        internal void Down(Vector2 screen)
        {
            GameObject hit = Raycast(screen);
            data = new PointerEventData { position = screen, pressPosition = screen, pointerEnter = hit };
            data.pointerPress = Handler<IPointerDownHandler>(hit);
            clickTarget = Handler<IPointerClickHandler>(hit);
            data.pointerDrag = Handler<IDragHandler>(hit);
            Execute<IPointerDownHandler>(data.pointerPress, h => h.OnPointerDown(data));
        }

        internal void Move(Vector2 screen)
        {
            if (data == null) return;
            data.delta = screen - data.position;
            data.position = screen;
            if (data.pointerDrag == null) return;
            if (!data.dragging && Vector2.Distance(screen, data.pressPosition) >= dragThreshold)
            {
                data.dragging = true;
                Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
            }
            if (data.dragging) Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
        }

        internal void Up(Vector2 screen)
        {
            if (data == null) return;
            data.delta = screen - data.position;
            data.position = screen;
            Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            if (clickTarget != null && !(data.dragging && clickTarget == data.pointerDrag) && Handler<IPointerClickHandler>(Raycast(screen)) == clickTarget)
                Execute<IPointerClickHandler>(clickTarget, h => h.OnPointerClick(data));
            if (data.dragging) Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
            data = null;
        }
    }
}
