/*
 * A side menu whose buttons open other game features. Most buttons go through a MenuBtnProxy that
 * Awake adds, and the rest call feature singletons directly. Each click handler does nothing while
 * the panel's inAnimation flag is set, and three handlers also check NoticProxy for a lock before
 * opening. Close and ForwardAnimation work with GuideProxy's current guide type: during certain
 * guides, closing is refused while the panel is animating, and finishing the forward animation
 * advances the guide.
 */
using UnityEngine;
using SDO;

public class LeftMenuPanel :BasePanel,IMenuBtnProxy
{
    public UIButton WelfareBtn;
    public UIButton BagBtn;
    public UIButton StoreBtn;
    public UIButton GuildBtn;
    public UIButton SettingBtn;
    public UIButton MyInfoBtn;
    public UIButton MailBtn;
    public UIButton GardenBtn;
    public UIButton MarriageBtn;
    public UIButton RaffleBtn;
    public UIButton RedPacketBtn;
    public UIButton RechargeActivityBtn;

    /// <summary>
    /// Created in Awake, which Unity runs before Start, so the click handlers registered in Start
    /// always find it set.
    /// </summary>
    MenuBtnProxy proxy;

    protected override void Awake()
    {
        base.Awake();
        // Adds a new MenuBtnProxy component to this object each time Awake runs.
        proxy = this.gameObject.AddComponent<MenuBtnProxy>();
    }
    private void Start()
    {
        // Each button field is optional, and a field left unassigned gets no handler.
        // EventDelegate.Set replaces whatever delegates were already on the button's onClick list
        // instead of adding to them.
        if (MyInfoBtn != null)
        {
            EventDelegate.Set(MyInfoBtn.onClick, () =>
            {
                // inAnimation comes from BasePanel, and clicks that arrive while it is set are
                // dropped rather than queued.
                if (!inAnimation)
                {
                    proxy.OpenMyInfo();
                }
            });
        }

        if (WelfareBtn != null)
        {
            EventDelegate.Set(WelfareBtn.onClick, () =>
            {
                if (!inAnimation)
                {
                    proxy.OpenWelfare();
                }
            });
        } 

        if (BagBtn != null)
        {
            EventDelegate.Set(BagBtn.onClick, () =>
            {
                if (!inAnimation)
                {


                    proxy.OpenBag();
                }
            });
        }

        if (StoreBtn != null)
        {
            EventDelegate.Set(StoreBtn.onClick, () =>
            {
                if (!inAnimation)
                {
                    proxy.OpenStore();
                }
            });
        }

        if (GuildBtn != null)
        {
            EventDelegate.Set(GuildBtn.onClick, () =>
            {
                if (!inAnimation)
                {

                    proxy.OpenGuild();
                }
            });
        }

        if (SettingBtn != null)
        {
            EventDelegate.Set(SettingBtn.onClick, () =>
            {
                if (!inAnimation)
                {
                    proxy.OpenSetting();
                }
            });
        }

        if (MailBtn != null)
        {
            EventDelegate.Set(MailBtn.onClick, () =>
            {
                if (!inAnimation)
                {

                    proxy.OpenMail();
                }
            });
        }

        if (GardenBtn != null)
        {
            EventDelegate.Set(GardenBtn.onClick, () =>
            {
                if (!inAnimation)
                {
                    // Garden, marriage and the three handlers below bypass the proxy and call
                    // their features' singletons or static methods directly.
                    Singleton<GardenProxy>.instance.ShowGardenPanel(false);
                }
            });
        }

        if (MarriageBtn != null)
        {
            EventDelegate.Set(MarriageBtn.onClick, () =>
            {
                if (!inAnimation )
                {
                    FateProxy.ShowFatePanel();
                }
            });
        }

        if (RaffleBtn != null)
        {
            EventDelegate.Set(RaffleBtn.onClick, () =>
            {
                // The panel opens only when IsUnLockShowMessage returns false for this lock index,
                // and the red packet and achievement buttons follow the same rule.
                if (!inAnimation && !Singleton<NoticProxy>.instance.IsUnLockShowMessage(LockIndex.tujian))
                {
                    Singleton<PokedexMainProxy>.instance.showPokedexMainPanel();
                }
            });
        }
        if (RedPacketBtn != null)
        {
            EventDelegate.Set(RedPacketBtn.onClick, () =>
            {
                if (!inAnimation && !Singleton<NoticProxy>.instance.IsUnLockShowMessage(LockIndex.hongbao))
                {
                    Singleton<RedPacketProxy>.instance.ShowRedPacketPanel();
                }
            });
        }
        if (RechargeActivityBtn != null)
        {
            EventDelegate.Set(RechargeActivityBtn.onClick, () =>
            {
                if (!inAnimation && !Singleton<NoticProxy>.instance.IsUnLockShowMessage(LockIndex.chengjiu))
                {
                    // The achievement request is a coroutine, and it is started on the shared
                    // CoroutineProvider rather than on this panel, so disabling this panel does
                    // not stop it.
                    SingletonMonoBehaviour<CoroutineProvider>.instance.StartCoroutine(Singleton<AchievementProxy>.instance.AchievementInfoReq(SingletonMonoBehaviour<RoleManager>.instance.RoleId));
                }
            });
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }
    private void Update()
    {
    }

    public void SetUnReadMessage(int count)
    { 
    }


    public override void Close()
    {
        // During CompositeGuide or AvatarLevelUpGuide, a close that arrives mid-animation is
        // ignored.
        if (inAnimation)
        {
            if (Singleton<GuideProxy>.instance.curType == GuideType.CompositeGuide
                || Singleton<GuideProxy>.instance.curType == GuideType.AvatarLevelUpGuide)
            {
                return;
            }
        }
		// These five guide types block the close only while the menu is animating, as above.
		if (inAnimation && (Singleton<GuideProxy>.instance.curType == GuideType.AddPlayerInfo
			|| Singleton<GuideProxy>.instance.curType == GuideType.GameGoGuide
			|| Singleton<GuideProxy>.instance.curType == GuideType.GameSetGuide
			|| Singleton<GuideProxy>.instance.curType == GuideType.InfoTabelGuide
			|| Singleton<GuideProxy>.instance.curType == GuideType.GetLover))
		{
			return;
		}
        // Reached when the panel is not animating or no listed guide type is active.
        base.Close();
    }

    protected override void ForwardAnimation()
    {
        base.ForwardAnimation();
        // Looks up a LeftMenuPanel on this same object and stops early if there is none.
        LeftMenuPanel panel = transform.GetComponent<LeftMenuPanel>();
        if (panel == null)
        {
            return;
        }
        // The two guide types here only call Next. The five types below first increment the
        // guide's step, so a step of 3 becomes 4 before Next runs.
        if (Singleton<GuideProxy>.instance.curType == GuideType.CompositeGuide 
	        || Singleton<GuideProxy>.instance.curType == GuideType.AvatarLevelUpGuide)
        {
            Singleton<GuideProxy>.instance.Next();
        }
		else if (Singleton<GuideProxy>.instance.curType == GuideType.AddPlayerInfo
			|| Singleton<GuideProxy>.instance.curType == GuideType.GameGoGuide
			|| Singleton<GuideProxy>.instance.curType == GuideType.GameSetGuide
			|| Singleton<GuideProxy>.instance.curType == GuideType.InfoTabelGuide
			|| Singleton<GuideProxy>.instance.curType == GuideType.GetLover)
		{
			Singleton<GuideProxy>.instance.step++;
			Singleton<GuideProxy>.instance.Next();
		}
    }
}
