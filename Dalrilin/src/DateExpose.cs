/*
 * Binds a DateTimePicker to a string or DateTime value, chosen by the Type passed in; any other
 * type shows a message box and either reads as null or leaves the picker unchanged.
 */
using System;
using System.Windows.Forms;
using System.Globalization;//CultureInfo

namespace Dalrilin
{
	public class DateExpose :DataExpose
	{
		public DateTimePicker mDate;
		private bool _editable;
		private bool _visible;
		public DateExpose(DateTimePicker DateExposeControl) {
			mDate=DateExposeControl;
		}
		public object GetValue(System.Type ValueType)
		{
			switch(ValueType.ToString())
			{
				case "System.String":
					return mDate.Value.ToString();
				case "System.DateTime":
					return mDate.Value;
			}
			MessageBox.Show("Unknown DateTime format: "+ValueType.ToString());
			return null;
		}
		public void SetValue(object data,System.Type ValueType)
		{
			// The picker cannot show an empty date, so null or DBNull resets it to the current
			// time.
			if(data==null||data==DBNull.Value)
			{
				mDate.Value=DateTime.Now;
				return;
			}
			switch(ValueType.ToString())
			{
				case "System.String":
							mDate.Value=DateTime.Parse((string)data);
							break;
				case "System.DateTime":
							mDate.Value=(DateTime)data;
							break;
				default:
							MessageBox.Show("Unknown DateTime format: "+ValueType.ToString());
							break;
			}
		}
	/// <summary>
	/// The getter returns the stored flag, which is false until set, not the control's own state.
	/// </summary>
	public bool Editable
	{get{ return _editable;}
		set {_editable=value; mDate.Enabled=value;}
	}
	public bool Visible
	{get{ return _visible;}
		set {_visible=value; mDate.Visible=value;}
	}
	}
}
