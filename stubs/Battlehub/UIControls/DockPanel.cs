// Stand-in for Battlehub's dock panels (Battlehub.UIControls.DockPanels): a dock panel that keeps the regions and content it is given; no layout or drawing.
using System.Collections.Generic;
using UnityEngine;

namespace Battlehub.UIControls.DockPanels
{
    public enum RegionSplitType
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }

    public partial class DockPanel : MonoBehaviour
    {
        public Region RootRegion { get; } = new Region();
    }

    public partial class Region
    {
        public readonly List<Tab> Tabs = new List<Tab>();
        public readonly List<Region> Children = new List<Region>();
        public RegionSplitType SplitType { get; private set; }
        public float FlexibleSize { get; private set; } = 1f;

        // None adds a tab to this region; a side splits off a child region of the given size ratio on that side.
        public void Add(Sprite icon, string header, Transform content, bool isFree = false, RegionSplitType splitType = RegionSplitType.None,
            float flexibleSize = 0.3f, bool canDrag = true, bool canClose = true, bool canMaximize = true)
        {
            var tab = new Tab { Icon = icon, Header = header, Content = content };
            if (splitType == RegionSplitType.None)
            {
                Tabs.Add(tab);
                return;
            }
            var region = new Region { SplitType = splitType, FlexibleSize = flexibleSize };
            region.Tabs.Add(tab);
            Children.Add(region);
        }
    }

    public partial class Tab
    {
        public Sprite Icon;
        public string Header;
        public Transform Content;
    }
}
