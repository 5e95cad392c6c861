/*
 * Drives a scripted visitor through a three-state machine (idle, moving, talking) from the
 * messages it is sent. ProcessMessage only records each request as a flag plus its payload. Tick
 * then runs the handler for the current state, which reads those flags, acts through the owner
 * body or the dialog, and clears what it consumed. The dialog is a separate object created in
 * Start and destroyed in OnKill, so Start must run before any Tick reaches Talk.
 */
using I2.Loc;
using UnityEngine;

/// <summary>
/// Shop visitors' "brain".
/// Moves the visitor where it is told and shows or hides its dialog.
/// </summary>
public class DummyMind : Mind
{
    private enum State { Idle, Moving, Talk };

    /// <summary>
    /// Starts as Idle, the enum's default value, so the first Tick only polls for pending requests.
    /// </summary>
    State _state;

    /// <summary>
    /// Pending requests set by ProcessMessage; each stays set until a state handler that consumes
    /// it runs.
    /// </summary>
    bool _hasReceivedMoveMessage;
    bool _hasReceivedShowTextMessage;
    bool _hasReceivedHideTextMessage;

    Vector3 _movePosition = new Vector3();
    Vector3 _lookPosition = new Vector3();
    string _text;

    VisitorAnimations _animations;
    CitizenDialog _dialog;
    public CitizenDialog Dialog { get { return _dialog; } }
    public VisitorAnimations VisitorAnimations { get { return _animations; } }
    public string citizenName;
    public bool localizeName;
    public Sprite portrait;

    void Start()
    {
        _animations = gameObject.GetComponent<VisitorAnimations>();
        // The dialog is a standalone instance rather than a child, so Talk repositions it every
        // tick and OnKill must destroy it.
        _dialog = GameObject.Instantiate(Resources.Load("Citizen/CitizenDialog") as GameObject).GetComponent<CitizenDialog>();
        _dialog.HideDialog();
    }
  
    /// <summary>
    /// The type checks are independent ifs, and the result is always true.
    /// </summary>
    public override bool ProcessMessage(AgentSystemMessage message)
    {
        if (message is MoveToMessage)
        {
            _movePosition = (message as MoveToMessage).position;
            _hasReceivedMoveMessage = true;
        }

        if (message is ShowTextDialogMessage)
        {
            _text = (message as ShowTextDialogMessage).text;
            _hasReceivedShowTextMessage = true;
        }

        if (message is HideTextDialogMessage)
        {
            _hasReceivedHideTextMessage = true;
        }

        return true;
    }

    /// <summary>
    /// Update the Agent logic.
    /// </summary>
    public override void Tick(float delta)
    {
        base.Tick(delta);

        // Update the state.
        switch (_state)
        {
            case State.Idle:
                Idle(delta);
                break;
            case State.Moving:
                Moving(delta);
                break;
            case State.Talk:
                Talk(delta);
                break;
        }
    }

    public override void OnKill()
    {
        base.OnKill();
        if (_dialog)
        {
            Destroy(_dialog.gameObject);
        }
    }

    void Talk(float delta)
    {
        if (_hasReceivedShowTextMessage)
        {
            // show name + portrait
            if (!string.IsNullOrEmpty(citizenName))
            {
                // Prefixes a colored name header and a line break. With localizeName, a name
                // "Baker" is looked up as key "GUI/Baker"; otherwise it is shown as written.
                _dialog.ShowDialog("<color=#422909FF>" + (localizeName ? ScriptLocalization.Get("GUI/" + citizenName) : citizenName) + ":</color>\n" + _text, portrait);
            }
            else
            {
                _dialog.ShowDialog(_text, portrait);
            }

            // Clearing the flag means the text is rebuilt only when a new show message arrives,
            // while later Talk ticks just reposition it.
            _hasReceivedShowTextMessage = false;
        }

        if (_hasReceivedHideTextMessage)
        {
            _dialog.HideDialog();
            _state = State.Idle;
            _hasReceivedHideTextMessage = false;
        }

        // Places the dialog beside the visitor, mirrored by the flip flags: unflipped it sits 15
        // right and 10 up, and flipped both ways it sits 15 left and 10 down.
        _dialog.transform.position = transform.position + new Vector3((!_dialog.IsFlippedHorizontal ? 15f : -15f), (!_dialog.IsFlippedVertical ? 10f : -10f));
    }

    void Moving(float delta)
    {
        // A show request interrupts movement by switching to Talk without stopping the body.
        if (_hasReceivedShowTextMessage)
        {
            _state = State.Talk;
        }

        // While the body is idle the stored target is requested; once it is moving, reaching the
        // objective returns the state to Idle.
        if ( !m_OwnerBody.IsMoving )
        {
            m_OwnerBody.MoveTo(_movePosition);
        }
        else if ( m_OwnerBody.ReachedObjective )
        {
            _state = State.Idle;
        }
    }

    void Idle(float delta)
    {
        if ( _hasReceivedMoveMessage )
        {
            _state = State.Moving;
            _hasReceivedMoveMessage = false;
        }

        // Checked after the move flag, so when both are pending the state ends as Talk and the
        // already cleared move request is dropped.
        if (_hasReceivedShowTextMessage)
        {
            _state = State.Talk;
            // Discards a hide flag recorded before this show, so an older hide cannot close the
            // new text on the first Talk tick.
            _hasReceivedHideTextMessage = false;
        }
    }
}
