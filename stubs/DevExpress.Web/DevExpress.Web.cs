// Stand-in for the commercial DevExpress web controls: the members the portal calls, on ASP.NET's own controls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace DevExpress.Web {
    public class TextSettings {
        public string Text, AllPagesText, GroupPanel, EmptyDataRow;
    }

    public class GridPagerSettings {
        public TextSettings Summary = new TextSettings(), AllButton = new TextSettings(), NextPageButton = new TextSettings(), PrevPageButton = new TextSettings();
    }

    public class ASPxGridView : GridView {
        public GridPagerSettings SettingsPager = new GridPagerSettings();
        public TextSettings SettingsText = new TextSettings(), SettingsLoadingPanel = new TextSettings();
    }

    public class GridViewDataTextColumn : BoundField {
        public string Name { get; set; }
        public string Caption { get => HeaderText; set => HeaderText = value; }
    }

    public class GridViewDataDateColumn : GridViewDataTextColumn { }

    public class ASPxButton : Button { }
}

namespace DevExpress.Web.ASPxTreeList {
    public class TreeListNode {
        public object DataItem;
    }

    // The nodes are the items, in the order of the DataSource that the page sets on every request.
    public class ASPxTreeList : CheckBoxList {
        public List<TreeListNode> GetSelectedNodes() => Items.Cast<ListItem>()
            .Select((item, i) => new TreeListNode { DataItem = item.Selected ? ((IList)DataSource)[i] : null })
            .Where(node => node.DataItem != null).ToList();
    }
}
