// Stand-in for NGUI (third-party UI for Unity): the widgets, events and input this project uses.
// UICamera.Notify is the host's input: the one way a click, a drag or a tooltip reaches a widget.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = new Color(1, 1, 1);
    public Pivot pivot = Pivot.Center;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture2D mainTexture;
}

public class UISlider : UIWidget
{
    public float value;
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback;

    public EventDelegate(Callback callback)
    {
        this.callback = callback;
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        Add(list, callback);
    }

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        list.Add(new EventDelegate(callback));
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate del in list.ToArray())
        {
            del.callback();
        }
    }
}

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    void OnClick()
    {
        EventDelegate.Execute(onClick);
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onTooltip;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }

    void OnTooltip(bool show)
    {
        if (onTooltip != null)
        {
            onTooltip(gameObject, show);
        }
    }
}

/// <summary>
/// Lays out its active children in a row, cellWidth apart.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public float cellWidth = 100;

    public void Reposition()
    {
        int index = 0;
        foreach (Transform child in transform.children)
        {
            if (child.gameObject.activeSelf)
            {
                child.localPosition = new Vector3(cellWidth * index++, 0, 0);
            }
        }
    }
}

/// <summary>
/// Plays its object in (forward) or out; the stand-in shows or hides it at once.
/// </summary>
public class UIPlayTween : MonoBehaviour
{
    public void Play(bool forward)
    {
        gameObject.SetActive(forward);
    }
}

public static class UICamera
{
    /// <summary>
    /// Sends the message (OnClick, OnDrag, OnPress, OnTooltip) to an active widget.
    /// </summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy)
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }
}
