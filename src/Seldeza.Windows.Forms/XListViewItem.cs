/*
 * List view item that carries its integer key in Tag. The ListData overload stores the whole
 * ListData object in Tag rather than an int, so code that reads Tag must know which constructor
 * made the item.
 */
using System.Windows.Forms;

namespace Seldeza.Windows.Forms
{
	public class XListViewItem : ListViewItem
	{
        public XListViewItem( int key, string text ) : base(text)
        { this.Tag = key; }

        public XListViewItem( int key, string text, bool isChecked ) : base(text)
        { this.Tag = key; Checked = isChecked; }

        public XListViewItem( int key, string text, System.Windows.Forms.ListViewGroup group ) : base(text, group)
        { this.Tag = key; }

        public XListViewItem( int key, string text, System.Windows.Forms.ListViewGroup group, bool isChecked ) : base(text, group)
        { this.Tag = key; Checked = isChecked;}

        public XListViewItem( ListData data, System.Windows.Forms.ListViewGroup group, bool isChecked ) : base(data.Text, group)
        { this.Tag = data; Checked = isChecked; }
	}
}
