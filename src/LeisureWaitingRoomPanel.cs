/*
 * Drives the leisure waiting room screen, which shows the room's name and id, a wrapped list of
 * players, joystick movement, seat and mount buttons, and a reward progress bar. Two proxy
 * components added in Awake do the work: LeisureWaitingRoomProxy handles room actions such as
 * modifying, kicking and exiting, and LeisureRoom3DProxy moves the player's own avatar. The player
 * list is redrawn lazily: SetDetail sets playerChanged, the next Update rebuilds the list from
 * WaitingRoomManager's room player count, and each row reads its player from that same list by
 * index. A leisure asset notice refills the bar, restarts its timer, and shows each asset gain one
 * second apart. ExitRoom is requested once, by whichever of Close or OnDestroy runs first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class LeisureWaitingRoomPanel : BaseDialogPanel,IRoom3DProxy,IWaitingRoomProxy
{
    LeisureWaitingRoomProxy proxy;
    LeisureRoom3DProxy room3DProxy;

    public UILabel RoomNameLabel;
    public UILabel RoomIndexLabel;
    public UIButton modifyBtn;
    public UIWrapContentEx playerWrap;
    public UIButton InvitationBtn;
    public UIButton InvitationMountBtn;
    public UIButton LevelBtn; 
    public UISlider buffProgressBar;
    public UIButton LittleMapBtn;
    public Transform tipParent;
    public UILabel expLabel;
    public UILabel gcoinLabel;

    RoomInfo mRoominfo;
    public JoyStickEx joyStick;

    /// <summary>
    /// Read from Time.realtimeSinceStartup, so the bar's timing ignores Time.timeScale.
    /// </summary>
    float StartTime;

    /// <summary>
    /// Set by whichever of Close or OnDestroy runs first, so ExitRoom is sent only once.
    /// </summary>
    bool m_exited;

    protected override void Awake()
    {
        // Both proxies are created before the handlers below refer to their methods;
        // EventDelegate.Add on room3DProxy.InvitationBtnHandler needs the proxy to exist already.
        proxy = this.gameObject.AddComponent<LeisureWaitingRoomProxy>();
        room3DProxy = this.gameObject.AddComponent<LeisureRoom3DProxy>();
        base.Awake();
        playerWrap.onInitializeItem += PlayerWrapRenderHandler;
        // Starts the list empty, and the first Update fills it because playerChanged starts as
        // true.
        playerWrap.ResetContent(0); 

        // Both invitation buttons share one handler, and SitDown decides which of the two is
        // visible.
        EventDelegate.Add(InvitationBtn.onClick, room3DProxy.InvitationBtnHandler);
        EventDelegate.Add(InvitationMountBtn.onClick, room3DProxy.InvitationBtnHandler);

        EventDelegate.Add(LevelBtn.onClick, LevelBtnHandler);

        joyStick.OnMoveAction += OnMoveAction;
        joyStick.OnStopAction += OnMoveStop;
        EventDelegate.Add(modifyBtn.onClick, proxy.OpenModifyRoomInfoHandler);

        UIEventListener.Get(buffProgressBar.gameObject).onTooltip += BuffTipsHandler;

        EventDelegate.Add(LittleMapBtn.onClick, () =>
            {
                SingletonBehaviour<UIManager>.instance.AddPanelAsync(UIPath.LeisureMapPanel);
            });
        // The little-map button stays visible only when the room's waiting scene id equals 502.
        if (SingletonMonoBehaviour<WaitingRoomManager>.instance.roomInfo.waitingRoomSceneId != 502)
        {
            Utility.Hide(LittleMapBtn.gameObject);
        }
        // Sets the starting button visibility from the 3D proxy's seat and mount state.
        SitDown(false);
    }

    void BuffTipsHandler(GameObject go, bool show)
    {
        if (show)
        {
            SingletonMonoBehaviour<TooltipsManager>.instance.Show(Singleton<StringTableReader>.instance.GetItem("Leisure_BufferTips"));
            SingletonMonoBehaviour<TooltipsManager>.instance.AutoPosition(buffProgressBar.transform, UIWidget.Pivot.TopLeft);
        }
        else
        {
            SingletonMonoBehaviour<TooltipsManager>.instance.Hide();
        }
    }

    void Start()
    {
        // The bar's minute starts counting here, so it begins empty when the panel starts.
        StartTime = Time.realtimeSinceStartup;
        StartCoroutine(SetBufferProgressBarValue());
    }

    void PDBUpdateRoleAssetNoti(SDO.PDBUpdateRoleAssetNoti noti)
    {
        // Updates from any other source are ignored.
        if (noti.source == SDO.SourceType.Leisure)
        {
            // Shows the bar full and plays its effect, then restarts the timer. On its next frame
            // SetBufferProgressBarValue replaces the full value with one close to 0.
            buffProgressBar.value = 1;
            EffectTrigger effectPlayer = buffProgressBar.GetComponent<EffectTrigger>();
            if (effectPlayer != null)
            {
                effectPlayer.Play();
            }
            StartTime = Time.realtimeSinceStartup;

            var values = new List<int>();
            // Loops over arrOldAsset and indexes arrNewAsset at the same positions, so both lists
            // must be at least that long. For example, old 100 and new 150 give a gain of 50.
            for (int i = 0; i < noti.arrOldAsset.Count; i++)
            {
                int value = noti.arrNewAsset[i] - noti.arrOldAsset[i];
                values.Add(value);
            }
           
            // The gains list lines up with arrAssetType by index, since ShowAssetTips reads
            // values[i] for assetTypes[i].
            StartCoroutine(ShowAssetTips(noti.arrAssetType, values));
        }
    }

    IEnumerator ShowAssetTips(List<SDO.AssetType> assetTypes, List<int> values)
    {
        // Shows one asset per second. Types other than GCOIN and EXP show no label but still take
        // their one-second wait.
        for (int i = 0; i < assetTypes.Count; i++)
        {
            UILabel label = null;
            SDO.AssetType assetType = assetTypes[i];
            int value = values[i];
            string assetStr = string.Empty;
            switch (assetType)
            { 
                case SDO.AssetType.GCOIN:
                    label = gcoinLabel;
                    // The string table entry is used as a format string, with the gain in place of
                    // {0}.
                    assetStr = string.Format(Singleton<StringTableReader>.instance.GetItem("add_coin"), value);
                    break;
                case SDO.AssetType.EXP:
                    label = expLabel;
                    assetStr = string.Format("exp+{0}", value);
                    break;
                default: break;
            }

            if (label != null)
            {
                label.text = assetStr;
                UIPlayTween playTween = label.GetComponent<UIPlayTween>();
                if (playTween != null)
                {
                    playTween.Play(true);
                }
            }
            // The wait also follows the last entry, so the coroutine ends one second after the
            // final label.
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// The bar fills over 60 seconds from StartTime; for example, 30 s gives 0.5. After a full
    /// minute with no reward arriving, it holds full until the next reward notice resets it.
    /// </summary>
    IEnumerator SetBufferProgressBarValue()
    {
        while (true)
        {
            yield return null;
            var progress = (Time.realtimeSinceStartup - StartTime) / 60f;
            
            // Clamps the value to 0 through 1. For example, 90 seconds gives 1.5, which is held at
            // 1.
            if (progress <= 0)
            {
                progress = 0;
            }
            //一分钟满经验条
            if (progress >= 1)
            {
                progress = 1;
            }
            buffProgressBar.value = progress;
        }
    }

    void PlayerWrapRenderHandler(GameObject go, int realIndex, int rowIndex)
    {
        // Rows whose realIndex is at or past the player count get null and are hidden, which
        // covers slots left over after a player leaves.
        var playerList = SingletonMonoBehaviour<WaitingRoomManager>.instance.roomInfo.nRoomPlayers;
        if (playerList.Count > realIndex)
        {
            PlayerWrapRenderHandler(go, playerList[realIndex]);
        }
        else
        {
            PlayerWrapRenderHandler(go,null);
        }
    }

    void PlayerWrapRenderHandler(GameObject go, RoleRoomDetail detail)
    {
        if (detail != null)
        {
            Utility.Show(go, true);
            MyItemBufferList itemBufferList = go.GetComponentInChildren<MyItemBufferList>();
            if (itemBufferList != null)
            {
                itemBufferList.RoleId = detail.generalInfo.nRoleID;
                // Gives the buffer list this panel's tip container so its tips appear under the
                // panel.
                itemBufferList.tipParent = tipParent;          
            }

            var nameLabel = GameUtils.GetComponentInChildrenByName<UILabel>(go, "NameLabel");
            nameLabel.text = detail.player.Nick;

            var levelLabel = GameUtils.GetComponentInChildrenByName<UILabel>(go, "LevelLabel");
            levelLabel.text = detail.player.LevelString;

            var photoIcon = GameUtils.GetComponentInChildrenByName<UITexture>(go, "PhotoIcon");
            NGUIUtil.SetRolePhotoIcon(photoIcon, detail.player.RoleID);
            UIEventListener.Get(photoIcon.gameObject).onClick = RoleClickHandler;
            // Stores the player's detail on the icon, so RoleClickHandler can recover the player
            // without another index lookup. The kick button below does the same.
            UserData.Get(photoIcon.gameObject).obj = detail;

            var stateLabel = GameUtils.GetComponentInChildrenByName<UILabel>(go, "StateLabel");
            if (stateLabel != null)
            {
                var storage = stateLabel.GetComponent<ColorStorage>();
                // The host label wins over the ready state. Colors 0, 1 and 2 of the label's
                // ColorStorage are used for host, ready and any other state.
                if (detail.isHost)
                {
                    stateLabel.color = storage.colors[0];
                    stateLabel.text = Singleton<StringTableReader>.instance.GetItem("room_host");
                }
                else if (detail.generalInfo.playerRoomState == SDO.PlayerRoomState.READY)
                {
                    stateLabel.color = storage.colors[1];
                    stateLabel.text = Singleton<StringTableReader>.instance.GetItem("ready");
                }
                else
                {
                    stateLabel.color = storage.colors[2];
                    stateLabel.text = Singleton<StringTableReader>.instance.GetItem("busy");
                }
            }

            var kickPlayerBtn = GameUtils.GetComponentInChildrenByName<UIButton>(go, "KickPlayerBtn");
            // mRoominfo is set only by the four-argument SetRoomInfo. Until then, the kick button
            // and team background keep whatever state the row already had.
            if (mRoominfo != null)
            {
                // Only the host sees a kick button, and never on the host's own row.
                if (mRoominfo.isHost && detail.generalInfo.nRoleID != SingletonMonoBehaviour<RoleManager>.instance.RoleId)
                {
                    Utility.Show(kickPlayerBtn.gameObject, true);
                    UIEventListener.Get(kickPlayerBtn.gameObject).onClick = KickPlayerHandler;
                    UserData.Get(kickPlayerBtn.gameObject).obj = detail;
                }
                else
                {
                    Utility.Hide(kickPlayerBtn.gameObject);
                    // The handler is cleared so that a recycled row that hides its button cannot
                    // still kick the player it showed before.
                    UIEventListener.Get(kickPlayerBtn.gameObject).onClick = null;
                }

                UISprite teamBg = GameUtils.GetComponentInChildrenByName<UISprite>(go, "teamBg");
                if (teamBg != null)
                {
                    if (mRoominfo.HasTeam)
                    {
                        Utility.Show(teamBg.gameObject,true);
                        // In team rooms, RED gets "red_bg" and every other team value gets
                        // "blue_bg".
                        if (detail.generalInfo.team == SDO.Team.RED)
                        {
                            teamBg.spriteName = "red_bg";
                        }
                        else
                        {
                            teamBg.spriteName = "blue_bg";
                        }
                    }
                    else
                    {
                        Utility.Hide(teamBg.gameObject);
                    }
                }
            }
        }
        else
        {
            Utility.Hide(go);
        }
    }

    void KickPlayerHandler(GameObject go)
    {
        // Casts back the RoleRoomDetail that PlayerWrapRenderHandler stored on this button.
        var detail = (RoleRoomDetail)UserData.Get(go).obj;
        proxy.KickPlayer(detail.generalInfo.nRoleID);
    }

    void RoleClickHandler(GameObject go)
    {
        var detail = (RoleRoomDetail)UserData.Get(go).obj;
		SingletonMonoBehaviour<RoleManager>.instance.ShowRoomSimplePlayerInfo(detail.player.RoleID);
    }

    void OnMoveAction(Vector3 dir)
    {
        room3DProxy.MyRoleMove(dir);
    }

    void OnMoveStop()
    {
        room3DProxy.MyRoleStop();
    }

    public override void Close()
    {
        // Close does not call base.Close. It only asks the proxy to exit the room, and only the
        // first time.
        if (!m_exited)
        {
            m_exited = true;
            proxy.ExitRoom();
        }
    }

    protected override void OnDestroy() 
    {
        if (!m_exited)
        {
            m_exited = true;
            proxy.ExitRoom();
        }
    }

    public void SetRoomInfo(RoomInfo roomInfo, SongInfo song, string sceneName, string sceneIcon)
    {
        // Stores the room for the host and team checks made while rendering rows.
        mRoominfo = roomInfo;
        SetRoomInfo(roomInfo);
    }

    public void SetRoomInfo(RoomInfo roomInfo)
    {
        // The room id text is formatted by WaitingRoomManager.
        RoomIndexLabel.text = WaitingRoomManager.GetRoomIdString(roomInfo.nRoomId);
        RoomNameLabel.text = roomInfo.nRoomName;
    }

    bool playerChanged = true;
    public void SetDetail(long roleId, RoleRoomDetail detail)
    {
        // Only marks the list dirty; rows read player data from WaitingRoomManager, not from these
        // arguments.
        playerChanged = true;
    }

    public void SetReadyState(long roleId, bool ready)
    {
    }

    public void SetReadyState(bool ready)
    {
    }

    public void SetStartState(bool start)
    {
    }
    public void StartGame(bool state)
    {
    }

    public void SetChanged()
    {
    }
    
    void LevelBtnHandler()
    {
        room3DProxy.MyRoleLevel();
    }

    void Update()
    {
        if (playerChanged)
        {
            // Resizes the list to the current player count at most once per frame, however many
            // SetDetail calls arrived in between.
            playerWrap.ResetContent(SingletonMonoBehaviour<WaitingRoomManager>.instance.roomInfo.nRoomPlayers.Count,false);
            playerChanged = false;
        }
    }

    public void SitDown(bool sit)
    {
        // The checks run in order, so being on a seat wins over being on one's own mount, which
        // wins over riding another player's mount. When none applies, all three buttons are
        // hidden.
        if (room3DProxy.MyPlayerOnSeat)
        {
            Utility.Show(InvitationBtn.gameObject,true);
            Utility.Show(LevelBtn.gameObject,true);
            Utility.Hide(this.InvitationMountBtn.gameObject);
        }
        else if (room3DProxy.MyPlayerOnSelfMount)
        {
            Utility.Show(InvitationMountBtn.gameObject,true);
            Utility.Hide(InvitationBtn.gameObject);
            Utility.Hide(LevelBtn.gameObject);
        }
        else if (room3DProxy.MyPlayerOnOtherMount)
        {
            Utility.Show(LevelBtn.gameObject,true);
            Utility.Hide(InvitationBtn.gameObject);
            Utility.Hide(InvitationMountBtn.gameObject);
        }
        else
        {
            Utility.Hide(LevelBtn.gameObject);
            Utility.Hide(InvitationBtn.gameObject);
            Utility.Hide(InvitationMountBtn.gameObject);
        }

        // Repositions the buttons' shared grid, if there is one, so the visible buttons close up
        // the gaps left by hidden ones.
        var parentGrid = this.InvitationBtn.transform.parent.GetComponent<UIGrid>();
        if (parentGrid != null)
        parentGrid.Reposition();
    }
}
