/*
 * Binds any control's Text to a string, Int64, Int32, Decimal or DateTime value, parsing on read
 * and formatting on write with StringFormat; null or DBNull writes NullValue.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Dalrilin
{
	public class TextExpose :DataExpose
	{
		public Control mText;
		public string CharFilter;
		private bool _editable;
		private bool _visible;
		public string NullValue="";
		public string StringFormat;
		public TextExpose(Control TextExposeControl) {
mText=TextExposeControl;
}
public void SetFilter(string CharFilter)
{
this.CharFilter=CharFilter;
// Each call adds one more Leave handler; text that fails the regex shows a message and takes focus
// back.
mText.Leave+=new EventHandler(CheckText);
}
private void CheckText(object sender, System.EventArgs e)
{
Regex r= new Regex(CharFilter,RegexOptions.IgnoreCase);
if(!r.Match(((Control)sender).Text).Success)
{
MessageBox.Show("Nie właściwy format danych.\n\rWpisz poprawną wartość");
((Control)sender).Focus();
}
}
public object GetValue(System.Type ValueType)
{
switch(ValueType.ToString())
{
case "System.String":
return mText.Text;
case "System.Int64":
// Empty text reads as zero, or as the current time for DateTime; an unsupported type reads as
// null.
if(mText.Text!="")
return Int64.Parse(mText.Text);
else
return (long)0;
case "System.Int32":
if(mText.Text!="")
return Int32.Parse(mText.Text);
else
return 0;
case "System.Decimal":
if(mText.Text!="")
return Decimal.Parse(mText.Text);
else
return Decimal.Zero;
case "System.DateTime":
if(mText.Text!="")
return DateTime.Parse(mText.Text);
else
return DateTime.Now;
}
return null;
}
public void SetValue(object data,System.Type ValueType)
{
if(data==null||data==DBNull.Value)
{
mText.Text=NullValue;
return;
}
// For a DateTime, StringFormat is a plain pattern such as "yyyy-MM-dd"; for other types it is a
// composite format, where "{0:N2}" turns 3.5 into 3.50 in an English culture.
if(ValueType.ToString()=="System.DateTime")
{
if(StringFormat==null||StringFormat=="")
mText.Text=data.ToString();
else
mText.Text=((DateTime)data).ToString(StringFormat);
}
else
{
if(StringFormat==null||StringFormat=="")
mText.Text=data.ToString();
else
mText.Text=string.Format(StringFormat,data);
}
}
public bool Editable
{get{ return _editable;}
// Only text-box controls become read-only; for other controls Editable changes nothing but the
// stored flag.
set {_editable=value; if(mText is TextBoxBase) ((TextBoxBase)mText).ReadOnly=!value;}
}
public bool Visible
{get{ return _visible;}
set {_visible=value; mText.Visible=value;}
}
}
}
