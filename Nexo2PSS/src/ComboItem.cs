/*
 * Pairs a display text with an arbitrary value object; both can be set through constructors or
 * properties.
 */
using System;

namespace Nexo2PSS
{
	public class ComboItem
	{
		private String _Text = string.Empty;
		private object _Value = null;
		
		public ComboItem()
		{
		
		}
		
		public ComboItem(string text)
		{
			_Text = text;
		}
		
		public ComboItem(string text, object val)
		{
			_Text = text;
			_Value = val;
		}
		
		public string Text
		{
			get { return _Text; }
			set { _Text = value; }
		}
		
		public object Value
		{
			get { return _Value; }
			set { _Value = value; }
		}
		
		/// <summary>
		/// Returns only the text, so anything showing the item by ToString displays the text and
		/// hides the value.
		/// </summary>
		public override string ToString()
		{
			return _Text;
		}
	}
}
