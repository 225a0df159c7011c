/*
 * Extends the Windows Forms DataGrid over a DataView with header sorting, row selection tracking,
 * drag row resizing and type-ahead search. A header double click sets SortedColumn and SortAscent
 * and calls MakeSort, which writes DataView.Sort and reapplies RowHeight through SetRowsHeight.
 * Clicks fill SelectedRowsId, and SelectionChangeEvent carries the current row's values. On a
 * sorted grid a typed letter or digit opens flowEdit over the found cell; flowTimer completes the
 * text after 1 second and hides the box after 3 idle seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace Dalrilin
{
	public class GridView : DataGrid
	{
		private TextBox flowEdit;
		private Timer flowTimer;
		private System.ComponentModel.IContainer components;
		public DataView dataView;
		private DataGridTableStyle TableStyle;
		/// <summary>
		/// Pixel height of a row without its grid line; it stays 0 until a drag sets it, and until
		/// then MakeSort leaves heights alone.
		/// </summary>
		public int RowHeight;
		public string RegisterPrefsPath;
		public int SortedColumn;
		public EventHandler SortChanged;
		public EventHandler DataChangeEvent;
		public EventHandler SelectionChangeEvent;
		public EventHandler ColumnPaintCtrl;
		private bool RowResizePos;
		private bool RowResizeDrag;
		public class RowEventArg:EventArgs
		{
			public object[] data;
			public DialogResult res;
			public RowEventArg(object[] data)
			{
				this.data=data;
			}
		};
		public bool Multiselect { get; set; } =false;
		public bool SortByZeroColumn { get; set; } = false;

		/// <summary>
		/// Holds hit-tested view row indices, so they follow the current sort and filter; clicks
		/// always leave at least one entry.
		/// </summary>
		public List<int> SelectedRowsId { get; set; } = new List<int>();
		
		public class ColumnPaintCtrlArgs:EventArgs
		{public string strval;
		public Font font;
		public SolidBrush draw;
		public StringFormat
			format;
		public object[] data;
		public GridView grid;
		public DataGridColumnStyle style;
	};
	public int Count
	{ get { return dataView.Count; } }
	public object[] SelectedData()
	{
// Reads through dataView, so the index follows the view's current sort and filter.
return dataView[CurrentCell.RowNumber].Row.ItemArray;
}
	public int RowLines = 1;
	public int RowLinesMax = 4;
	public bool Selectable = true;
	public bool Sortable = true;
	public bool SortAscent = true;
	private int ResizeRow = 1;
	private string _rowFilter;
	
	public GridView() {
InitializeComponent();
// InitializeComponent enables the timer, so it stays stopped here until the first keypress.
flowTimer.Stop();
}
protected override void Dispose(bool disposing)
{
if (disposing) {
if (components != null) {
components.Dispose();
}
}
base.Dispose(disposing);
}
private void InitializeComponent()
{
this.components = new System.ComponentModel.Container();
this.dataView = new System.Data.DataView();
this.flowEdit = new System.Windows.Forms.TextBox();
this.flowTimer = new System.Windows.Forms.Timer(this.components);
this.TableStyle = new System.Windows.Forms.DataGridTableStyle();
((System.ComponentModel.ISupportInitialize)this.dataView).BeginInit();
((System.ComponentModel.ISupportInitialize)this).BeginInit();
this.SuspendLayout();
//
//flowEdit
//
this.flowEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
this.flowEdit.Location = new System.Drawing.Point(144, 112);
this.flowEdit.MaxLength = 50;
this.flowEdit.Multiline = true;
this.flowEdit.Name = "flowEdit";
this.flowEdit.TabIndex = 1;
this.flowEdit.Text = "";
this.flowEdit.Visible = false;
this.flowEdit.WordWrap = false;
this.flowEdit.TextChanged += new System.EventHandler(this.flowEdit_TextChanged);
this.flowEdit.KeyUp += new System.Windows.Forms.KeyEventHandler(this.flowEdit_KeyUp);
//
//flowTimer
//
this.flowTimer.Enabled = true;
this.flowTimer.Interval = 3000;
this.flowTimer.Tick += new System.EventHandler(this.flowTimer_Tick);
//
//TableStyle
//
this.TableStyle.AllowSorting = false;
this.TableStyle.AlternatingBackColor = System.Drawing.Color.FromArgb(240, 240, 240);
this.TableStyle.BackColor = System.Drawing.Color.White;
this.TableStyle.ColumnHeadersVisible = true;
this.TableStyle.DataGrid = this;
this.TableStyle.ForeColor = this.ForeColor;
this.TableStyle.GridLineColor = System.Drawing.Color.FromArgb(231, 231, 234);
this.TableStyle.HeaderBackColor = System.Drawing.Color.FromArgb(190, 190, 194);
this.TableStyle.HeaderForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
this.TableStyle.ReadOnly = true;
this.TableStyle.RowHeadersVisible = false;
this.TableStyle.RowHeaderWidth = 0;
this.TableStyle.SelectionBackColor = System.Drawing.Color.MediumOrchid;
this.TableStyle.SelectionForeColor = System.Drawing.Color.Yellow;
//
//Grid
//
this.Controls.Add(this.flowEdit);
this.AllowSorting = false;
this.AlternatingBackColor = System.Drawing.Color.FromArgb(247, 247, 248);
this.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
this.BackgroundColor = System.Drawing.SystemColors.Control;
this.BorderStyle = System.Windows.Forms.BorderStyle.None;
this.CaptionVisible = false;
this.ColumnHeadersVisible = true;
this.DataMember = "";
this.FlatMode = true;
this.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
this.GridLineColor = System.Drawing.Color.FromArgb(231, 231, 234);
this.HeaderBackColor = System.Drawing.Color.FromArgb(190, 190, 194);
this.HeaderFont = (System.Drawing.Font)this.Font.Clone();
this.HeaderForeColor = System.Drawing.SystemColors.ControlText;
this.Name = "Grid";
this.ReadOnly = true;
this.RowHeadersVisible = false;
this.SelectionBackColor = System.Drawing.Color.FromArgb(178, 180, 191);
this.SelectionForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
this.Size = new System.Drawing.Size(336, 240);
this.TableStyles.Add(this.TableStyle);
this.TabStop = false;
((System.ComponentModel.ISupportInitialize)this.dataView).EndInit();
((System.ComponentModel.ISupportInitialize)this).EndInit();
this.ResumeLayout(false);
}
public void SafeSelect(string field, string val)
{
int row = this.CurrentRowIndex;
if (row < 0 || row >= this.dataView.Count) {
this.CurrentCell = new DataGridCell(0, 0);
return;
}
// The current row is checked against val only when a field is given and the first column is
// 64-bit; otherwise any valid current row is kept.
if (field != null && dataView.Table.Columns[0].DataType == typeof(Int64)) {
//it's a possible 64bit id - we need to search for existence of this record
if (dataView[row][field].ToString() != val) {
//seek for it within dataview
for (int r = 0; r < this.dataView.Count; r++) {
if (dataView[r][field].ToString() == val) {
this.CurrentCell = new DataGridCell(r, 0);
return;
}
}
//record in that dataview does not exist, go to the first row
row = 0;
}
}
this.CurrentCell = new DataGridCell(row, 0);
}
public void SafeSelect()
{
this.SafeSelect(null, null);
}
public void MakeSort()
{
try {
//set dataView.Sort using TableStyle and DataColumn declarations
int SortColumnId = this.SortedColumn;
DataGridTableStyle mStyle = this.TableStyles[(dataView.Table).TableName];
if (mStyle.GridColumnStyles.Count <= SortColumnId) {
MessageBox.Show("Cannot find column style nr " + SortColumnId.ToString());
return;
}
string sortExpression =
mStyle.GridColumnStyles[SortColumnId].MappingName;
if (sortExpression == null || sortExpression == "") {
MessageBox.Show("Cannot find column style mapping name");
return;
}
if (!SortAscent) {
sortExpression += " DESC";
}
this.dataView.Sort = sortExpression;
SetRowsHeight(this, mStyle, RowHeight);
this.Invalidate(); // Mono does not repaint the grid after a sort
if (SortChanged != null)
this.SortChanged(this, new EventArgs());
} catch (Exception exc) {
exc.Source = exc.Source;
}
}
/// <summary>
/// Mono's DataGrid asks no column style for a row height: a row takes the table style's
/// PreferredRowHeight when it is created and keeps it through sorts and refreshes. So the rows that
/// exist are given rowHeight + 1 (the row and its grid line, as the drag's grab zone counts them)
/// through the grid's internal DataGridRows, and the style gives it to rows that come later. Mono
/// also keeps the height in a public field: the rows below the first take it there, and the first
/// row's Height then lays them all out once, not once a row. A rowHeight never set (0) leaves the
/// heights alone.
/// </summary>
internal static void SetRowsHeight(DataGrid grid, DataGridTableStyle style, int rowHeight)
{
if (rowHeight < 1)
return;
style.PreferredRowHeight = rowHeight + 1;
object[] rows = (object[])typeof(DataGrid).GetProperty("DataGridRows", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid, null);
// When the row type has no height field, every row, the first included, goes through the Height
// property.
FieldInfo height = rows.Length > 0 ? rows[0].GetType().GetField("height") : null;
for (int i = rows.Length - 1; i >= 0; i--)
if (height != null && i > 0)
height.SetValue(rows[i], rowHeight + 1);
else
rows[i].GetType().GetProperty("Height").SetValue(rows[i], rowHeight + 1, null);
}
protected override void OnMouseDown(MouseEventArgs e)
{
if ((RowResizePos)) {
//resize row
RowResizeDrag = true;
} else {
DataGrid.HitTestInfo t = this.HitTest(e.X, e.Y);
RowResizeDrag = false;
if ((Sortable && e.Button == MouseButtons.Left && e.Clicks == 2 && t.Type == DataGrid.HitTestType.ColumnHeader)) {
int ColId = this.HitTest(e.X, e.Y).Column;
// With SortByZeroColumn off, the first column's header never sorts; this return also skips the
// selection code and the base handler.
if (SortByZeroColumn && ColId < 0 || !SortByZeroColumn && ColId == 0)
return;
if (SortedColumn == ColId) {
if (SortAscent)
SortAscent = false;
else
SortAscent = true;
} else {
SortAscent = true;
SortedColumn = ColId;
}
MakeSort();
}
if (t.Row >= 0)
{
if (Multiselect)
{
// Ctrl-click toggles the row in the selection but never removes the last remaining one; a plain
// click replaces the selection.
if (Control.ModifierKeys.HasFlag(Keys.Control))
{
if (SelectedRowsId.Contains(t.Row))
{
if (SelectedRowsId.Count > 1)
SelectedRowsId.Remove(t.Row);
}
else
SelectedRowsId.Add(t.Row);
}
else
{
SelectedRowsId.Clear();
SelectedRowsId.Add(t.Row);
}
Refresh();
}
else
{
SelectedRowsId.Clear();
SelectedRowsId.Add(t.Row);
Refresh();
}
}
}
base.OnMouseDown(e);
}
public string RowFilter
{
get { return _rowFilter; }
set
{
_rowFilter = value;
if (dataView != null)
{
dataView.RowFilter = _rowFilter;
//set first item selected
SelectedRowsId.Clear();
if (CurrentRowIndex >= 0)
{
SelectedRowsId.Add(CurrentRowIndex);
}
}
}
}
protected override void OnMouseUp(MouseEventArgs e)
{
// SelectedData reads the current row, so a grid with no row under it signals nothing.
if ((SelectionChangeEvent != null) && this.CurrentCell.RowNumber < this.dataView.Count)
SelectionChangeEvent(this, new RowEventArg(this.SelectedData()));
RowResizeDrag = false;
RowResizePos = false;
Cursor.Current = Cursors.Default;
base.OnMouseUp(e);
}
protected override void OnMouseMove(MouseEventArgs e)
{
base.OnMouseMove(e);
// A drag starts only if OnMouseDown saw RowResizePos, which an earlier move sets near a row
// boundary.
if ((RowResizeDrag) & this.Focused)
{
//resize mode
Cursor.Current = Cursors.SizeNS;
if (ResizeRow < 1)
return;
int mHeight = (int)(this.Font.GetHeight() * 1.25);
// The pointer's offset is shared among the rows above the grabbed boundary: e.Y 118 with ResizeRow
// 4 gives (118 - 18) / 4 = 25, which is then clamped to between 1.25 font heights and RowLinesMax
// times that.
this.RowHeight = (e.Y - 18) / ResizeRow;
if (RowHeight < mHeight)
RowHeight = mHeight;
else
if (RowHeight > mHeight * RowLinesMax)
RowHeight = mHeight * RowLinesMax;
// The two MakeSort calls end on the original direction with the new height applied; a view that
// had no sort, or a grid that is not sortable, is put back to no sort afterwards.
bool WasntSort = false;
if (dataView.Sort == "")
WasntSort = true;
//flipping is needed to recompute grid scroll draw
SortAscent = !SortAscent;
MakeSort();
SortAscent = !SortAscent;
MakeSort();
//restore sort to default view
if (WasntSort | !Sortable)
dataView.Sort = "";
return;
}
if ((HitTest(e.X, e.Y).Type == DataGrid.HitTestType.Cell && HitTest(e.X, e.Y).Column == 0)) {
//mouse over row cell area
int desc = e.Y - 18;
// Finds the nearest boundary above the pointer: RowHeight 20 and e.Y 102 give desc 84, ResizeRow
// 84 / 21 = 4 and low 84, and the grab zone is 3 pixels on either side.
ResizeRow = desc / (RowHeight + 1);
int low = ResizeRow * (RowHeight + 1);
if (ResizeRow > 0 && (desc > (low - 4) && desc < (low + 4))) {
Cursor.Current = Cursors.SizeNS;
RowResizePos = true;
//resize row drag prepeare
return;
}
}
Cursor.Current = Cursors.Default;
RowResizePos = false;
}
protected override void OnKeyPress(KeyPressEventArgs e)
{
// Type-ahead needs at least two rows and a sort, because the search relies on the sorted column's
// order.
if (dataView.Count < 2)
return;
if ((dataView.Sort == ""))
return;
if ((char.IsLetterOrDigit(e.KeyChar))) {
flowTimer.Interval = 1000;
flowTimer.Start();
flowEdit.Visible = true;
// first letter
this.flowEdit.Text = e.KeyChar.ToString();
}
base.OnKeyPress(e);
}
protected override void OnEnter(System.EventArgs e)
{
base.OnEnter(e);
this.CurrentRowIndex = this.CurrentCell.RowNumber;
}
protected override void OnCurrentCellChanged(System.EventArgs e)
{
base.OnCurrentCellChanged(e);
this.Invalidate(); // the columns paint the selection, and Mono repaints only the row headers
if ((SelectionChangeEvent != null))
SelectionChangeEvent(this, new RowEventArg(this.SelectedData()));
}
protected override void OnDataSourceChanged(System.EventArgs e)
{
base.OnDataSourceChanged(e);
if (this.DataSource == null)
return;
if (this.DataSource.GetType().ToString() == "System.Data.DataView") {
//bugfix CurrentRow Change in Multiselect condition
this.dataView = (DataView)this.DataSource;
if (!SelectedRowsId.Contains(this.CurrentCell.RowNumber))
{
SelectedRowsId.Clear();
SelectedRowsId.Add(this.CurrentCell.RowNumber);
}
} else {
MessageBox.Show("Set DataSource different from DataView can make problems ;)");
}
if ((DataChangeEvent != null))
DataChangeEvent(this, e);
}
private void flowEdit_TextChanged(object sender, System.EventArgs e)
{
flowTimer.Stop();
string pat = flowEdit.Text.ToUpper();
if (pat.Length < 1) {
flowEdit.Visible = false;
return;
}
int r = 0;
// Scanning stops one short of the last row, so when nothing matches earlier, the last row is
// chosen.
int max = dataView.Count - 1;
Rectangle rect;
// Ascending, the first row whose upper-cased value sorts at or after the pattern wins; descending,
// each value is cut to the pattern's length and the first one at or before it wins.
if (SortAscent) {
for (; r < max; r++) {
string comp = this[r, SortedColumn].ToString().ToUpper();
if (pat.CompareTo(comp) <= 0)
break;
this.UnSelect(r);
}
} else {
int patlen = pat.Length;
for (; r < max; r++) {
string comp = this[r, SortedColumn].ToString().ToUpper();
if (patlen < comp.Length)
comp = comp.Substring(0, patlen);
if (pat.CompareTo(comp) >= 0)
break;
this.UnSelect(r);
}
}
this.CurrentRowIndex = r;
rect = this.GetCellBounds(r, SortedColumn);
this.flowEdit.Location = new Point(rect.X + 1, rect.Y);
this.flowEdit.Size = rect.Size;
for (; r < max; r++) {
UnSelect(r);
}
flowEdit.Focus();
flowEdit.SelectionStart = flowEdit.Text.Length;
// Every edit restarts the timer, so the box stays up while typing goes on.
flowTimer.Start();
}
private void flowEdit_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
{
switch (e.KeyData) {
case Keys.Return:
flowEdit.Visible = false;
break;
case Keys.Escape:
flowEdit.Visible = false;
break;
}
}
private void flowTimer_Tick(object sender, System.EventArgs e)
{
flowTimer.Stop();
// An interval of 1000 marks the first character's tick; 3000 marks the closing tick.
if ((flowTimer.Interval == 1000)) {
// first chartypein
{
string source = this[CurrentRowIndex, SortedColumn].ToString();
string input = flowEdit.Text;
int r = 0;
// Counts the matching leading characters, ignoring case: input "ab" against "Abacus" gives r = 2,
// so the box shows "Abacus" with "acus" selected for overtyping.
for (; r < input.Length && r < source.Length; r++) {
if (Char.ToLower(input[r]) != Char.ToLower(source[r]))
break;
//ok string match we got it!
}
// This assignment raises TextChanged again, which runs the search once more for the full value.
flowEdit.Text = source;
flowEdit.SelectionStart = r;
flowEdit.SelectionLength = source.Length - r;
flowTimer.Interval = 3000;
flowTimer.Start();
}
} else {
flowEdit.Visible = false;
this.Focus();
}
}
}
}
