// Stands in for InControl's InControlInputModule: the EventSystem's input module that sends move events
// from MoveAction (repeating while held), then submit and cancel events from SubmitAction and CancelAction,
// to the selected GameObject; and, as its mouse input does, a click of the left mouse button to the UI object
// under the pointer that takes clicks (nothing is drawn, so of those whose rectangle holds the pointer the
// smallest stands for the one on top), which becomes the selection if it is selectable.
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
    public class InControlInputModule : BaseInputModule
    {
        public float moveRepeatFirstDuration = 0.8f;
        public float moveRepeatDelayDuration = 0.1f;

        MoveDirection lastMoveDirection = MoveDirection.None;
        float nextMoveTime;

        public PlayerAction SubmitAction { get; set; }
        public PlayerAction CancelAction { get; set; }
        public PlayerTwoAxisAction MoveAction { get; set; }

        public override void Process()
        {
            var system = eventSystem;
            if (system == null || !system.sendNavigationEvents)
                return;
            if (Input.GetMouseButtonDown(0))
                Click(system);
            var selected = system.currentSelectedGameObject;
            if (selected == null)
                return;
            if (SendMove(selected))
                return;
            if (SubmitAction != null && SubmitAction.WasPressed)
                ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            if (CancelAction != null && CancelAction.WasPressed)
                ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.cancelHandler);
        }

        void Click(EventSystem system)
        {
            MonoBehaviour target = null;
            float area = float.PositiveInfinity;
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                var rect = behaviour.transform as RectTransform;
                var selectable = behaviour as UnityEngine.UI.Selectable;
                if (!(behaviour is IPointerClickHandler) || rect == null || !behaviour.isActiveAndEnabled || selectable != null && !selectable.IsInteractable())
                    continue;
                Rect bounds = rect.rect;
                if (bounds.Contains(rect.InverseTransformPoint(Input.mousePosition)) && bounds.width * bounds.height < area)
                {
                    target = behaviour;
                    area = bounds.width * bounds.height;
                }
            }
            if (target == null)
                return;
            if (target is UnityEngine.UI.Selectable)
                system.SetSelectedGameObject(target.gameObject);
            ((IPointerClickHandler)target).OnPointerClick(new PointerEventData(system) { button = PointerEventData.InputButton.Left });
        }

        bool SendMove(GameObject selected)
        {
            Vector2 move = MoveAction != null ? MoveAction.Value : Vector2.zero;
            var direction = DetermineMoveDirection(move.x, move.y, 0.5f);
            if (direction == MoveDirection.None)
            {
                lastMoveDirection = MoveDirection.None;
                return false;
            }
            float now = Time.unscaledTime;
            if (direction == lastMoveDirection && now < nextMoveTime)
                return false;
            nextMoveTime = now + (direction == lastMoveDirection ? moveRepeatDelayDuration : moveRepeatFirstDuration);
            lastMoveDirection = direction;
            return ExecuteEvents.Execute(selected, GetAxisEventData(move.x, move.y, 0.5f), ExecuteEvents.moveHandler);
        }
    }
}
