using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A list whose child rows are a pool: each shown row is bound to a data index through
/// onInitializeItem. A drag scrolls it by rows of itemSize; the end of a drag is reported.
/// </summary>
public class UIWrapContentEx : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int realIndex, int rowIndex);

    public OnInitializeItem onInitializeItem;
    public float itemSize = 100;
    int count;
    int firstIndex;
    Action onDragFinish;

    public void ResetContent(int count, bool resetPosition = true)
    {
        this.count = count;
        if (resetPosition)
        {
            firstIndex = 0;
        }
        WrapContent();
    }

    public void SetScrollViewDragFinish(Action onFinish)
    {
        onDragFinish = onFinish;
    }

    void OnDrag(Vector2 delta)
    {
        firstIndex = Math.Max(0, Math.Min(firstIndex + (int)(delta.y / itemSize), count - transform.childCount));
        WrapContent();
    }

    void OnPress(bool pressed)
    {
        if (!pressed && onDragFinish != null)
        {
            onDragFinish();
        }
    }

    void WrapContent()
    {
        for (int row = 0; row < transform.childCount; row++)
        {
            GameObject go = transform.GetChild(row).gameObject;
            bool shown = firstIndex + row < count;
            Utility.Show(go, shown);
            if (shown && onInitializeItem != null)
            {
                onInitializeItem(go, firstIndex + row, row);
            }
        }
    }
}

/// <summary>
/// A drag moves on the ground plane in its direction; the release stops.
/// </summary>
public class JoyStickEx : MonoBehaviour
{
    public event Action<Vector3> OnMoveAction;
    public event Action OnStopAction;

    void OnDrag(Vector2 delta)
    {
        if (OnMoveAction != null)
        {
            OnMoveAction(new Vector3(delta.x, 0, delta.y).normalized);
        }
    }

    void OnPress(bool pressed)
    {
        if (!pressed && OnStopAction != null)
        {
            OnStopAction();
        }
    }
}

/// <summary>
/// Shows its effect for duration seconds each time it plays.
/// </summary>
public class EffectTrigger : MonoBehaviour
{
    public GameObject effect;
    public float duration = 1;

    public void Play()
    {
        StopAllCoroutines();
        StartCoroutine(ShowEffect());
    }

    IEnumerator ShowEffect()
    {
        effect.SetActive(true);
        yield return new WaitForSeconds(duration);
        effect.SetActive(false);
    }
}

public class UserData : MonoBehaviour
{
    public object obj;

    public static UserData Get(GameObject go)
    {
        UserData data = go.GetComponent<UserData>();
        return data != null ? data : go.AddComponent<UserData>();
    }
}

public class ColorStorage : MonoBehaviour
{
    public Color[] colors;
}

/// <summary>
/// A player's buffs, shown with their tips under tipParent.
/// </summary>
public class MyItemBufferList : MonoBehaviour
{
    public long RoleId;
    public Transform tipParent;
}

public static class Utility
{
    public static void Show(GameObject go, bool show)
    {
        go.SetActive(show);
    }

    public static void Hide(GameObject go)
    {
        go.SetActive(false);
    }
}

public static class GameUtils
{
    /// <summary>
    /// The T on go or the first descendant named name, hidden ones included.
    /// </summary>
    public static T GetComponentInChildrenByName<T>(GameObject go, string name) where T : Component
    {
        if (go.name == name && go.GetComponent<T>() != null)
        {
            return go.GetComponent<T>();
        }
        for (int i = 0; i < go.transform.childCount; i++)
        {
            T found = GetComponentInChildrenByName<T>(go.transform.GetChild(i).gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}

public static class NGUIUtil
{
    public static void SetRolePhotoIcon(UITexture texture, long roleId)
    {
        string path = "Icon/photo/" + roleId;
        Texture2D photo = Resources.Load<Texture2D>(path);
        texture.mainTexture = photo != null ? photo : new Texture2D(1, 1) { name = path };
    }
}
