// Small working replacement of NGUI's controls (UIWidgetContainer, UIButtonColor, UIButton, UIToggle,
// UIProgressBar, UISlider): they keep their state; the inspector-wired callbacks (onClick, onChange) do
// not exist here, the start calls the wired method itself.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    State _state = State.Normal;

    public State state
    {
        get { return _state; }
        set { SetState(value, false); }
    }

    // instant only skips NGUI's colour tween; there is nothing to tween here.
    public virtual void SetState(State state, bool instant)
    {
        _state = state;
    }
}

public class UIButton : UIButtonColor
{
}

public class UIToggle : UIWidgetContainer
{
    static readonly List<UIToggle> _active = new List<UIToggle>();

    // Toggles sharing a non-zero group on active objects act as radio buttons.
    public int group;
    [SerializeField] bool _value;

    public bool value
    {
        get { return _value; }
        set { Set(value); }
    }

    public void Set(bool state)
    {
        _value = state;
        if (!state || group == 0)
            return;
        foreach (UIToggle other in _active)
        {
            if (other != this && other.group == group)
                other._value = false;
        }
    }

    protected virtual void OnEnable()
    {
        _active.Add(this);
    }

    protected virtual void OnDisable()
    {
        _active.Remove(this);
    }
}

public class UIProgressBar : UIWidgetContainer
{
    public Transform thumb;
    // 0 or 1 means a continuous value; otherwise the value snaps to numberOfSteps evenly spaced values.
    public int numberOfSteps;
    [SerializeField] float _value = 1f;
    float _alpha = 1f;

    public float value
    {
        get
        {
            if (numberOfSteps > 1)
                return Mathf.Round(_value * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return _value;
        }
        set { _value = Mathf.Clamp01(value); }
    }

    // Applies to every widget the bar is drawn with (its children).
    public float alpha
    {
        get { return _alpha; }
        set
        {
            _alpha = value;
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
                w.alpha = value;
        }
    }
}

public class UISlider : UIProgressBar
{
    // The project's own addition: set the value without raising onChange (there is none here).
    public void changeValueNoCallback(float val)
    {
        value = val;
    }
}
