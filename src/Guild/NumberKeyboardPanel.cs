using System;
using UnityEngine;

/// <summary>
/// Digit keys and Del under Keys: each press hands the typed text to onInput; CloseBtn is OK.
/// </summary>
public class NumberKeyboardPanel : BasePanel
{
    public Action<string> onInput;
    string text = string.Empty;

    protected override void Awake()
    {
        base.Awake();
        foreach (UIButton key in transform.Find("Keys").gameObject.GetComponentsInChildren<UIButton>(true))
        {
            string keyName = key.name;
            EventDelegate.Add(key.onClick, () => Press(keyName));
        }
    }

    void Press(string key)
    {
        if (key == "Del")
        {
            text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
        }
        else
        {
            text += key;
        }
        onInput(text);
    }
}
