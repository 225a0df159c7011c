/*
 * Binds a TextBox to a Decimal value: empty text reads as zero and null writes "0"; any other
 * requested type reads as null and is ignored on write.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Dalrilin
{
	public class NumberExpose :DataExpose
	{
		public TextBox mNumber;
		public string CharFilter;
		private bool _editable;
		private bool _visible;
		public NumberExpose(TextBox NumberExposeControl) {
			mNumber=NumberExposeControl;
		}
		public void SetFilter(string CharFilter)
		{
			this.CharFilter=CharFilter;
			// The regex is checked when focus leaves the box; each call adds one more handler.
			mNumber.Leave+=new EventHandler(CheckText);
		}

		private void CheckText(object sender, System.EventArgs e)
		{
			Regex r= new Regex(CharFilter,RegexOptions.IgnoreCase);
			// Match succeeds on a match anywhere in the text unless the pattern is anchored, as in
			// "^[0-9.]+$"; on failure focus goes back to the box.
			if(!r.Match(((TextBox)sender).Text).Success)
			{
				((TextBox)sender).Focus();
			}
		}
		public object GetValue(System.Type ValueType)
		{
			if(ValueType.ToString()=="System.Decimal")
			{
				if(mNumber.Text!="")
					return Decimal.Parse(mNumber.Text);
				else
					return Decimal.Zero;
			}
			return null;
		}
		public void SetValue(object data,System.Type ValueType)
		{
			if(data==null||data==DBNull.Value)
			{mNumber.Text="0";return;}
			if(ValueType.ToString()=="System.Decimal")
				mNumber.Text=data.ToString();
		}
		public bool Editable
		{get{ return _editable;}
			set {_editable=value; mNumber.ReadOnly=!value;}
		}
		public bool Visible
		{get{ return _visible;}
			set {_visible=value; mNumber.Visible=value;}
		}
	}
}
