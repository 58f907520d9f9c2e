/*
 * Pairs an integer key with display text; ToString returns the text so that list controls show it.
 */
using System.Windows.Forms;

namespace Seldeza.Windows.Forms
{
	public class ListData
	{
		private int _key;
		private string _text;

		public int Key { get { return _key; } }
		public string Text { get { return _text; } }

		public ListData( int key, string text )
		{ _key = key; _text = text; }

		public override string ToString()
		{ return _text; }
	}
}
