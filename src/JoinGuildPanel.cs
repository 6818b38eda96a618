/*
 * Shows a scrolling list of guilds with search, create, join, auto-apply and contact-leader
 * buttons, and forwards those presses to static events so an outside listener does the actual
 * work. The wrapped list reuses a small set of row objects. OnGuildItem binds a row to a data
 * index and raises Action_ShowGuildItem, and the listener answers by calling SetGuildItem with
 * that index's text. m_GuildItems maps each row object to its cached widgets, and
 * m_GuildItemIndexs maps a data index to the row now showing it. m_SelectedIndex stores a data
 * index rather than a row, so the highlight follows the data as rows are recycled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JoinGuildPanel : BaseDialogPanel
{
    /// <summary>
    /// Caches one row's widgets, the data index the row currently shows, and its starting
    /// background sprite, so the row's children are looked up only once.
    /// </summary>
    private class GuildItem
    {
        public UISprite rootBG;
        public UILabel rank;
        public UILabel id;
        public UILabel name;
        public UILabel level;
        public UILabel memberCount;
        public UILabel leader;
        public int index;
        /// <summary>
        /// Taken from the row's sprite when the row is first initialised, so clearing a highlight
        /// can put the row's own background back.
        /// </summary>
        public string originalBG;

        public int userData;
    }

    public UIWrapContentEx m_GuildList;
    public GameObject m_Exit;
    public GameObject m_Search;
    public GameObject m_Create;
    public GameObject m_ConnectLeader;
    public GameObject m_AutoApply;
    public GameObject m_Join;
    public UILabel m_Input;
    public UILabel m_DeclTag;
    public UILabel m_DescTag;
    /// <summary>
    /// A data index, with -1 meaning nothing is selected.
    /// </summary>
    private int m_SelectedIndex = -1;
    private Dictionary<GameObject, GuildItem> m_GuildItems = new Dictionary<GameObject, GuildItem>();
    private Dictionary<int, GameObject> m_GuildItemIndexs = new Dictionary<int, GameObject>();

	public static event Action Action_Exit;
    public static event Action<string> Action_Search;
    public static event Action<Vector3> Action_BeginInputSearch;
    public static event Action Action_Create;
    public static event Action Action_JoinSelectGuild;
    public static event Action Action_AutoJoin;
    public static event Action Action_ConnectLeader;
    public static event Action<int, int> Action_ShowGuildItem;
    public static event Action<int> Action_SelectGuild;
    public static event Action Action_DragGuildListFinished;

    public void InitWidgets()
    {
        // Several buttons below append handlers with +=, so without this guard a second call would
        // register them again and each press would raise its event twice.
        if (m_Inited) return;
        UIEventListener.Get(m_Exit).onClick = ExitPanel;
        UIEventListener.Get(m_Search).onClick = (GameObject go) => { Action_Search(m_Input.text); };
        UIEventListener.Get(m_Input.gameObject).onClick = (GameObject go) => 
        {
            // Converts the input field's world position into this panel's local space before
            // passing it to Action_BeginInputSearch.
            var pos = transform.InverseTransformPoint(go.transform.position);
            Action_BeginInputSearch(pos);
        };
        UIEventListener.Get(m_Create).onClick += (GameObject go) => { Action_Create(); };
        UIEventListener.Get(m_AutoApply).onClick += (GameObject go) => { Action_AutoJoin(); };
        UIEventListener.Get(m_Join).onClick += (GameObject go) => { Action_JoinSelectGuild(); };
        UIEventListener.Get(m_ConnectLeader).onClick+= (GameObject go) => { Action_ConnectLeader(); };

        // The list calls OnGuildItem every time it binds a row object to a data index, including
        // when a row is recycled during scrolling.
        m_GuildList.onInitializeItem = OnGuildItem;
        m_GuildList.SetScrollViewDragFinish(() => { if (Action_DragGuildListFinished != null) Action_DragGuildListFinished(); });
        m_Inited = true;
    }

    private void ExitPanel(GameObject go)
    { 
        Action_Exit();
    }

    public void SetSearchID(string id)
    { 
        m_Input.text = id;
    }

    public void SetGuildSize(int iCount)
    {
        // Clears the selection before the list is rebuilt, so an index from the old content cannot
        // highlight a row in the new content.
        m_SelectedIndex = -1;
        m_GuildList.ResetContent(iCount);
    }

    private void ClickedGuildItem(GameObject go)
    {
        // Restores the previous selection's background only if that index is still mapped to a
        // row. A row that scrolled away gets its background set again in SetGuildItem when it is
        // rebound.
        if (m_GuildItemIndexs.ContainsKey(m_SelectedIndex) && m_GuildItems.ContainsKey(m_GuildItemIndexs[m_SelectedIndex]))
        {
            var item = m_GuildItems[m_GuildItemIndexs[m_SelectedIndex]];
            item.rootBG.spriteName = item.originalBG;
        }

        if (m_GuildItems.ContainsKey(go))
        {
            var item = m_GuildItems[go];
            // This is the highlight sprite, and SetGuildItem applies the same name to the selected
            // index.
            item.rootBG.spriteName = "bg_6_9";
            m_SelectedIndex = item.index;
            if (Action_SelectGuild != null)
            { 
                Action_SelectGuild(m_SelectedIndex);
            }
        }
    }

    private void InitGuildItem(GameObject go)
    {
        GuildItem item = new GuildItem();
        item.rootBG = go.transform.GetComponent<UISprite>();
        item.rank = go.transform.FindChild("rank").GetComponent<UILabel>();
        item.id = go.transform.FindChild("id").GetComponent<UILabel>();
        item.name = go.transform.FindChild("name").GetComponent<UILabel>();
        item.level = go.transform.FindChild("level").GetComponent<UILabel>();
        item.memberCount = go.transform.FindChild("count").GetComponent<UILabel>();
        item.leader = go.transform.FindChild("leader").GetComponent<UILabel>();
        item.originalBG = item.rootBG.spriteName;
        UIEventListener.Get(item.rootBG.gameObject).onClick += this.ClickedGuildItem;

        // Add throws on a duplicate key; OnGuildItem calls this only for rows not yet in the map.
        m_GuildItems.Add(go, item);
    }

    private void OnGuildItem(GameObject go, int realIndex, int rowIndex)
    {
        if (go == null) return;
        // Stays -1 for a row seen for the first time, and it is passed on as the previous index.
        int iPrevRealIndex = -1;

        if (!m_GuildItems.ContainsKey(go))
        {
            InitGuildItem(go);
        }
        else
        {
            iPrevRealIndex = m_GuildItems[go].index;
        }

        // The older index that pointed at this same object is removed, so late data for it is
        // dropped instead of overwriting the row now showing the new index.
        if (m_GuildItemIndexs.ContainsKey(iPrevRealIndex) && m_GuildItemIndexs[iPrevRealIndex] == go)
        {
            m_GuildItemIndexs.Remove(iPrevRealIndex);
        }
        // For example, if row R showed index 3 and is now bound to 13, entry 3 is removed, 13 maps
        // to R, R.index becomes 13, and the event receives (13, 3).
        m_GuildItemIndexs[realIndex] = go;
        m_GuildItems[go].index = realIndex;
        Action_ShowGuildItem(realIndex, iPrevRealIndex);
    }

    public void SetGuildItem(int iIndex, string rank, string id, string name, string level, string memberCount, string leader)
    {
        // Shows the rank one-based: "0" displays 1, "4" displays 5, and an empty string displays
        // 0. A non-numeric rank makes Convert.ToInt32 throw, because parsing happens before the
        // checks below.
        int iRank = 0;
        if (rank != string.Empty)
        {
            iRank = Convert.ToInt32( rank ) + 1;
        }

        // An index with no bound row, for example one already scrolled away, leaves the row
        // untouched.
        if (!m_GuildItemIndexs.ContainsKey(iIndex)) return;

        if (!m_GuildItems.ContainsKey(m_GuildItemIndexs[iIndex])) return;
        var item = m_GuildItems[m_GuildItemIndexs[iIndex]];

        item.rank.text = iRank.ToString();
        item.id.text = id;
        item.name.text = name;
        item.level.text = level;
        item.memberCount.text = memberCount;
        item.leader.text = leader;

        // The background is set again on every fill because a recycled row may still carry the
        // highlight of the index it showed before.
        if (m_SelectedIndex == iIndex)
        {
            item.rootBG.spriteName = "bg_6_9";
        }
        else
        { 
            item.rootBG.spriteName = item.originalBG;
        }
    }

    public void SetDescTag(string tag)
    { 
        m_DescTag.text = tag;
    }

    public void SetDeclTag(string tag)
    { 
        m_DeclTag.text = tag;
    }

    protected override void Awake()
    {
        base.Awake();
        InitWidgets();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
