// Stands in for Unity's UI controls (UnityEngine.UI): Selectable with its navigation and the EventSystem
// selection, Navigation, Button, Toggle, Slider, Dropdown and InputField, holding their values and raising
// their UnityEvents as the engine does (a submit or click presses a Button and flips a Toggle; the moves step a
// Slider; a submit shows a Dropdown's list, whose items are chosen by Up/Down and picked by a submit; a selected
// InputField takes the keys typed). Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation
        {
            get { return new Navigation { mode = Mode.Automatic }; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private bool m_Interactable = true;

        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                // A selectable that stops being interactable loses the selection.
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        // Interactable unless a CanvasGroup on it or above it forbids it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                    return false;
            }
            return true;
        }

        protected override void OnEnable()
        {
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive())
                eventData.selectedObject = sel.gameObject;
        }

        public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
        public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
        public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

        private Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
                return explicitTarget;
            if ((m_Navigation.mode & axis) != 0)
                return FindSelectable(transform.rotation * dir);
            return null;
        }

        // Automatic navigation: among the other interactable selectables, the one lying in that direction
        // whose distance along it is largest relative to its squared distance (near and straight ahead).
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var pos = transform.position;
            Selectable best = null;
            var bestScore = float.NegativeInfinity;
            foreach (var sel in s_Selectables)
            {
                if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
                    continue;
                var to = sel.transform.position - pos;
                var along = Vector3.Dot(dir, to);
                if (along <= 0)
                    continue;
                var score = along / to.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = sel;
                }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } }

        // Listeners hear only real changes, whether a click, a submit or the code sets it.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (value == m_IsOn)
                    return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set { m_WholeNumbers = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; this.value = m_Value; }
        }

        // A change of the range moves the value into it.
        public float maxValue
        {
            get { return m_MaxValue; }
            set { if (value != m_MaxValue) { m_MaxValue = value; this.value = m_Value; } }
        }

        // Kept within [minValue, maxValue]; listeners hear only real changes.
        public float value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (value == m_Value)
                    return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        // A horizontal slider: Left and Right step its value (by 1 for whole numbers, else by a tenth of its
        // range); Up and Down lead on.
        public override void OnMove(AxisEventData eventData)
        {
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
            if (eventData.moveDir == MoveDirection.Left && IsInteractable())
                value -= step;
            else if (eventData.moveDir == MoveDirection.Right && IsInteractable())
                value += step;
            else
                base.OnMove(eventData);
        }
    }

    public class Dropdown : Selectable, ISubmitHandler, ICancelHandler
    {
        // An option's item in the shown list: a submit picks its option and hides the list, a cancel hides it.
        public class DropdownItem : Selectable, ISubmitHandler, ICancelHandler
        {
            public Dropdown dropdown;
            public int index;

            public virtual void OnSubmit(BaseEventData eventData)
            {
                dropdown.value = index;
                dropdown.Hide();
            }

            public virtual void OnCancel(BaseEventData eventData)
            {
                dropdown.Hide();
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get; set; }

        public List<OptionData> options { get { return m_Options; } }

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } }

        // Clamped to the options; listeners hear only real changes, and an empty list keeps the value.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options)
                m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            Hide();
        }

        // Shows the list: the "Dropdown List" child, an item for each option, Up and Down leading from one to the
        // next, the current option's item selected.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Options.Count == 0 || transform.Find("Dropdown List") != null)
                return;
            var list = new GameObject("Dropdown List", typeof(RectTransform));
            list.transform.SetParent(transform, false);
            DropdownItem previous = null;
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + m_Options[i].text, typeof(RectTransform)).AddComponent<DropdownItem>();
                item.transform.SetParent(list.transform, false);
                item.dropdown = this;
                item.index = i;
                var navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
                item.navigation = navigation;
                if (previous != null)
                {
                    navigation = previous.navigation;
                    navigation.selectOnDown = item;
                    previous.navigation = navigation;
                }
                previous = item;
            }
            list.transform.GetChild(Mathf.Clamp(m_Value, 0, m_Options.Count - 1)).GetComponent<DropdownItem>().Select();
        }

        // Closes the list if it is shown (the "Dropdown List" child that exists only while expanded); the dropdown
        // is selected again.
        public void Hide()
        {
            var list = transform.Find("Dropdown List");
            if (list != null)
                Destroy(list.gameObject);
            Select();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
        }
    }

    // Selected (by a click or a move), it takes the characters typed until Return or a deselect ends the edit and
    // raises onEndEdit; while it edits, the moves stay in it. An edit starts with the text all selected, so that the
    // first key typed replaces it; then each is added at the end, and Backspace deletes the last. The typed keys:
    // the letters (upper case with Left Shift), the digits, Space, Minus ('_' with Left Shift) and Period.
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private bool m_Editing;
        private bool m_AllSelected;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }

        public override void OnSelect(BaseEventData eventData)
        {
            m_Editing = m_AllSelected = IsInteractable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!m_Editing)
                OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!m_Editing)
                base.OnMove(eventData);
        }

        private void EndEdit()
        {
            if (!m_Editing)
                return;
            m_Editing = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        protected virtual void Update()
        {
            if (!m_Editing)
                return;
            bool shift = Input.GetKey(KeyCode.LeftShift);
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                if (!Input.GetKeyDown(key))
                    continue;
                if (key == KeyCode.Return)
                {
                    EndEdit();
                    return;
                }
                string typed = key >= KeyCode.A && key <= KeyCode.Z ? ((char)((shift ? 'A' : 'a') + (key - KeyCode.A))).ToString()
                    : key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9 ? ((char)('0' + (key - KeyCode.Alpha0))).ToString()
                    : key == KeyCode.Space ? " " : key == KeyCode.Minus ? (shift ? "_" : "-") : key == KeyCode.Period ? "." : null;
                if (typed == null && key != KeyCode.Backspace)
                    continue;
                if (m_AllSelected)
                    m_Text = "";
                else if (typed == null && m_Text.Length > 0)
                    m_Text = m_Text.Substring(0, m_Text.Length - 1);
                m_Text += typed;
                m_AllSelected = false;
            }
        }
    }
}
