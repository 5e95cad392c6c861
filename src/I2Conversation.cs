using UnityEngine;
using EvsaLin.Languages.I2;

/// <summary>
/// Speech of a character or note: shows lines in its own citizen dialog bubble, which follows the
/// object. Init loads a localized term whose lines are separated by "(n)"; each OnWillInteract
/// first finishes the line being typed, else shows the next line, and after the last one hides the
/// bubble and starts over.
/// </summary>
public class I2Conversation : MonoBehaviour
{
    public Vector3 dialogOffset = new Vector3(15f, 10f);

    private CitizenDialog _dialog;
    private string[] _lines;
    private int _lineIndex;

    private CitizenDialog Dialog
    {
        get
        {
            if (!_dialog)
            {
                _dialog = Instantiate(Resources.Load("Citizen/CitizenDialog") as GameObject).GetComponent<CitizenDialog>();
                _dialog.gameObject.SetActive(false);
            }
            return _dialog;
        }
    }

    public void Init(string term)
    {
        _lines = Localization.Get(term).Split(new string[] { "(n)" }, System.StringSplitOptions.None);
        _lineIndex = 0;
    }

    public void OnWillInteract()
    {
        if (CompleteTextAnimation() || _lines == null)
        {
            return;
        }

        if (_lineIndex < _lines.Length)
        {
            if (SpawnOneShotDialog(_lines[_lineIndex]))
            {
                _lineIndex++;
            }
        }
        else
        {
            HideDialog();
            _lineIndex = 0;
        }
    }

    /// <summary>
    /// Shows one line. While the previous line is still being typed the line is refused: the typing
    /// is finished instead and false is returned, so the caller can offer the line again.
    /// </summary>
    public bool SpawnOneShotDialog(string text)
    {
        if (CompleteTextAnimation())
        {
            return false;
        }

        Dialog.ShowDialog(text);
        FollowOwner();
        return true;
    }

    /// <summary>
    /// Finishes the line being typed; false when nothing was being typed.
    /// </summary>
    public bool CompleteTextAnimation()
    {
        if (_dialog && _dialog.Active && _dialog.IsAnimatingText())
        {
            _dialog.CompleteTextAnimation();
            return true;
        }
        return false;
    }

    public void HideDialog()
    {
        if (_dialog && _dialog.Active)
        {
            _dialog.HideDialog();
        }
    }

    public void ChangeFlippedHorizontallyState(bool flipped)
    {
        Dialog.IsFlippedHorizontal = flipped;
    }

    private void LateUpdate()
    {
        if (_dialog && _dialog.Active)
        {
            FollowOwner();
        }
    }

    /// <summary>
    /// The bubble sits beside the owner, the offset mirrored on each axis the bubble is flipped.
    /// </summary>
    private void FollowOwner()
    {
        _dialog.transform.position = transform.position + new Vector3(
            _dialog.IsFlippedHorizontal ? -dialogOffset.x : dialogOffset.x,
            _dialog.IsFlippedVertical ? -dialogOffset.y : dialogOffset.y,
            dialogOffset.z);
    }

    private void OnDestroy()
    {
        if (_dialog)
        {
            Destroy(_dialog.gameObject);
        }
    }
}
