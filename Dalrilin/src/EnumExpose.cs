/*
 * Binds a ComboBox to its item text, to an Int64 item index offset by ShiftIndex, or to an Int16
 * raw item index; other types show a message box and read as null.
 */
using System;
using System.Windows.Forms;

namespace Dalrilin
{
	public class EnumExpose :DataExpose
	{
		public ComboBox mEnum;
		/// <summary>
		/// Added to SelectedIndex for Int64 values: with the default 1, item 0 reads as 1, and no
		/// selection (-1) reads as 0.
		/// </summary>
		public int ShiftIndex=1;
		private bool _editable;
		private bool _visible;
		public EnumExpose(ComboBox EnumExposeControl) {
			mEnum=EnumExposeControl;
		}
		public EnumExpose(ComboBox EnumExposeControl, int ShiftIndex) {
			mEnum=EnumExposeControl;
			this.ShiftIndex=ShiftIndex;
		}
	public object GetValue(System.Type ValueType)
	{
	switch(ValueType.ToString())
	{
	case "System.String":
	return mEnum.Text;
	case "System.Int64":
	return Convert.ToInt64(mEnum.SelectedIndex+this.ShiftIndex);
	case "System.Int16":
	return Convert.ToInt16(mEnum.SelectedIndex);
	}
	MessageBox.Show("Unknown EnumExpose format: "+ValueType.ToString());
	return null;
	}
	public void SetValue(object data,System.Type ValueType)
	{
	if(data==null||data==DBNull.Value)
	{mEnum.Text="";return;}
	switch(ValueType.ToString())
	{
	case "System.String":
	// Without a prefix match the selection stays as it was.
	int idx=mEnum.FindString(data.ToString());
	if(idx>=0&&idx<mEnum.Items.Count)
	mEnum.SelectedIndex=idx;
	break;
	case "System.Int64":
	// Subtracts ShiftIndex, so 3 selects item 2, and 0 sets -1, which clears the selection.
	mEnum.SelectedIndex=(int)((long)data)-this.ShiftIndex;
	break;
	case "System.Int16":
	mEnum.SelectedIndex=(short)data;
	break;
	default:
	MessageBox.Show("Unknown EnumExpose format: "+ValueType.ToString());
	break;
	}
	}
	public bool Editable
	{
	get{ return _editable;}
	set {_editable=value; mEnum.Enabled=value;}
	}
	public bool Visible
	{
	get{ return _visible;}
	set {_visible=value; mEnum.Visible=value;}
	}
	}
}
