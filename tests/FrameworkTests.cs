/*
 * Covers purchase-driven unlocking, the popup lifecycle, drag hover messages and snap-back, locked
 * tools that raise the purchase popup, and the layer that blocks input. Each test sets static
 * product ids or builds a small scene through Load, then moves time and the pointer through Engine
 * and checks the order and result of the calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FrameworkTests : Scene
{
    [Fact]
    public void LevelsStayLockedUntilPaidAndBuyingThemOpensTheWholeMap()
    {
        UnlockManager u = UnlockManager.instance;
        // With these ids set and nothing paid, neither unlock query passes; once the full id is
        // marked paid, both do.
        UnlockManager.all_level = "levels";
        UnlockManager.full_version = "full";
        Assert.False(u.GetUnlockAllLevels());
        PluginManager.Instance.MarkPaid("full");
        Assert.True(u.GetUnlockAllLevels() && u.GetUnlockAllContent());
        int unlocked = 0;
        Messenger.AddListener("event_unlock_level", () => unlocked++);
        // Buying Full_Level opens the map up to level 6 and raises event_unlock_level once.
        u.OnPurchased(IapPopUp.IapShopType.Full_Level);
        Assert.Equal(6, u.GetUnlockMapLevel());
        Assert.Equal(1, unlocked);
    }

    class RecordingPopup : BasePopUp
    {
        public List<string> calls = new List<string>();
        public BaseView view;
        /// <summary>
        /// Handing the view to checkViewLoaded before base.Start makes the popup wait: no hook runs
        /// until view.StartPreLoad.
        /// </summary>
        protected override System.Collections.IEnumerator Start() { checkViewLoaded = view; return base.Start(); }
        protected override void OnStart() { calls.Add("start"); }
        protected override void OnShow() { calls.Add("show"); }
        protected override void OnClose() { calls.Add("close"); }
    }

    [Fact]
    public void PopupWaitsForItsViewThenStartsShowsAndClosesInOrder()
    {
        var prefab = new GameObject("Rec");
        prefab.AddComponent<RecordingPopup>();
        Engine.AddResource("Rec", prefab);
        BaseView view = null;
        Load("S", () => view = new GameObject("View").AddComponent<BaseView>());
        RecordingPopup popup = BasePopUp.Show<RecordingPopup>("Rec");
        popup.view = view;
        popup.onCloseEvent.AddListener(() => popup.calls.Add("event"));
        Engine.Run(1);
        Assert.Empty(popup.calls);
        view.StartPreLoad();
        Engine.Run(1);
        Assert.Equal(new[] { "start", "show" }, popup.calls);
        // Closing runs OnClose and then onCloseEvent within 0.35 s, but the object is destroyed
        // only later, by 0.95 s in total.
        popup.Close();
        Engine.Run(0.35f);
        Assert.Equal(new[] { "start", "show", "close", "event" }, popup.calls);
        Assert.True(popup != null);
        Engine.Run(0.6f);
        Assert.True(popup == null);
    }

    class HoverReceiver : MonoBehaviour
    {
        public List<string> calls = new List<string>();
        /// <summary>
        /// Private hooks reached by name through onHoverMethodName and onHoverOutMethodName; the
        /// hover one gets the colliders hit.
        /// </summary>
        void OnToolHover(Collider2D[] hits) { calls.Add("hover " + hits[0].name); }
        void OnToolHoverOut() { calls.Add("out"); }
    }

    [Fact]
    public void DragSendsHoverWithTheCollidersAndReturnsWhereItBegan()
    {
        UGUIDrag drag = null;
        HoverReceiver receiver = null;
        Load("S", () =>
        {
            Box("Target", null, 2, 0);
            drag = Ui<UGUIDrag>("Tool", Canvas(), -200, 0);
            receiver = drag.gameObject.AddComponent<HoverReceiver>();
            drag.sendHoverEvent = true;
            drag.onHoverMethodName = "OnToolHover";
            drag.onHoverOutMethodName = "OnToolHoverOut";
        });
        int over = 0;
        drag.OnTweenOverAction += d => over++;
        Drag(new Vector3(-2, 0), new Vector3(2, 0), 4, hold: true);
        Assert.Equal("hover Target", receiver.calls.Last());
        // Releasing off the target at (2, 2) sends the hover-out call, and within a further 0.6 s
        // the tool is back at its start with OnTweenOverAction fired once.
        Engine.PointerMove(ScreenOf(new Vector3(2, 2)));
        Engine.PointerUp(ScreenOf(new Vector3(2, 2)));
        Engine.Run(0.1f);
        Assert.Equal("out", receiver.calls.Last());
        Engine.Run(0.6f);
        Assert.Equal(new Vector3(-2, 0), drag.transform.position);
        Assert.Equal(1, over);
        // With backDuring at 0, BackPosition finishes at once and fires OnTweenOverAction again
        // without running frames.
        drag.backDuring = 0;
        drag.BackPosition();
        Assert.Equal(2, over);
    }

    [Fact]
    public void LockedToolRefusesDragsUntilTheLevelsAreBought()
    {
        UnlockManager.all_level = "levels";
        CollisionTriggerTool tool = null;
        Load("S", () =>
        {
            Ui<UGUIDrag>("Tool", Canvas(), -200, 0);
            Box("Target", null, 2, 0);
            tool = GameObject.Find("Tool").AddComponent<CollisionTriggerTool>();
            tool.colliders = new Collider2D[0];
            tool.iapShopType = IapPopUp.IapShopType.Full_Level;
        });
        // While the levels id is unpaid the drag leaves the tool in place and raises IapPopUp;
        // tapping Buy just closes it and the tool stays locked.
        Drag(new Vector3(-2, 0), new Vector3(0, 0));
        Assert.Equal(new Vector3(-2, 0), tool.transform.position);
        Assert.True(IapPopUp.Instance != null);
        Tap(IapPopUp.Instance.transform.Find("Buy").position);
        Engine.Run(0.5f);
        Assert.True(IapPopUp.Instance == null);
        Drag(new Vector3(-2, 0), new Vector3(0, 0), hold: true);
        Assert.Equal(new Vector3(-2, 0), tool.transform.position);
        Engine.PointerUp(ScreenOf(Vector3.zero));
        // Marking the id paid is not enough alone: a small drag raises the popup again, and only
        // buying through it sets map level 6 and lets the tool move.
        PluginManager.Instance.MarkPaid("levels");
        Drag(new Vector3(-2, 0), new Vector3(-2.5f, 0), 1);
        Engine.Run(0.5f);
        Tap(IapPopUp.Instance.transform.Find("Buy").position);
        Engine.Run(0.5f);
        Assert.Equal(6, UnlockManager.instance.GetUnlockMapLevel());
        Drag(new Vector3(-2, 0), new Vector3(0, 0), hold: true);
        Assert.Equal(new Vector3(0, 0), tool.transform.position);
    }

    [Fact]
    public void BlockLayerSwallowsTapsUntilRemoved()
    {
        int clicks = 0;
        Load("S", () => Ui<Button>("Button", Canvas()).onClick.AddListener(() => clicks++));
        // Removes any earlier layer first; after Show taps reach no button, and Remove(0.5f) lets
        // them through once 0.6 s have run.
        BlockLayer.Remove();
        BlockLayer.Show();
        Tap(Vector3.zero);
        Assert.Equal(0, clicks);
        BlockLayer.Remove(0.5f);
        Engine.Run(0.6f);
        Tap(Vector3.zero);
        Assert.Equal(1, clicks);
    }
}
