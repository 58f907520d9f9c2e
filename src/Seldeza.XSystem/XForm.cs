/*
 * Form that takes its bounds and window state from FormLayoutData in SetLayoutData and, when
 * closed, passes its current layout to the handler given there. The handler is stored even when
 * layoutData is null, so a form without saved data still reports its layout on closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Seldeza.XSystem
{
	/// <summary>
	/// Formular, das seine Position und Größe aus FormLayoutData übernimmt
	/// und beim Schließen die aktuelle Lage an den Handler übergibt.
	/// </summary>
	public class XForm : Form
	{
		private EventHandler<FormLayoutData> _layoutSaving;

		public void SetLayoutData( FormLayoutData layoutData, EventHandler<FormLayoutData> layoutSaving )
		{ _layoutSaving = layoutSaving;
		  if ( layoutData == null )
		  { return; }
		  // A zero or negative width or height keeps the form's default bounds.
		  if ( 0 < layoutData.Width && 0 < layoutData.Height )
		  { Bounds = new Rectangle( layoutData.Left, layoutData.Top, layoutData.Width, layoutData.Height ); }
		  // A saved minimized state is ignored, so the form never opens minimized.
		  if ( layoutData.InitialWindowState != FormWindowState.Minimized )
		  { WindowState = layoutData.InitialWindowState; }
		}

		protected override void OnFormClosed( FormClosedEventArgs e )
		{ if ( _layoutSaving != null )
		  { Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			_layoutSaving( this, new FormLayoutData
			  { Left = bounds.Left,
				Top = bounds.Top,
				Width = bounds.Width,
				Height = bounds.Height,
				InitialWindowState = WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState
			  } );
		  }
		  base.OnFormClosed( e );
		}
	}
}
