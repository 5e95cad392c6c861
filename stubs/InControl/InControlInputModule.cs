// Stands in for InControl's InControlInputModule: the EventSystem's input module that sends move events
// from MoveAction (repeating while held), then submit and cancel events from SubmitAction and CancelAction,
// to the selected GameObject.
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
