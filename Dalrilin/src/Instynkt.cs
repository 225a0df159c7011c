/*
 * Implements a type-ahead lookup over one database table. Typing in a text box counts the rows
 * that match a LIKE filter on the filterable string columns. When the count is between 1 and
 * MaxItems, those rows load into a floating ListBox placed under the box. Choosing a row with
 * Enter or a click copies its values into the linked output controls and keeps its ID, the first
 * column, in _index, raising ValueChanged when that ID changes. Setup order matters:
 * SetupConnection, then SetInstynkt, then any AddColumn calls, then Create, which builds the field
 * list and resets _index.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;

namespace Dalrilin
{
    /// <summary>
    /// Keeps two column collections, Columns and Connection.Columns. The setup methods add each
    /// column to both in the same order, so query rows line up with Columns and item 0 of every row
    /// is the ID.
    /// </summary>
    public class Instynkt:DataExpose
    {
    /// <summary>
    /// The text column whose TextBox drives the search; its Number indexes loaded rows when
    /// checking for an exact match.
    /// </summary>
    public Column MainColumn;
    /// <summary>
    /// Rows currently bound to the list; _listindex indexes into it.
    /// </summary>
    public DataView Data;
    public ListBox InstynktList;
    public Source Connection;
    /// <summary>
    /// Minimum typed length before any query runs.
    /// </summary>
    public int MinChars=1;
    /// <summary>
    /// The list is shown only when the match count is at most this value.
    /// </summary>
    public int MaxItems=20;
    /// <summary>
    /// List height in items, used by SetInstynkt; ChangeInstynkt uses a fixed 5.
    /// </summary>
    public int ListLines=8;
    /// <summary>
    /// Sentinel meaning no row is selected; compared against _index throughout.
    /// </summary>
    public long NullValue=-1;
	public ColumnColection Columns;
	public EventHandler ValueChanged;
    public bool IntelligentSearch;
    public bool DockParent;
    public bool Insertable;
    /// <summary>
    /// Characters accepted by Filtr; when null, Filtr accepts letters and digits.
    /// </summary>
    public string AllowedChars;

/// <summary>
/// ID of the selected row, or NullValue.
/// </summary>
public long _index;
/// <summary>
/// Position in Data of the highlighted list item; -1 when nothing is highlighted.
/// </summary>
private int _listindex;
private bool _editable;
private bool _visible;
/// <summary>
/// Extra SQL condition ANDed onto every search and exact lookup.
/// </summary>
public string SoftFiltrString;
/// <summary>
/// SET clause fragment applied to a row right after InsertValue creates it.
/// </summary>
public string AdditionalFields;
/// <summary>
/// Raised while code writes into the controls, so ControlTextChanged ignores those edits.
/// </summary>
private bool DisableCheckingText;
/// <summary>
/// When true, ControlTextChanged runs even for unfocused or programmatic text changes.
/// </summary>
private bool ForceCheck;

// fildrowanie tekstu    ********************************************************
private bool Filtr(char c)
{
	// Linear scan of AllowedChars; returns false for any character not listed.
	if(AllowedChars!=null)
	{
		for(int i=0;i<AllowedChars.Length;i++)
		{
			if(AllowedChars[i]==c)return true;
		}
		return false;
	}
	else
	{
		if(Char.IsLetterOrDigit(c))return true;
		return false;
	}
}


private long InsertValue(Object Value)
{
	// Returns NullValue without inserting unless all of these hold: the control is insertable, the
	// privilege is granted, the text is non-empty and the user answers Yes.
	if(!Insertable)return NullValue;
	if(!Connection.GetPrivilege(Connection.PrivilegeAdd))return NullValue;
	if(Value==null)return NullValue;
	if(Value.ToString()=="")return NullValue;
	if(MessageBox.Show("Czy chcesz dodać nową pozycje do listy podpowiedzi?","Uwaga",MessageBoxButtons.YesNo)!=DialogResult.Yes)return NullValue;
	String str="INSERT INTO "+Connection.TableName;
	str+=" ("+MainColumn.Name+") VALUES ('";
	// Doubles backslashes and single quotes so the text stays inside the SQL literal; for example
	// it's becomes it''s.
	str+=Value.ToString().Replace("\\","\\\\").Replace("'","''")+"')";
	Connection.GetObject("Instynkt:InsertQuery",str);
	// teraz musze pobrać _index przypisany temu kontrolerowi
	str="SELECT LAST_INSERT_ID() FROM "+Connection.TableName;
	long _last=Convert.ToInt64(Connection.GetObject("Instynkt:InsertQuery:GetLast",str));
	if(AdditionalFields!=null && AdditionalFields!="")
	{
		// jeśli wpisuje sie jakie inne wartosci, np dodane przez wspistujacego
		str="UPDATE "+Connection.TableName+" SET ";
		str+=AdditionalFields+" WHERE ";
		// The WHERE on the new ID limits the extra update to the inserted row.
		str+=Connection.IDFieldName+"="+_last.ToString();
		Connection.GetObject("Instynkt:Update",str);
	}
	return _last;
}

public Object GetValue(Type ValueType)
{
	// With no selection, tries to insert the typed text; _index becomes the new ID or stays
	// NullValue.
	if(_index==NullValue)
		_index=InsertValue(MainColumn.DataView.GetValue(MainColumn.Type));
	
	// Dispatches on the type name: String returns the text box content, Int64 returns the ID, and
	// any other type shows a message and returns null.
	switch(ValueType.ToString())
	{
	case "System.String":
		return MainColumn.DataView.GetValue(ValueType);
	case "System.Int64":
		return _index;
	default:
		MessageBox.Show("Unknown Instynkt format: "+ValueType.ToString());
		return null;
	}
}

public long GetValue()
{
	return (long)GetValue(Type.GetType("System.Int64"));
}

public long FindValueByString(String text)
{
	// Removes quotes, LIKE wildcards, newlines and backslashes, so the comparison is a plain
	// literal match.
	text=CleanString(text);
	String str=MainColumn.Name;
	// Drops an alias, so "t.name as label" becomes "t.name", which can be used inside WHERE.
	if(str.IndexOf(" as ")>0)
	{
		str=str.Substring(0,str.IndexOf(" as "));
	}
	str+="='"+text+"'";
	if(SoftFiltrString!=null && SoftFiltrString!="")
	{
		str="("+str+") AND "+SoftFiltrString;
	}
	String query="SELECT COUNT("+Connection.IDFieldName+") FROM ";
	query+=Connection.Columns.Relations.GetRelationsString(Connection.TableName);
	query+=" WHERE "+str;
	Object count=Connection.GetObject("instynkt:FindValue",query);
	// Selects only on exactly one match; zero or several matches return NullValue. The match is
	// also loaded into Data and the list, and its first column, the ID, is returned.
	if(count!=null && Convert.ToInt64(count)==1)
	{
		Connection.FiltrString=str;
		Data=Connection.GetDataView();
		InstynktList.DataSource=Data;
		return (long)Data.Table.Rows[0][0];
	}
	return NullValue;
}

public void SetValue(Object data, Type ValueType)
{
	// Null or DBNull clears every bound control by copying an array of nulls, and resets the ID.
	if(data==null || data==DBNull.Value)
	{
		Object[] arr=new Object[Columns.Count];
		Columns.CopyToControls(arr,_editable);
		_index=NullValue;
		return;
	}
	switch(ValueType.ToString())
	{
	case "System.String":
		if(data==null && data==DBNull.Value)data="";
		// Looks up the ID for the text first, then writes the text into the box.
		_index=FindValueByString(data.ToString());
		MainColumn.DataView.SetValue(data, Type.GetType("System.String"));
		return;
	case "System.Int64":
		if(data==null || data==DBNull.Value)
		{
			_index=NullValue;
			return;
		}
		// Only a boxed Int64 passes; an int argument throws.
		if(data.GetType().ToString()!="System.Int64" && data.GetType().ToString()!="long")
			throw new DalrilinException("Instynkt::SetValue("+data.ToString()+",Int64) - wrong data type = "+data.GetType().ToString());
        // The old ID is compared first, so ValueChanged fires only when the ID actually changes.
        bool _changed=false;
        if(_index!=(long)data)_changed=true;
		_index=(long)data;
		Object[] arr;
		if(_index!=NullValue)
		{
			// Loads the row by ID. If no row exists, the controls are cleared and _index falls
			// back to NullValue; for example SetValue(42L) with no row 42 still raises
			// ValueChanged if the old ID differed.
			Connection.FiltrString=Connection.IDFieldName+"="+data.ToString();
			Data=Connection.GetDataView();
			InstynktList.DataSource=Data;
			if(Data.Count>0)
			{
				arr=Data.Table.Rows[0].ItemArray;
			}
			else
			{
				arr=new Object[Columns.Count];
				_index=NullValue;
			}
		}
		else
		{
			arr=new Object[Columns.Count];
		}
		// Suppresses the search handler while the controls are being filled.
		DisableCheckingText=true;
		Columns.CopyToControls(arr,_editable);
		DisableCheckingText=false;
        if(_changed && ValueChanged!=null)ValueChanged(this,null);
        return;
	default:
		throw new DalrilinException("Instynkt::SetValue("+data.ToString()+","+ValueType.ToString()+") - wrong data type");
	}
}

public void SetValue(Object data)
{
	SetValue(data,Type.GetType("System.Int64"));
}

/// <summary>
/// The list starts hidden. The move and hover handlers together make the item under the mouse
/// become selected.
/// </summary>
public Instynkt()
{
	Columns=new ColumnColection();
	Data=new DataView();
	InstynktList=new ListBox();
    InstynktList.BorderStyle=BorderStyle.FixedSingle;
	InstynktList.Visible=false;
	InstynktList.Click+=new EventHandler(InstynktClick);
	InstynktList.MouseHover+=new EventHandler(InstynktHover);
	InstynktList.MouseMove+=new MouseEventHandler(InstynktMove);
}

/// <summary>
/// Connection is a child Source of MotherConnection. The ID column is added first to both
/// collections, which is why later code casts item 0 of a row to long.
/// </summary>
public void SetupConnection(String TableName, String IDFieldName, String DateStampField, String RowStatusName, Source MotherConnection)
{
	Connection=new Source(MotherConnection);
	Connection.SetTable(TableName,IDFieldName,DateStampField,RowStatusName);
	Connection.Columns.Add(IDFieldName,TableName,Type.GetType("System.Int64"));
	Columns.Add(IDFieldName,TableName,Type.GetType("System.Int64"));
}

public void AddRelation(String mTable,String mField, String sTable,String sField)
{
	// Connection's relations feed GetRelationsString, which builds the FROM clause of the count
	// queries.
	Connection.Columns.Relations.Add(mTable,mField,sTable,sField);
	Columns.Relations.Add(mTable,mField,sTable,sField);
}

public void AddRelation(String RelationType, String mTable,String mField, String sTable,String sField)
{
	Connection.Columns.Relations.Add(RelationType, mTable,mField,sTable,sField);
	Columns.Relations.Add(RelationType, mTable,mField,sTable,sField);
}

/// <summary>
/// Requires MainColumn from an earlier SetInstynkt. It moves the three handlers from the old text
/// box to ViewControl and rebinds MainColumn, but leaves DisplayMember unchanged.
/// </summary>
public void ChangeInstynkt(String Name, bool Filtrable, TextBox ViewControl)
{
	((TextBox)((TextExpose)MainColumn.DataView).mText).TextChanged-=new EventHandler(ControlTextChanged);
	((TextBox)((TextExpose)MainColumn.DataView).mText).KeyUp-=new KeyEventHandler(ControlKeyUp);
	((TextBox)((TextExpose)MainColumn.DataView).mText).Leave-=new EventHandler(ControlLostFocus);
	MainColumn.DataView=new TextExpose(ViewControl);
	MainColumn.Filtrable=Filtrable;
	MainColumn.Name=Name;
	ViewControl.AcceptsReturn=false;
	ViewControl.TextChanged+=new EventHandler(ControlTextChanged);
	ViewControl.KeyUp+=new KeyEventHandler(ControlKeyUp);
	ViewControl.Leave+=new EventHandler(ControlLostFocus);
	if(!DockParent)
	{
		// The list joins the text box's parent, 20 px below the box. With DockParent it joins the
		// grandparent with offsets summed; for example a box at (10,30) in a panel at (100,50)
		// puts the list at (110,100).
		ViewControl.Parent.Controls.Add(InstynktList);
		InstynktList.Location=new Point(ViewControl.Location.X,ViewControl.Location.Y+20);
		InstynktList.Size=new Size(200, InstynktList.ItemHeight*5);
	}
	else
	{
		ViewControl.Parent.Parent.Controls.Add(InstynktList);
		InstynktList.Location=new Point(ViewControl.Location.X+ViewControl.Parent.Location.X,
			ViewControl.Location.Y+ViewControl.Parent.Location.Y+20);
		InstynktList.Size=new Size(200, InstynktList.ItemHeight*5);
	}
}

public void ChangeInstynkt(String Name, TextBox ViewControl)
{
	ChangeInstynkt(Name, true, ViewControl);
}

public void SetInstynkt(String Name, bool Filtrable, TextBox ViewControl)
{
	// Needs Connection, so SetupConnection must run first.
	Column local=new Column();
	local.Name=Name;
	local.DataView=new TextExpose(ViewControl);
	local.Filtrable=Filtrable;
	local.Type=Type.GetType("System.String");
	Connection.Columns.Add(local);
	Columns.Add(local);
	MainColumn=local;
	// The list displays the main column's values.
	InstynktList.DisplayMember=Name;
	ViewControl.AcceptsReturn=false;
	ViewControl.TextChanged+=new EventHandler(ControlTextChanged);
	ViewControl.KeyUp+=new KeyEventHandler(ControlKeyUp);
	ViewControl.Leave+=new EventHandler(ControlLostFocus);
	if(!DockParent)
	{
		ViewControl.Parent.Controls.Add(InstynktList);
		InstynktList.Location=new Point(ViewControl.Location.X,ViewControl.Location.Y+20);
		InstynktList.Size=new Size(200, InstynktList.ItemHeight*ListLines);
	}
	else
	{
		ViewControl.Parent.Parent.Controls.Add(InstynktList);
		InstynktList.Location=new Point(ViewControl.Location.X+ViewControl.Parent.Location.X,
			ViewControl.Location.Y+ViewControl.Parent.Location.Y+20);
		InstynktList.Size=new Size(200, InstynktList.ItemHeight*ListLines);
	}
}

public void SetInstynkt(String Name, TextBox ViewControl)
{
	SetInstynkt(Name, true, ViewControl);
}

public void AddColumn(String Name, bool Filtrable, Label OutputControl)
{
	Column local=new Column();
	local.Name=Name;
	local.Filtrable=Filtrable;
	// A null OutputControl leaves DataView unset, so the column is only fetched.
	local.Table=Connection.TableName;
	local.Type=Type.GetType("System.String");
	if(OutputControl!=null)
	{
		local.DataView=new TextExpose(OutputControl);
	}
	Columns.Add(local);
	Connection.Columns.Add(local);
}

public void AddColumn(String Name, bool Filtrable, TextBox OutputControl)
{
	Column local=new Column();
	local.Name=Name;
	local.Filtrable=Filtrable;
	local.Table=Connection.TableName;
	local.Type=Type.GetType("System.String");
	if(OutputControl!=null)
	{
		local.DataView=new TextExpose(OutputControl);
	}
	Columns.Add(local);
	Connection.Columns.Add(local);
}

public void AddColumn(String Name, Label OutputControl)
{
	AddColumn(Name, true, OutputControl);
}

public void AddColumn(String Name, TextBox OutputControl)
{
	AddColumn(Name, true,OutputControl);
}

public void AddColumn(String Name, bool Filtrable)
{
	Column local=new Column();
	local.Name=Name;
	local.Filtrable=Filtrable;
	local.Table=Connection.TableName;
	local.Type=Type.GetType("System.String");
	Columns.Add(local);
	Connection.Columns.Add(local);
}

public void AddColumn(String Name)
{
	AddColumn(Name, true);
}

/// <summary>
/// Must run after all columns are added. Fields follow Columns order, for example "id, name, city",
/// and that order is what row item arrays follow.
/// </summary>
public void Create()
{
	String tmp="";
	foreach(Column local in Columns)
	{
		if(tmp!="")tmp+=", ";
		tmp+=local.Name;
	}
	Connection.Fields=tmp;
	InstynktList.MultiColumn=false;
	InstynktList.BringToFront();
	_index=NullValue;
}

public void Refresh()
{
}

// sprawdzanie czy data zawiera wybrana wartosc
public Object[] SelectedData()
{
	// An out-of-range position yields an array of DBNull sized to Columns.Count.
	int _index=_listindex;
	if(_index<0 || _index>=Data.Count)
	{
		int clcount=Columns.Count;
		Object[] arr=new Object[clcount];
		for(int i=0;i<clcount;i++)
		{
			arr[i]=DBNull.Value;
		}
		return arr;
	}
	return Data[_index].Row.ItemArray;
}

private void CopyToControls()
{
	// Ignores an out-of-range highlight. Otherwise it takes the ID from item 0, returns focus to
	// the text box and hides the list.
	if(_listindex<0 || _listindex>=Data.Count)return;
	DisableCheckingText=true;
	bool _changed=false;
	if(_index!=(long)Data[_listindex].Row.ItemArray[0])_changed=true;
	_index=(long)Data[_listindex].Row.ItemArray[0];
	((TextExpose)MainColumn.DataView).mText.Focus();
	InstynktList.Visible=false;
	Columns.CopyToControls(Data[_listindex].Row.ItemArray,_editable);
	DisableCheckingText=false;
	if(_changed && ValueChanged!=null)ValueChanged(this,null);
}

/// <summary>
/// For example a_b%'c becomes abc.
/// </summary>
private String CleanString(String txt)
{
	String str="";
	for(int i=0;i<txt.Length;i++)
	{
		if(txt[i]!='\'' && txt[i]!='"' && txt[i]!='_' && txt[i]!='%' && txt[i]!='\n' && txt[i]!='\r' && txt[i]!='\\')
		{
			str+=txt[i].ToString();
		}
	}
	return str;
}

private void ControlTextChanged(Object sender, EventArgs arg)
{
	if(!ForceCheck)
	{
		if(DisableCheckingText)return;
		if(!((TextBox)sender).Focused)return;
	}
	bool _changed=false;
	bool listshow=false;
	// Any user edit drops the current selection before searching.
	if(_index!=NullValue)
	{
		_changed=true;
		_index=NullValue;
	}
	String text=((Control)sender).Text;
	if(text.Length>=MinChars)
	{
		// jesli niedozwolony znak to go wywalam i zmieniam
		text=CleanString(text);
		String str="";
		foreach(Column local in Columns)
		{
			if(local.Type==Type.GetType("System.String") && local.Filtrable)
			{
				if(str!="")
				{
					str+=" OR ";
				}
				// Prefix match on each filterable string column, joined with OR. IntelligentSearch
				// also matches the start of a later word; for example ko gives name LIKE 'ko%' OR
				// name LIKE '% ko%'.
				str+=local.Name+" LIKE '"+text+"%' ";
				if(IntelligentSearch)
				{
					str+=" OR ";
					str+=local.Name+" LIKE '% "+text+"%'";
				}
			}
		}
		if(SoftFiltrString!=null && SoftFiltrString!="")
		{
			str="("+str+") AND "+SoftFiltrString;
		}
		
		String query="SELECT COUNT(*) FROM ";
		query+=Connection.Columns.Relations.GetRelationsString(Connection.TableName);
		query+=Connection.FiltrBlocked(str);
		
		// Counting first means matches are loaded only when there are between 1 and MaxItems of
		// them; otherwise the list stays hidden.
		int count=Convert.ToInt32(Connection.GetObject("count instynkt",query));
		if(count>=1 && count<=MaxItems)
		{
			Connection.FiltrString=str;
			Data=Connection.GetDataView();
			InstynktList.DataSource=Data;
			// A single row whose main column equals the text, ignoring case, is selected directly
			// and the list stays hidden.
			if(Data.Table.Rows.Count==1 && Data.Table.Rows[0][MainColumn.Number].ToString().ToLower()==text.ToLower())
			{
				_index=(long)Data.Table.Rows[0][0];
				listshow=false;
			}
			else
			{
				InstynktList.BringToFront();
				listshow=true;
			}
		}
	}
	if(!listshow)((TextExpose)MainColumn.DataView).mText.Focus();
	InstynktList.Visible=listshow;
	if(_changed && ValueChanged!=null)ValueChanged(this,null);
}

private void ControlLostFocus(Object sender, EventArgs arg)
{
	// Keeps the list open when focus moved into it, for example by a click on an item.
	if(!InstynktList.Focused)
	{
		InstynktList.Visible=false;
	}
}

private void ControlKeyUp(Object sender, KeyEventArgs arg)
{
	// Keys act only while the list is shown. Up and Down wrap around, so Up on the first item
	// selects the last.
	if(!InstynktList.Visible)return;
	arg.Handled=true;
	int i=InstynktList.SelectedIndex;
	int imax=InstynktList.Items.Count-1;
	switch(arg.KeyData)
	{
	case Keys.Up:
		if(i>0)InstynktList.SelectedIndex=i-1;
		else InstynktList.SelectedIndex=imax;
		_listindex=InstynktList.SelectedIndex;
		break;
	case Keys.Down:
		if(i<imax) InstynktList.SelectedIndex=i+1;
		else InstynktList.SelectedIndex=0;
		_listindex=InstynktList.SelectedIndex;
		break;
	case Keys.Return:
		CopyToControls();
		break;
	case Keys.Escape:
		((TextExpose)MainColumn.DataView).mText.Focus();
		InstynktList.Visible=false;
		break;
	}
	InstynktList.BringToFront();
	// Resyncs the highlight after every key, including Enter and Escape.
	_listindex=InstynktList.SelectedIndex;
}

private void InstynktClick(Object sender, EventArgs arg)
{
	_listindex=InstynktList.SelectedIndex;
	CopyToControls();
}

/// <summary>
/// Static, so every instance shares the last mouse position that the hover handler reads.
/// </summary>
static int mx,my;

private void InstynktMove(Object sender, MouseEventArgs arg)
{
	mx=arg.X;
	my=arg.Y;
}

private void InstynktHover(Object sender, EventArgs arg)
{
	// Selects the item under the last recorded mouse position.
	int ind=((ListBox)sender).IndexFromPoint(mx,my);
	if(ind>=0 && ind<InstynktList.Items.Count)
		InstynktList.SelectedIndex=ind;
}

public bool Editable
{
	// Passed to Columns.CopyToControls whenever values are copied into the controls.
	get{return _editable;}
	set
	{
		_editable=value;
	}
}

public bool Visible
{
	// Only stores the flag; nothing here shows or hides a control from it.
	get{return _visible;}
	set
	{
		_visible=value;
	}
}
	
    }
}
