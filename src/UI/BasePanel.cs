/*
 * Base panel behaviour and two small UI helpers. BasePanel registers its GameObject with
 * NetManager in Awake and wires CloseBtn to Close. On each enable it runs a coroutine that keeps
 * inAnimation true for animationTime seconds, then lets ForwardAnimation clear it.
 * MessageBoxManager opens a message box and sets its text once the panel loads, and
 * TooltipsManager owns one label it creates under the UI root.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A panel: it receives the server's notifications, plays its open animation for animationTime
/// (inAnimation meanwhile), and a child button named CloseBtn closes it.
/// </summary>
public class BasePanel : MonoBehaviour
{
    public float animationTime = 0.3f;
    protected bool inAnimation;
    protected bool m_Inited;

    /// <summary>
    /// Subclasses that override Awake must call base.Awake, or the panel gets no notifications and
    /// CloseBtn does nothing.
    /// </summary>
    protected virtual void Awake()
    {
        NetManager.instance.Register(gameObject);
        UIButton closeBtn = GameUtils.GetComponentInChildrenByName<UIButton>(gameObject, "CloseBtn");
        if (closeBtn != null)
        {
            EventDelegate.Add(closeBtn.onClick, Close);
        }
    }

    /// <summary>
    /// This runs on every enable, so a panel shown again replays the timing. WaitForSeconds uses
    /// scaled time, so with timeScale 0 inAnimation stays true.
    /// </summary>
    protected virtual void OnEnable()
    {
        StartCoroutine(PlayOpenAnimation());
    }

    IEnumerator PlayOpenAnimation()
    {
        inAnimation = true;
        yield return new WaitForSeconds(animationTime);
        ForwardAnimation();
    }

    /// <summary>
    /// Overrides should call the base method, or inAnimation never goes back to false.
    /// </summary>
    protected virtual void ForwardAnimation()
    {
        inAnimation = false;
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void Close()
    {
        UIManager.instance.ClosePanel(gameObject);
    }
}

public class BaseDialogPanel : BasePanel
{
}

public class MessageBoxManager : Singleton<MessageBoxManager>
{
    public void ShowMessage(string text)
    {
        UIManager.instance.AddPanelStartAsync(UIPath.MessageBoxPanel, (GameObject go) =>
        {
            GameUtils.GetComponentInChildrenByName<UILabel>(go, "TextLabel").text = text;
        });
    }
}

/// <summary>
/// One tooltip label over the panels.
/// </summary>
public class TooltipsManager : SingletonMonoBehaviour<TooltipsManager>
{
    UILabel label;

    protected override void Awake()
    {
        base.Awake();
        label = new GameObject("Tooltip").AddComponent<UILabel>();
        label.transform.parent = UIManager.instance.transform;
        // The tooltip starts hidden until Show.
        Hide();
    }

    public void Show(string text)
    {
        label.text = text;
        label.gameObject.SetActive(true);
    }

    /// <summary>
    /// Puts the label at the target's world position; the pivot decides which point of the label
    /// sits there.
    /// </summary>
    public void AutoPosition(Transform target, UIWidget.Pivot pivot)
    {
        label.transform.position = target.position;
        label.pivot = pivot;
    }

    public void Hide()
    {
        label.gameObject.SetActive(false);
    }
}
