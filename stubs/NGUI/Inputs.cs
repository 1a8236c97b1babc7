// Small working replacement of NGUI's UIInput and UIPopupList: text entry and drop-down state, with the
// text an input would show, and a list's change callback; no keyboard, no drop-down drawing.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType
    {
        Standard,
        AutoCorrect,
        Password,
    }

    static UIInput _selection;

    public InputType inputType = InputType.Standard;
    [SerializeField] string _value = "";
    [SerializeField] string _defaultText = "";
    string _shown;

    public string value
    {
        get { return _value; }
        set { _value = value ?? ""; UpdateLabel(); }
    }

    // Shown while the value is empty and the input is not selected.
    public string defaultText
    {
        get { return _defaultText; }
        set { _defaultText = value ?? ""; UpdateLabel(); }
    }

    public bool isSelected
    {
        get { return _selection == this; }
        set
        {
            if (value == isSelected)
                return;
            UIInput old = _selection;
            _selection = value ? this : null;
            if (old != null)
                old.UpdateLabel();
            UpdateLabel();
        }
    }

    // What the input's label shows (stand-in-own; the start's screen print reads it).
    public string shownText
    {
        get
        {
            if (_shown == null)
                UpdateLabel();
            return _shown;
        }
    }

    public void RemoveFocus()
    {
        isSelected = false;
    }

    public void UpdateLabel()
    {
        if (_value.Length == 0)
            _shown = isSelected ? "" : _defaultText;
        else
            _shown = inputType == InputType.Password ? new string('*', _value.Length) : _value;
    }
}

public class UIPopupList : UIWidgetContainer
{
    public List<string> items = new List<string>();
    // The method the scene wires to the list (NGUI: a list of EventDelegates); runs when the value becomes another item.
    public System.Action onChange;
    [SerializeField] string _selected;

    public string value
    {
        get { return _selected; }
        set
        {
            if (value == _selected)
                return;
            _selected = value;
            if (onChange != null)
                onChange();
        }
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }

    public void Clear()
    {
        items.Clear();
    }
}
