// Stand-in for UnityEngine.EventSystems: the event system, pointer event data and the handler interfaces (driven by the host's click/hover commands).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        readonly EventSystem eventSystem;
        public GameObject selectedObject { get => eventSystem != null ? eventSystem.currentSelectedGameObject : null; set { if (eventSystem != null) eventSystem.SetSelectedGameObject(value); } }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter;
        public GameObject pointerPress;
        public GameObject pointerClick;
        public Vector2 position;
        public Vector2 delta;
        public InputButton button;
        public int clickCount = 1;
    }

    /// <summary>
    /// Has no body in this stub, unlike Unity's, which reads mouse and keyboard input and sends the
    /// pointer events; here only the host commands send them.
    /// </summary>
    public class StandaloneInputModule : UIBehaviour { }

    /// <summary>The selection and pointer state; the host's hover command sets what the pointer is over.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        public GameObject firstSelectedGameObject;

        /// <summary>The object the pointer is over (set by the host's hover command).</summary>
        internal static GameObject Hovered;

        public static EventSystem current { get => systems.Count > 0 ? systems[systems.Count - 1] : null; set { systems.Remove(value); if (value != null) systems.Add(value); } }
        void OnEnable() { systems.Remove(this); systems.Add(this); }
        void OnDisable() => systems.Remove(this);

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call returns silently here, whereas Unity logs an error for selecting while
            // already selecting.
            if (alreadySelecting || this.selected == selected) return;
            alreadySelecting = true;
            if (this.selected != null) foreach (var h in this.selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            this.selected = selected;
            if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            alreadySelecting = false;
        }
        public bool IsPointerOverGameObject() => Hovered != null && Hovered.activeInHierarchy;
        /// <summary>
        /// pointerId is ignored in this stub.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();
    }
}
