/*
 * Fills WinForms combo boxes with ListData items built from the Definition enums and their texts,
 * and selects an item by its key. Every item is expected to be a ListData, because SelectItem
 * casts each entry while it searches.
 */
using System.Windows.Forms;
using Seldeza.XSystem;

namespace Seldeza.Windows.Forms
{
	public class XComboBox
	{
        public static void SelectItem( ComboBox cb, int key )
        { int nPos = 0;
          // foreach with an explicit ListData type casts each item, so an item of another type
          // throws InvalidCastException; when no key matches, the selection is left unchanged.
          foreach( ListData listData in cb.Items )
		  { if (listData.Key == key )
		    { cb.SelectedIndex = nPos;
			  return;
		    }
		    nPos++;
          }
        }

        public static void SetDropDownList( ComboBox cb )
        { cb.DropDownStyle = ComboBoxStyle.DropDownList; }

        /// <summary>
        /// Lists three of the WwwStatus values in this order and preselects the first.
        /// </summary>
        public static void FillWWW( ComboBox cb )
        { cb.Items.Clear();
		  cb.Items.Add( new ListData((int)Definition.WwwStatus.Oeffentlich, 
			                           Definition.GetWwwStatusText(Definition.WwwStatus.Oeffentlich)) );
		  cb.Items.Add( new ListData((int)Definition.WwwStatus.NichtOeffentlich, 
			                           Definition.GetWwwStatusText(Definition.WwwStatus.NichtOeffentlich)) );
		  cb.Items.Add( new ListData((int)Definition.WwwStatus.Vertraulich, 
			                           Definition.GetWwwStatusText(Definition.WwwStatus.Vertraulich)) );
		  cb.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds all four SessionNet entries, including None, whose text is empty; no item is
        /// selected here.
        /// </summary>
        public static void FillSessionNet( ComboBox cb )
        { cb.Items.Clear();
		  cb.Items.Add( new ListData((int)Definition.SessionNet.None, 
			                           Definition.SessionNetText(Definition.SessionNet.None)) );
		  cb.Items.Add( new ListData((int)Definition.SessionNet.Amtsinfo, 
			                           Definition.SessionNetText(Definition.SessionNet.Amtsinfo)) );
		  cb.Items.Add( new ListData((int)Definition.SessionNet.Buegerinfo, 
			                           Definition.SessionNetText(Definition.SessionNet.Buegerinfo)) );
		  cb.Items.Add( new ListData((int)Definition.SessionNet.Ratsinfo, 
			                           Definition.SessionNetText(Definition.SessionNet.Ratsinfo)) );
        }
	}
}
