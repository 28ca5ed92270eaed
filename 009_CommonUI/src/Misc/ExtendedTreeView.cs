/*
 * A plain TreeView subclass kept out of the Forms designer.
 */
using System.Windows.Forms;

namespace CommonUI.Misc
{
    [System.ComponentModel.DesignerCategory("")]
    public class ExtendedTreeView : TreeView
    {
    }
}
