/*
 * Shows rows from a Source connection in a read-only WinForms DataGrid through a DataView and
 * writes edits back through that connection. Callers set it up in order: SetConnection first, then
 * SetTable or SetTableName, the column, pattern and bind calls, then Create, which loads the data,
 * builds one column style per visible column and attaches the filters. SetSyncInterval then hooks
 * the connection's change and update events to MergeChanges or FullRefreshSource, and to
 * UpdateBase. AddRow, ModifyRow, ViewRow and DeleteRow lock rows through Connection, open
 * DetailsForm or raise the matching event, then write and reload. Rows keeps a RowState per table
 * row that UpdateBase uses to decide what to insert or update. Column widths, row height and the
 * sort are kept under a CurrentUser registry key, and typing a letter starts a type-ahead search
 * in a hidden text box driven by a timer.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Dalrilin
{
	public class Grid : DataGrid
	{
		/// <summary>
		/// Counts rows visible through dataView after its sort and row filter, which can be fewer
		/// than the rows in its table.
		/// </summary>
		public int Count
		{
			get
			{
				return dataView.Count;
			}
		}

		/// <summary>
		/// Indexes through dataView, so the result follows the current sort and filter;
		/// CurrentCell.RowNumber must be below dataView.Count or the indexer throws, which is why
		/// most callers check the count first.
		/// </summary>
		public object[] SelectedData()
		{
			return dataView[this.CurrentCell.RowNumber].Row.ItemArray;
		}

		/// <summary>
		/// Subkey under HKEY_CURRENT_USER; null or empty turns off loading and saving of widths,
		/// row height and sort.
		/// </summary>
		public string RegisterPrefsPath;

		System.ComponentModel.Container components;
		
		private System.Windows.Forms.DataGridTableStyle TableStyle;

		/// <summary>
		/// Hidden text box laid over the sorted column's cell while the user types to search.
		/// </summary>
		private System.Windows.Forms.TextBox flowEdit;
		/// <summary>
		/// Interval 1000 means a completion step is pending; interval 3000 means the next tick
		/// hides the search box.
		/// </summary>
		private System.Windows.Forms.Timer flowTimer;

		/// <summary>
		/// When set, AddRow, ModifyRow and ViewRow show this form modally with the bound controls
		/// filled, instead of raising their events.
		/// </summary>
		public Form DetailsForm;

		/// <summary>
		/// Filters.mother is pointed at this field again after each full refresh.
		/// </summary>
		public DataView dataView;	
		public Source Connection;

		/// <summary>
		/// Handlers are keyed by the context menu item text, which RunOperation uses to find them.
		/// </summary>
		public OperationColection Operations;

		/// <summary>
		/// Index of a grid column style, where 0 is the arrow column; MakeSort maps it to a table
		/// column.
		/// </summary>
		public int SortedColumn=0;
		public EventHandler SortChanged=null;


	    public FilterColection Filters;
		/// <summary>
		/// Holds one RowState per row of dataView.Table.Rows, by table position and not by view
		/// order.
		/// </summary>
		public GridRows Rows;

		private ContextMenu contextMenu1;

		/// <summary>
		/// RowLines multiplies the font-based height in Create; RowLinesMax caps a drag resize in
		/// OnMouseMove.
		/// </summary>
		public int RowLines=1;
		public int RowLinesMax=4;
		public int RowHeight=0;
		/// <summary>
		/// Font-based height computed in Create before any saved value overrides RowHeight;
		/// ResetPrefs restores it.
		/// </summary>
		private int DefRowHeight;

		public bool Selectable=true;		
		public bool Sortable=true;
		/// <summary>
		/// When true, AddRow and ModifyRow write through Connection in a transaction; when false,
		/// AddRow numbers new rows locally.
		/// </summary>
		public bool AutomaticUpdate=true;
		public bool SortAscent=true;

		public int CellPadding=0;

		/// <summary>
		/// Read by SetSyncInterval to choose the sync handler, so it must be set before that call.
		/// </summary>
		public bool FullRefresh=false;

		public EventHandler AddRowEvent=null;
		public EventHandler ModifyRowEvent=null;
		public EventHandler ViewRowEvent=null;
		public EventHandler DeleteRowEvent=null;
		public EventHandler FinishUpdateEvent=null;

		public EventHandler DataChangeEvent=null;
		public EventHandler SelectionChangeEvent=null;//wywowywane podczas nowego zaznaczenia wiersza lub innych zdarzen (jak Delete)

		/// <summary>
		/// Holds the values of the last row AddRow accepted, and null after a cancelled add.
		/// </summary>
		public object[] ModifiedRowData = null;

		public EventHandler ColumnPaintCtrl=null;

		/// <summary>
		/// Handlers set res to DialogResult.OK to accept; any other value makes AddRow, ModifyRow
		/// and DeleteRow stop.
		/// </summary>
		public class RowEventArg  : System.EventArgs
		{
			public object[] data;
			public DialogResult res;
			public RowEventArg(object[] data)
			{
				this.data=data;
			}	
		}

		public class ColumnPaintCtrlArgs:System.EventArgs
		{
			public string strval;
			public Font font;
			public SolidBrush draw;
			public StringFormat format;
			public object[] data;
			public Column column;
			public Grid grid;

		}

		/// <summary>
		/// Set while MergeChanges rebuilds the table, so OnDataSourceChanged skips its base
		/// handling and the child refresh.
		/// </summary>
		public bool DisableRefreshing=false;
		/// <summary>
		/// Static, so while any Grid instance is inside FullRefreshSource, a full refresh of every
		/// other instance returns at once.
		/// </summary>
		static bool Refreshing=false;
		public int FullRefreshCounter=0;

		/// <summary>
		/// Number of rows above the border under the pointer, found in OnMouseMove and used as the
		/// divisor while dragging.
		/// </summary>
		private int ResizeRow=1;

		/// <summary>
		/// Set while hovering a row border; OnMouseDown turns it into RowResizeDrag and OnMouseUp
		/// clears both.
		/// </summary>
		private bool RowResizePos=false;
		private bool RowResizeDrag=false;
		private int MouseX;//miejsce klikniecia podczas operacji DataGrid
		private int MouseY;//miejsce klikniecia podczas operacji DataGrid


		public Grid()
		{
			InitializeComponent();
			// The designer enables the timer, so it is stopped here and runs only after a key
			// press starts a search.
			flowTimer.Stop();
			Operations=new OperationColection();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.dataView = new System.Data.DataView();
			this.flowEdit = new System.Windows.Forms.TextBox();
			this.flowTimer = new System.Windows.Forms.Timer(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			((System.ComponentModel.ISupportInitialize)(this.dataView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// flowEdit
			// 
			this.flowEdit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.flowEdit.Location = new System.Drawing.Point(144, 112);
			this.flowEdit.MaxLength = 50;
			this.flowEdit.Multiline = true;
			this.flowEdit.Name = "flowEdit";
			this.flowEdit.Size = new System.Drawing.Size(100, 20);
			this.flowEdit.TabIndex = 1;
			this.flowEdit.Text = "";
			this.flowEdit.Visible = false;
			this.flowEdit.WordWrap = false;
			this.flowEdit.TextChanged += new System.EventHandler(this.flowEdit_TextChanged);
			this.flowEdit.KeyUp += new System.Windows.Forms.KeyEventHandler(this.flowEdit_KeyUp);
			// 
			// flowTimer
			// 
			this.flowTimer.Enabled = true;
			this.flowTimer.Interval = 3000;
			this.flowTimer.Tick += new System.EventHandler(this.flowTimer_Tick);
			// 
			// contextMenu1
			// 
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// Grid
			// 
			this.AllowSorting = false;
			this.AlternatingBackColor = System.Drawing.Color.FromArgb(((System.Byte)(247)), ((System.Byte)(247)), ((System.Byte)(248)));
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.BackgroundColor = System.Drawing.SystemColors.Control;
			this.CaptionVisible = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.flowEdit});
			this.FlatMode = true;
			this.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.GridLineColor = System.Drawing.Color.FromArgb(((System.Byte)(231)), ((System.Byte)(231)), ((System.Byte)(234)));
			this.HeaderBackColor = System.Drawing.Color.FromArgb(((System.Byte)(190)), ((System.Byte)(190)), ((System.Byte)(194)));
			this.ReadOnly = true;
			this.RowHeadersVisible = false;
			this.SelectionBackColor = System.Drawing.Color.FromArgb(((System.Byte)(178)), ((System.Byte)(180)), ((System.Byte)(191)));
			this.SelectionForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.Size = new System.Drawing.Size(336, 240);
			((System.ComponentModel.ISupportInitialize)(this.dataView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Every other setup method goes through Connection, so this must be called before them.
		/// </summary>
		public void SetConnection(Source MotherConnection)
		{
			Connection=new Source(MotherConnection);

		}


		/// <summary>
		/// The ID column is added first with type Int64, so index 0 of every row array is the ID
		/// that the row methods read as ItemArray[0] and that Create draws as the arrow column.
		/// </summary>
		public void SetTable(string TableName, string IDFieldName,
						    string DateStampField, string RowStatusName)
		{
			Connection.SetTable(TableName, IDFieldName,
								DateStampField, RowStatusName);

			Column c1;
			
			c1=new Column();
			c1.Name=TableName+"."+IDFieldName;
			c1.Table=TableName;
			c1.Type=Type.GetType("System.Int64");
			c1.Width=15;
			Connection.Columns.Add(c1);
		}


		/// <summary>
		/// Builds an empty table with one column per Connection column in the same order and resets
		/// Rows to zero entries, for use when Create does not load data.
		/// </summary>
		public void SetTableName(string TableName)
		{
		
			dataView=new DataView();
			dataView.Table=new DataTable(TableName);
			if(TableStyle!=null) TableStyle.MappingName=TableName;

			foreach(Column r in Connection.Columns)
				dataView.Table.Columns.Add(r.Name, r.Type);

			Rows=new GridRows(0);

		}

		public void SetHardFilter(string HardFilterString)
		{
			Connection.FiltrString=HardFilterString;
			// Marking FullRefresh makes a later SetSyncInterval hook FullRefreshSource rather than
			// MergeChanges.
			FullRefresh=true;
		}

		public string GetHardFilter()
		{
			return Connection.FiltrString;
		}

		public void SetGroup(string GroupString)
			//tylko do podgladu skladni nie dziala z odswiezaniem
		{
			Connection.GroupString=GroupString;
		}

		public void SetSort(string SortString)
		{
			Connection.SortString=SortString;
		}

		public void AddRelation(string mField, string sTable, string sField)
		{
			Connection.Columns.Relations.Add(mField, sTable, sField);
		}

		public void AddRelation(string mTable, string mField, string sTable, 
						string sField)
		{
			Connection.Columns.Relations.Add(mTable, mField, sTable, sField);
		}

		public void AddRelation(string RelationType, string mTable, string mField, 
								  string sTable, string sField)
		{
			Connection.Columns.Relations.Add(RelationType, mTable, mField, sTable, sField);
		}



		public void AddColumn(string Name, string Table, Type Type)
		{
		
			Connection.Columns.Add(Name, Table, Type);
			// The grid's CellPadding is copied when the column is added, so it must be set before
			// AddColumn.
			Connection.Columns[Name].CellPadding=CellPadding;
		}

		public void SetPattern(string Name, string Format)
		{
			Connection.Columns.SetPattern(Name, Format);
		}

		public void SetPattern(string Name, string Format, StringAlignment StringAlignment)
		{
			Connection.Columns.SetPattern(Name, Format, StringAlignment);
		}


		public void ShowColumn(string Name, string Caption, int Width, 
							Boolean Filtrable, Font Font)
		{
			Connection.Columns.ShowColumn(Name, Caption, Width, Filtrable, Font);

		}

		public void SetImageColumn(string Name, string Caption, int Width, 
									   Boolean Filtrable, ImageList Images)
		{
			Connection.Columns.SetImageColumn(Name, Caption, Width, Filtrable, Images);
		}


		public void BindColumn(string Name, Control DataView)
		{
		
			Connection.Columns.BindColumn(false, Name, DataView);

		}

		public void AutoBindColumn(string Name, Control DataView, string NullValue)
		{
			Connection.Columns.BindColumn(true, Name, DataView, NullValue);
		}

		public void AutoBindColumn(string Name, Control DataView) 
		{
			Connection.Columns.BindColumn(true, Name, DataView);
		}

		public void AutoBindColumn(string Name, CheckBox DataView) //przeciazenie do obslugi CheckState
		{
			Connection.Columns.BindColumn(true, Name, DataView);
		}

		/// <summary>
		/// RefreshChilds later sets this filter to "ChildFilterName=value" from this column of the
		/// selected row.
		/// </summary>
		public void AutoBindColumn(string Name, Filter ChildFilter, string ChildFilterName)
		{
			Connection.Columns[Name].ChildFilter=ChildFilter;
			Connection.Columns[Name].ChildFilterName=ChildFilterName;			
		}


		public void BindColumn(string Name, ComboBox DataView)
		{
		
			Connection.Columns.BindColumn(Name, DataView);

		}

		public void BindColumn(string Name, DateTimePicker DataView)
		{
		
			Connection.Columns.BindColumn(Name, DataView);

		}

		
		public void BindColumn(string Name, ComboBox DataView, 
								string DataRelationIDField, string dstIDField)
		{
			Connection.Columns.BindColumn(Name, DataView, 
										   DataRelationIDField,  dstIDField);

		}


		public void BindColumn(string Name, Instynkt DataView, 
			string DataRelationIDField, string dstIDField)
		{

			Connection.Columns.BindColumn(Name, DataView, 
				DataRelationIDField,  dstIDField);

		}


		
		/// <summary>
		/// Returns false only when no columns were added; a type mismatch between a column and its
		/// loaded data is reported but does not stop the build.
		/// </summary>
		public Boolean Create()
		{
			if(Connection.Columns.Count==0)
			{
				MessageBox.Show("Columns not added");
				return false;
			}

			if(Connection!=null && Connection.Initialized)
			{
				// Builds the field list in column order, for example "T.ID, T.Name", then loads
				// the data and marks every loaded row Unchanged.
				string s="";
				foreach(Column c in Connection.Columns)
				{
					if(s!="")
						s+=", ";
					s+=c.Name;
				}
				Connection.Fields=s;
				Connection.RefreshData(this);
				Rows=new GridRows(dataView.Count);
				Rows.SetState(RowState.Unchanged);
			}


			TableStyle=new DataGridTableStyle();

			int i=0;

			foreach(Column c in Connection.Columns)
			{
				if(dataView.Table.Columns[i].DataType!=c.Type)
					MessageBox.Show("Column type: "+c.Type.ToString()
						+ "\n\rData type: " + dataView.Table.Columns[i].DataType.ToString()
						+ "\n\rIn column "+c.Name);

				//ustalenie standardowej wysokosci wiersza na podstawie wielkosci fonta
				if(c.Font==null)
					c.Font=this.Font;			
				// The cast truncates before the multiply: a 13-pixel font gives 16.25, then 16,
				// and with RowLines 2 the height is 32; RowHeight keeps the largest value over all
				// columns.
				int h=(int)(c.Font.GetHeight()*1.25)*  RowLines;
				if(RowHeight<h)
				{
					RowHeight=h;
					DefRowHeight=h;
				}

				DataGridColumnStyle Col;
				
				if(i==0)//to kolumna strzalki i kontrolki statusu wiersza
				{
					Col=new ArrowColumn(this);
					Col.Width=20;
					((ArrowColumn)Col).ListNumber=i;
				}
				else
				{
					// A zero-width column gets no style but stays in the table, and i still
					// advances so it keeps matching the table column index.
					if (c.Width==0)
					{
						i++;
						continue;
					}

					// Widths are saved by caption: the first run writes the default width and
					// later runs read the saved one back.
					if(RegisterPrefsPath!=null && RegisterPrefsPath!="")
					{
						RegistryKey Save=Registry.CurrentUser.CreateSubKey(RegisterPrefsPath);
					
						object W=Save.GetValue(c.Caption);
					
						
						if(W==null)
							Save.SetValue(c.Caption, c.Width);
						else
							c.Width=(int)W;
						Save.Close();
					}


					// The first matching case wins: DateTime type, then a set of possibilities,
					// then images, otherwise plain text.
					if(c.Type.ToString()=="System.DateTime")
					{
						Col=new DateColumn(this, c.Font);
						((DateColumn)Col).StringFormat=c.StringFormat;
						((DateColumn)Col).StringAlignment=c.StringAlignment;
						((DateColumn)Col).ListNumber=i;
						((DateColumn)Col).CellPadding=c.CellPadding;
					}
					else
						if(c.Posibilities!=null)
					{//mozliwosci

						Col=new EnumColumn(this, c.Font, c.Posibilities);
						((EnumColumn)Col).StringAlignment=c.StringAlignment;
						((EnumColumn)Col).ListNumber=i;
						((EnumColumn)Col).CellPadding=c.CellPadding;
					}
					else
						if(c.Images!=null)
					{
						Col=new ImageColumn(this, c.Images);
						((ImageColumn)Col).ImageAlignment=c.StringAlignment;
						((ImageColumn)Col).ListNumber=i;
						((ImageColumn)Col).CellPadding=c.CellPadding;
					}
					else
					{//TextColumn with different Aligment
						Col=new TextColumn(this, c.Font);
						((TextColumn)Col).StringFormat=c.StringFormat;
						((TextColumn)Col).StringAlignment=c.StringAlignment;
						((TextColumn)Col).ListNumber=i;
						((TextColumn)Col).CellPadding=c.CellPadding;
					}

				Col.Width=c.Width;
				}

				// The mapping name binds the style to the table column at the same index i.
				Col.MappingName=dataView.Table.Columns[i].ColumnName;
				Col.HeaderText=c.Caption;

				TableStyle.GridColumnStyles.Add(Col);

				i++;
			}

			// A saved row height overrides the computed one, and the saved sort is applied only
			// when Sortable is set; SortAscent comes back as a string because SetValue stores a
			// bool as its text.
			if(RegisterPrefsPath!=null && RegisterPrefsPath!="")
			{
				RegistryKey Save=Registry.CurrentUser.CreateSubKey(RegisterPrefsPath);
				object z=Save.GetValue("RowHeight");
				if(z!=null)
				{
					RowHeight=(int)z;
				}
				if(Sortable)
				{
					Boolean b=false;

					z=Save.GetValue("SortedColumn");
					if(z!=null)
					{
						SortedColumn=(int)z;
						b=true;
					}
					z=Save.GetValue("SortAscent");
					if(z!=null)
					{
						SortAscent=Boolean.Parse((string)z);
						b=true;
					}
					if(b)//musz sortowac
						MakeSort();
				}
				Save.Close();
			}

			TableStyle.AllowSorting=false;
			TableStyle.AlternatingBackColor=Color.FromArgb(240, 240, 240);
			TableStyle.BackColor=Color.White;

			TableStyle.ColumnHeadersVisible=true;
			TableStyle.DataGrid=this;
			TableStyle.ForeColor=this.ForeColor;
			TableStyle.GridLineColor=Color.FromArgb(231, 231, 234);
			TableStyle.HeaderBackColor=Color.Gray;
			TableStyle.HeaderForeColor=Color.FromArgb(255, 255, 255);


			if(Connection!=null)
				TableStyle.MappingName=Connection.TableName;

			TableStyle.ReadOnly=true;
			TableStyle.RowHeadersVisible=false;
			TableStyle.RowHeaderWidth=0;
			TableStyle.SelectionBackColor=Color.FromArgb(12, 7, 169);
			TableStyle.SelectionForeColor=Color.FromArgb(255, 255, 255);
			this.TableStyles.Add(TableStyle);
			// Mono: pusta siatka psuje się, gdy widok znów dostaje wiersze, i nie odświeża się po sortowaniu
			dataView.ListChanged+=delegate { if(VisibleRowCount==0 && DataSource!=null) { DataSource=null; DataSource=dataView; } Invalidate(); };
			DataSource=dataView;
			GridView.SetRowsHeight(this, TableStyle, RowHeight); // Mono sizes rows by the style, not the column styles

			// Filters and the first RefreshChilds run only after the view is bound, so bound
			// controls and child filters start with the first row.
			Filters=new FilterColection(dataView);

			RefreshChilds();

			return true;
		}

		/// <summary>
		/// Deletes the saved key, ignoring any error such as a missing key, then restores default
		/// widths; t counts grid column styles, which exist only for the arrow column and for
		/// columns wider than zero.
		/// </summary>
		public void ResetPrefs()
		{
			if(RegisterPrefsPath!=null && RegisterPrefsPath!="")
			{
				try
				{
					Registry.CurrentUser.DeleteSubKeyTree(RegisterPrefsPath);
				}
				catch{}
			}

			int i=0;
			int t=1;

			SuspendLayout();
			foreach(Column c in Connection.Columns)
			{
				if(i==0)
				{
					i++;
					continue;
				}

                if (c.Width > 0)
                {
				    TableStyles[0].GridColumnStyles[t].Width=c.DefWidth;
				    t++;
                }
				i++;
			}
			// Bo remembers whether the view was unsorted, so the two sort calls below, which
			// reapply the row layout, do not leave a sort behind.
			Boolean Bo=false;
			if(dataView.Sort=="")
			{
				Bo=true;
			}
			dataView.Sort="";
			RowHeight=DefRowHeight;
			// Flipping SortAscent before each call leaves it with its value from before the reset.
			SortAscent=!SortAscent;
			MakeSort();
			SortAscent=!SortAscent;
			MakeSort();//dwa razy bo dopiero za drugim wywolaniem jest ustawienie kolumn
			GridView.SetRowsHeight(this, TableStyle, RowHeight); // Mono: the sorts above resize no row
			if(Bo || !Sortable)
			{
				dataView.Sort="";
			}
			ResumeLayout();
		}

		/// <summary>
		/// The handler is chosen once here, so a later change of FullRefresh has no effect on an
		/// already hooked grid.
		/// </summary>
		public void SetSyncInterval(int Interval)
		{
			Connection.SetSyncTimer(Interval);
			if(FullRefresh)
				Connection.SourceChange+=new EventHandler(FullRefreshSource);
			else
				Connection.SourceChange+=new EventHandler(MergeChanges);

			Connection.UpdateBase+=new EventHandler(UpdateBase);
		}


		/// <summary>
		/// Merges changes into the existing table: rows deleted in the source are matched by ID and
		/// removed, then changed rows replace local rows in step with table order. For local IDs
		/// 1,2,3 and changes 2,5, the result is 1, 2 with new values, 3, and then 5 appended. Once
		/// a change does not match the next local row, it and every later change are appended at
		/// the end.
		/// </summary>
		public void MergeChanges(object sender, System.EventArgs arg)
		{
			DisableRefreshing=true;

			DataView Delete=Connection.GetDeleted();

			if(Delete.Count>0)
			{
				for(int i=0; i<Delete.Count; i++)
				{
					for(int j=0; j<dataView.Table.Rows.Count; j++)
					{
						if(dataView.Table.Rows[j].RowState!=DataRowState.Deleted
							&& Delete.Table.Rows[i].ItemArray[0].Equals(
							dataView.Table.Rows[j].ItemArray[0]))
							dataView.Table.Rows[j].Delete();
					}
				}
			}

			// Accepting changes drops the rows marked deleted, so the index loops below see only
			// live rows.
			dataView.Table.AcceptChanges();

			DataView Changes=Connection.GetChanges();

			if(Changes.Table.Rows.Count<1)
			{
				DisableRefreshing=false;
				return;
			}
				
			DataView Temp=new DataView(dataView.Table.Clone());

			Temp.AllowEdit=true;
			Temp.AllowNew=true;

			int IdIndex=0;

			DataRowCollection TempRows=Changes.Table.Rows;
			DataRowCollection RealRows=dataView.Table.Rows;

			int Next=0;
			for(int i=0; i<RealRows.Count; i++)
			{
				// A row with a local Added or Modified state keeps its local values; the length
				// check covers table rows that have no state entry.
				if(Next<TempRows.Count
					&& (long)RealRows[i].ItemArray[IdIndex]==
					   (long)TempRows[Next].ItemArray[IdIndex]
					&& i < Rows.State.Length  && (int)Rows.State[i]==(int)RowState.Unchanged
					)
				{
					Temp.Table.Rows.Add(TempRows[Next++].ItemArray);
				}
				else	
					Temp.Table.Rows.Add(RealRows[i].ItemArray);
			}

			for(; Next<TempRows.Count; Next++)
			{
				Temp.Table.Rows.Add(TempRows[Next].ItemArray);
				// Each appended row also gets a new state entry set to Unchanged.
				Rows.Resize(Temp.Count);
				Rows.State[Temp.Count-1]=RowState.Unchanged;
			}

			
			// The table is cleared and refilled rather than replaced, so dataView and the grid
			// stay bound to the same table object.
			this.dataView.Table.Rows.Clear();
			
			for(int i=0; i<Temp.Count; i++)
			{
				this.dataView.Table.Rows.Add(Temp.Table.Rows[i].ItemArray);
			}

			DisableRefreshing=false;
		}

		
		/// <summary>
		/// Reloads the whole table from the source, puts back the sort and row filter, then tries
		/// to keep the same row selected and in about the same place on screen.
		/// </summary>
		public void FullRefreshSource(object sender, System.EventArgs arg)
		{
			if(Refreshing)
				return;
			FullRefreshCounter++;

			Refreshing=true;

			try
			{
				this.SuspendLayout();

				string Sort=dataView.Sort;
				string Filter=dataView.RowFilter;
				int CurrentRow=CurrentCell.RowNumber;
				int Horizont=0;

				// Horizont counts how far above the current row the first row with its top under
				// 10 pixels is, which tells how far down the view the current row sat.
				if(Count>0)
				   for(;Horizont<=CurrentRow; Horizont++)
				   {
					   if(GetCellBounds(CurrentRow-Horizont, 0).Y<10)
						   break;
				   }

				Connection.RefreshData(this);
				Filters.mother=this.dataView;
				if(Sort!="")
					dataView.Sort=Sort;
				if(Filter!="")
					dataView.RowFilter=Filter;

				this.ResumeLayout();

				int i=dataView.Count;

//spaghetti zaczyna sie tutaj
				if(CurrentRow<i)
				{
				     // For CurrentRow 20, Horizont 5 and 10 visible rows, j is 24; moving to the
				     // row that was at the bottom first lets the grid scroll to its old position
				     // before the old row is selected again.
				     int j=CurrentRow-Horizont+this.VisibleRowCount-1;
				     if(j<i)
					     this.CurrentRowIndex=j;
				     else
					     this.CurrentRowIndex=i-1;
					 this.CurrentRowIndex = CurrentRow;

				}
				else
				{
					 // The old row no longer exists, so the first cell is selected.
					 this.CurrentCell=new DataGridCell(0, 0);
				}
//spaghetti konczy sie tutaj
			}
			catch(Exception e)
			{
				e.Source=e.Source;
				// The flag is cleared and layout resumed before rethrowing, otherwise no later
				// full refresh could run.
				Refreshing=false;
				this.ResumeLayout();
				throw;
			}
			Refreshing=false;
		}


		/// <summary>
		/// Writes local edits to the source: rows marked Added are inserted, rows marked Modified
		/// are updated, both become Unchanged, and TouchBase runs once if anything was written. The
		/// scan stops at the smaller of the table row count and the state count.
		/// </summary>
		public void UpdateBase(object sender, System.EventArgs arg)
		{
			Boolean modified=false;
			int TempCount=dataView.Table.Rows.Count;

			if(TempCount>Rows.Count)//gdy dodano rekord, sa w kontrolce rekordy, a w gridvieu nie
				TempCount=Rows.Count;

			for(int i=0; i<TempCount; i++)
			{
				switch((int)Rows.State[i])
				{
					case (int)RowState.Added:
						Connection.InsertRow(dataView.Table.Rows[i].ItemArray);
						Rows.State[i]=RowState.Unchanged;
						modified=true;
						break;
					case (int)RowState.Modified:
						Connection.UpdateRow(dataView.Table.Rows[i].ItemArray);
						Rows.State[i]=RowState.Unchanged;
						modified=true;
						break;
					default:
						break;
				}
			}

			if(modified)
				Connection.TouchBase();
		}

		/// <summary>
		/// Always does a full reload, whichever sync handler FullRefresh selected.
		/// </summary>
		public void RefreshSource()
		{
			FullRefreshSource(null, null);
		}


		/// <summary>
		/// Adds a row through DetailsForm or AddRowEvent, with automatic synchronisation off until
		/// each return. With AutomaticUpdate the ID is reserved by the source and -1 means it could
		/// not be reserved; without it, the last table row's ID plus one is used, for example 42
		/// after 41, or 1 for an empty table. With no form and no handler, the add is cancelled.
		/// </summary>
		public void AddRow()
		{
			Connection.DisableAutoSynchronization=true;
			object[] TempNew;
			TempNew=new Object[Connection.Columns.Count];
			if(Connection!=null && AutomaticUpdate)
			{
				TempNew[0]=Connection.AllocateNewRow();
				// The transaction starts right after the reservation, so a failed or rejected add
				// can roll it back and release the ID.
				Connection.BeginTransaction();

				if((long)TempNew[0]==-1)//nie udalo sie zaalokowac
				{
					MessageBox.Show("W tej chwili nie można dodać nowej pozycji",
						"Blokada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					Connection.RollbackTransaction();
					Connection.DisableAutoSynchronization=false;
					return;
				}
			}
			else
			{
				if(dataView.Table.Rows.Count>0)
					TempNew[0]=(long)dataView.Table.Rows[dataView.Table.Rows.Count-1].ItemArray[0]+1;
				else
					TempNew[0]=(long)1;
			}
			if(DetailsForm!=null)
			{
				Connection.Columns.CopyToControls(TempNew, true);
				if(DetailsForm.ShowDialog()!=DialogResult.OK)//nowy wiersz zostal odrzucony
				{
					if(AutomaticUpdate)
					{
						Connection.RollbackTransaction();
						Connection.CancelAllocateRow((long)TempNew[0]);
					}

					ModifiedRowData=null;
					Connection.DisableAutoSynchronization=false;
					return;
				}
				Connection.Columns.CopyFromControls(TempNew);
			}
			else 
			{
				if(AddRowEvent!=null)
				{
					RowEventArg Arg=new RowEventArg(TempNew);
					AddRowEvent(this, Arg);
					if(Arg.res!=DialogResult.OK)
					{
						if(AutomaticUpdate)
						{
							Connection.RollbackTransaction();
							Connection.CancelAllocateRow((long)TempNew[0]);
						}

						ModifiedRowData=null;
						Connection.DisableAutoSynchronization=false;
						return;
					}
				}
				else //nie ma jak obsluzyc nowego wiersza
				{
					if(AutomaticUpdate)
					{
						Connection.RollbackTransaction();
						Connection.CancelAllocateRow((long)TempNew[0]);
					}
					ModifiedRowData=null;
					Connection.DisableAutoSynchronization=false;
					return;
				}
			}

			ModifiedRowData=TempNew;

			// The new state entry keeps Rows the same length as the table rows that the reload
			// below brings in.
			Rows.Add(RowState.Modified);

			if(AutomaticUpdate)
			{
				// The new row is written with UpdateRow under the reserved ID, then committed
				// before the reload shows it.
				Connection.UpdateRow(TempNew);
				Connection.TouchBase();
				Connection.CommitTransaction();
			}

			RefreshSource();

			if(FinishUpdateEvent!=null)
			{
				RowEventArg Arg=new RowEventArg(TempNew);
				FinishUpdateEvent(this, Arg);
			}

			Connection.DisableAutoSynchronization=false;
		}

		/// <summary>
		/// Replaces, in the local table only, the row whose ID equals data[0] and marks it Modified
		/// for UpdateBase. The match uses boxed Equals, so data[0] must be a long: an int 5 does
		/// not equal a long 5.
		/// </summary>
		public void ModifyRow(object[] data)
		{
			if(dataView.Count==0)
				return;

			SuspendLayout();
			DataView Old=new DataView(dataView.Table.Clone());

			for(int i=0; i<dataView.Table.Rows.Count; i++)
			{
				if(dataView.Table.Rows[i].ItemArray[0].Equals(data[0]))
				{
					Old.Table.Rows.Add(data);
					Rows.State[i]=RowState.Modified;
				}
				else
					Old.Table.Rows.Add(dataView.Table.Rows[i].ItemArray);
			}
			dataView.Table.Rows.Clear();
			for(int i=0; i<Old.Count; i++)
				dataView.Table.Rows.Add(Old.Table.Rows[i].ItemArray);
			dataView.Table.AcceptChanges();
			ResumeLayout();
		}

		/// <summary>
		/// Edits the selected row under a lock from AllocModify; when the lock is refused it
		/// returns at once, and each later return releases the lock with FreeRow. Without
		/// AutomaticUpdate nothing is written to the source here.
		/// </summary>
		public void ModifyRow()
		{
			if(dataView.Count==0)
				return;

			Connection.DisableAutoSynchronization=true;

			object[] TempModified=SelectedData();

			if(Connection.AllocModify((long)TempModified[0])==false)
			{
				MessageBox.Show("W tej chwili nie można edytować tej pozycji",
					"Blokada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Connection.DisableAutoSynchronization=false;
				return;
			}

			if(DetailsForm!=null)
			{
				Connection.Columns.CopyToControls(TempModified, true);
				if(DetailsForm.ShowDialog()!=DialogResult.OK)//nowy wiersz zostal odrzucony
				{
					Connection.FreeRow((long)TempModified[0]);
					Connection.DisableAutoSynchronization=false;
					return;
				}
				Connection.Columns.CopyFromControls(TempModified);
			}
			else
			{
				if(ModifyRowEvent!=null)
				{
					RowEventArg Arg=new RowEventArg(TempModified);
					ModifyRowEvent(this, Arg);
					if(Arg.res!=DialogResult.OK)
					{
						Connection.FreeRow((long)TempModified[0]);
						Connection.DisableAutoSynchronization=false;
						return;
					}
				}
				else //nie ma jak obsluzyc
				{
					Connection.FreeRow((long)TempModified[0]);
					Connection.DisableAutoSynchronization=false;
					return;
				}
			}

			if(AutomaticUpdate)
			{
				Connection.BeginTransaction();

				Connection.UpdateRow(TempModified);
				Connection.TouchBase();

				Connection.CommitTransaction();
			
			}

			Connection.FreeRow((long)TempModified[0]);

			RefreshSource();

			if(FinishUpdateEvent!=null)
			{
				RowEventArg Arg=new RowEventArg(TempModified);
				FinishUpdateEvent(this, Arg);
			}
			
			Connection.DisableAutoSynchronization=false;

		}
		
		/// <summary>
		/// Shows the selected row read-only under a view lock, which fails while another user edits
		/// the row; the dialog result is ignored and the lock is always released afterwards.
		/// </summary>
		public void ViewRow()
		{
			if(dataView.Count==0)
				return;

			Connection.DisableAutoSynchronization=true;

			object[] TempModified=SelectedData();

			if(Connection.AllocateView((long)TempModified[0])==false)
			{
				MessageBox.Show("Nie możesz teraz oglądać tego wiersza\n\rjest on edytowany przez innego użytkownika");
				Connection.DisableAutoSynchronization=false;
				return;
			}

			if(DetailsForm!=null)
			{
				Connection.Columns.CopyToControls(TempModified, false);
				DetailsForm.ShowDialog();
			}
			else
			{
				if(ViewRowEvent!=null)
				{
					ViewRowEvent(this, new RowEventArg(TempModified));
				}
			}

			Connection.FreeView((long)TempModified[0]);
			Connection.DisableAutoSynchronization=false;
		}

		/// <summary>
		/// Finds the row by ID in table order and returns silently for an unknown ID.
		/// DeleteRowEvent must answer OK, or without a handler the user must answer Yes, before the
		/// row is removed locally and then from the source.
		/// </summary>
		public void DeleteRow(long id)
		{
			if(dataView.Count==0)
				return;

			int Number;
			for(Number=0; Number<dataView.Table.Rows.Count; Number++)
			{
				if((long)dataView.Table.Rows[Number].ItemArray[0]==id)
					break;
			}

			if(Number>=dataView.Table.Rows.Count)
				return;


			if(DeleteRowEvent!=null)
			{
				RowEventArg Arg=new RowEventArg(dataView.Table.Rows[Number].ItemArray);
				DeleteRowEvent(this, Arg);
				if(Arg.res!=DialogResult.OK)//gdy nie ma slihawnika nie kontynuuj usuwania
					return;
			}			
			else
				if(DialogResult.Yes != MessageBox.Show(
					"Czy na pewno chcesz skasować ten rekord?",
					"Uwaga", MessageBoxButtons.YesNo))
				return;

			// When the last visible row is removed, the current row steps back first so it stays
			// inside the shortened view.
			if(this.CurrentCell.RowNumber>=this.dataView.Count-1)
				this.CurrentRowIndex-=1;
			dataView.Table.Rows[Number].Delete();
			dataView.Table.AcceptChanges();

			if(Connection!=null)
				Connection.DeleteRow(id);
		}

		/// <summary>
		/// Counts down SortedColumn over the columns wider than zero, starting with the ID column.
		/// With widths ID 15, A 0, B 80 and C 60, SortedColumn 2 skips A and picks C. The sort is
		/// saved and SortChanged is raised only when a column is found.
		/// </summary>
		public void MakeSort()
		{
			string strSort=null;
			int pos=SortedColumn;
			foreach(Column c in Connection.Columns)
			{
				if(c.Width>0)
				{
					if((--pos)<0)
					{
						strSort=dataView.Table.Columns[c.Number].ColumnName;
						break;
					}
				}
			}

			if(strSort!=null && strSort!="")
			{
				if(!SortAscent)
					strSort+=" DESC";

				dataView.Sort=strSort;
			    if(RegisterPrefsPath!=null && RegisterPrefsPath!="")
			    {
				    RegistryKey Save=Registry.CurrentUser.CreateSubKey(RegisterPrefsPath);
				    Save.SetValue("SortedColumn", SortedColumn);
				    Save.SetValue("SortAscent", SortAscent);
				    Save.Close();
			    }
				if(SortChanged!=null)
					SortChanged(this, new EventArgs());
			}

		}

		/// <summary>
		/// Uses an array of nulls when no valid row is selected, so bound controls get null and
		/// child filters get "= -1". For ChildFilterName "OrderID" and a value of 7, the filter
		/// becomes "OrderID=7".
		/// </summary>
		public void RefreshChilds()
		{

			object[] row;
			if(this.CurrentCell.RowNumber<dataView.Count)
				row=SelectedData();
			else
				row=new Object[this.Connection.Columns.Count];

			foreach(Column c in Connection.Columns)
			{
				if(c.RealTimeRefresh)
					c.DataView.SetValue(row[c.Number], c.Type);
				if(c.ChildFilter!=null)//do stworzenia kolumny podrzednej
				{
					if(row[c.Number]!=null)
						c.ChildFilter.FilterString=c.ChildFilterName
							+"="+row[c.Number].ToString();
					else
						c.ChildFilter.FilterString=c.ChildFilterName
							+"= -1";
				}
			}
		}

		/// <summary>
		/// The position is kept for the context menu. A press on a hovered row border starts a
		/// resize instead of a sort. A left double click on the arrow header removes the sort, on
		/// the sorted header it reverses the direction, and on any other header it sorts that
		/// column ascending.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			MouseX=e.X;
			MouseY=e.Y;

			if(RowResizePos)
			{
				RowResizeDrag=true;
				return;
			}

			RowResizeDrag=false;

			if(Sortable
				&& e.Button==MouseButtons.Left && e.Clicks==2
				&& HitTest(e.X, e.Y).Type==DataGrid.HitTestType.ColumnHeader 
				)
			{
				int Column=HitTest(e.X, e.Y).Column;

				if(Column==0)
				{
					SortAscent=true;
					SortedColumn=0;
					dataView.Sort="";
					return;
				}

				if(SortedColumn==Column)
					SortAscent=!SortAscent;
				else
				{
					SortAscent=true;
					SortedColumn=Column;
				}

				MakeSort();

			}


		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

            // The event is raised only when the current row is inside the view, because
            // SelectedData would throw otherwise.
            if (SelectionChangeEvent != null && CurrentCell.RowNumber < dataView.Count)
                SelectionChangeEvent(this, new RowEventArg(SelectedData()));

            RowResizeDrag = false;
            RowResizePos = false;
            Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// While dragging, the height is the pointer's distance below the 18-pixel header divided
		/// by the number of rows above the border, kept between one line and RowLinesMax lines.
		/// With a 16-pixel line, three rows above and the pointer at y 90, the height is 72/3 = 24.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);

			if(RowResizeDrag && Focused)
			{
				Cursor.Current=Cursors.SizeNS;

				if(ResizeRow<1)
					return;

				int i=(int)(Font.GetHeight()*1.25);

				RowHeight=(e.Y-18)/ResizeRow;

				if(RowHeight<i)
					RowHeight=i;
				else
					if(RowHeight>i*RowLinesMax)
						RowHeight=i*RowLinesMax;

			    if(RegisterPrefsPath!=null && RegisterPrefsPath!="")
			    {
				    RegistryKey Save=Registry.CurrentUser.CreateSubKey(RegisterPrefsPath);
				    Save.SetValue("RowHeight", RowHeight);
				    Save.Close();
			    }

				bool Bo=false;

				if(dataView.Sort=="")
				{
					Bo=true;
				}
				SortAscent=!SortAscent;
				MakeSort();
				SortAscent=!SortAscent;
				MakeSort();//dwa razy bo dopiero za drugim wywolaniem jest ustawienie kolumn
				GridView.SetRowsHeight(this, TableStyle, RowHeight); // Mono: the sorts above resize no row
				if(Bo || !Sortable)
				{
					dataView.Sort="";
				}

				return;
			}

			if(
			    HitTest(e.X, e.Y).Type==DataGrid.HitTestType.Cell
				&& HitTest(e.X, e.Y).Column==0	
			   )
			{
				// The cursor is on a row border when within 4 pixels of a multiple of RowHeight+1
				// (the row and its grid line) below the header, in the arrow column.
				int row=e.Y-18; //18-wysokosc naglowka

				// With RowHeight 20 and the pointer at y 60, row is 42, ResizeRow is 2 and posY is
				// 42, so the pointer is on the border below the second row; ResizeRow 0 is
				// excluded so the header edge never counts.
				ResizeRow=row/(RowHeight+1);

				int posY=ResizeRow*(RowHeight+1); 

				if(ResizeRow>0 && row>posY-4 && row<posY+4)
				{
					Cursor.Current=Cursors.SizeNS;
					RowResizePos=true;
					return;
				}
			}

			Cursor.Current=Cursors.Default;
			RowResizePos=false;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// Type-ahead starts only with more than one row, a sort on a column other than the
			// arrow column, and a letter or digit; setting the text runs the search in
			// flowEdit_TextChanged.
			if(
				dataView.Count>1
				&& Sortable==true
				&& SortedColumn>0
				&& char.IsLetterOrDigit(e.KeyChar)
				)
			{
				flowTimer.Interval=1000;
				flowTimer.Start();
				flowEdit.Visible=true;
				flowEdit.Text=e.KeyChar.ToString();
			}

			base.OnKeyPress (e);
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);
			// Reassigning the current row when the grid gains focus makes it the selected row
			// again.
			this.CurrentRowIndex=this.CurrentCell.RowNumber;
		}

		protected override void OnCurrentCellChanged(EventArgs e)
		{
			base.OnCurrentCellChanged (e);
			Invalidate();	// zaznaczenie rysują kolumny, a Mono odświeża tylko nagłówki wierszy
            if (SelectionChangeEvent != null)
                SelectionChangeEvent(this, new RowEventArg(SelectedData()));
            RefreshChilds();
        }

        protected override void OnDataSourceChanged(EventArgs e)
		{
			// While MergeChanges rebuilds the table, even the base handler is skipped.
			if(!DisableRefreshing)
			{
				base.OnDataSourceChanged (e);
				if(DataSource==null)	// Mono zgłasza zmianę przy każdej zmianie BindingContext
					return;
				RefreshChilds();
				if(DataChangeEvent!=null)
					DataChangeEvent(this, e);
			}
		}

		/// <summary>
		/// Searches the sorted column in view order, unselecting the rows it passes. Ascending, it
		/// stops at the first cell whose upper-case text is not below the typed text: "B" passes
		/// "ANNA" and stops at "BEN". Descending, it compares against the cell's prefix of the
		/// typed length and stops where the typed text is not below it. The loops end before the
		/// last row, so without a match the last row is chosen. Empty text hides the box.
		/// </summary>
		private void flowEdit_TextChanged(object sender, EventArgs e)
		{
			flowTimer.Stop();

			string t=flowEdit.Text.ToUpper();

			if(t.Length<1)
			{
				flowEdit.Visible=false;
				return;
			}
			
			int i;

			int n=dataView.Count-1;
			if(this.SortAscent)
			{
				for(i=0; i<n; i++)
				{
					string cell=this[i, SortedColumn].ToString().ToUpper();
					if(t.CompareTo(cell)<=0)
						break;
					UnSelect(i);
				}
			}
			else
			{
				int l=t.Length;
				for(i=0; i<n; i++)
				{
					string cell=this[i, SortedColumn].ToString().ToUpper();
					if(l<cell.Length)
						cell=cell.Substring(0,l);
					if(t.CompareTo(cell)>=0)
						break;
					UnSelect(i);
				}
			}

			CurrentRowIndex=i;
			// The box is moved over the found cell so the typed text appears in place.
			Rectangle r=GetCellBounds(i, SortedColumn);
			flowEdit.Location=new Point(r.X+1, r.Y);
			flowEdit.Size=r.Size;

			for(; i<n; i++)
			{
				UnSelect(i);
			}

			flowEdit.Focus();
			flowEdit.SelectionStart = flowEdit.Text.Length;
			flowTimer.Start();
		}

		private void flowEdit_KeyUp(object sender, KeyEventArgs e)
		{
			switch(e.KeyData)
			{
				case Keys.Return :
					flowEdit.Visible=false;
					break;
				case Keys.Escape :
					flowEdit.Visible=false;
					break;
				default :
					break;
			}
		}

		/// <summary>
		/// One second after the last keystroke, the box is filled with the current row's full cell
		/// text and the part after the shared case-insensitive prefix is selected, so further
		/// typing replaces it; typing "bo" over "Bob" selects the last letter. The three-second
		/// tick then hides the box and returns focus to the grid.
		/// </summary>
		private void flowTimer_Tick(object sender, EventArgs e)
		{
			flowTimer.Stop();
			if(flowTimer.Interval==1000)//pomagamy uzytkownikowi
			{
				int i;
				int pos=CurrentRowIndex;

				string s=this[pos, SortedColumn].ToString();
				string s1=flowEdit.Text;

			 	for(i=0; i< s1.Length && i< s.Length; i++)
				{
					if( char.ToLower(s1[i])!=char.ToLower(s[i]))
						break;
				}

				// Setting Text raises flowEdit_TextChanged, which searches again for the full text
				// and restarts the timer before the selection below is applied.
				flowEdit.Text=s;
				flowEdit.SelectionStart=i;
				flowEdit.SelectionLength=s.Length-i;
				flowTimer.Interval=3000;
				flowTimer.Start();
			}
			else
			{
				flowEdit.Visible=false;
				this.Focus();					
			}
		}

		/// <summary>
		/// Uses the position saved in OnMouseDown: outside a cell every item is hidden, while on a
		/// cell that cell becomes current and every item is shown.
		/// </summary>
		private void contextMenu1_Popup(object sender, EventArgs e)
		{
			int i;
			if(HitTest(MouseX, MouseY).Type!=DataGrid.HitTestType.Cell)
			{
				for(i=0; i<contextMenu1.MenuItems.Count; i++)
				{
					contextMenu1.MenuItems[i].Visible=false;					
				}
				return;
			}

			int col=HitTest(MouseX, MouseY).Column;
			int row=HitTest(MouseX, MouseY).Row;

			this.CurrentCell=new DataGridCell(row, col);

			for(i=0; i<contextMenu1.MenuItems.Count; i++)
			{
				contextMenu1.MenuItems[i].Visible=true;					
			}
		}

		/// <summary>
		/// The item text equals Name, which is the key RunOperation uses to find the handler.
		/// </summary>
		public void AddOperation(string Name, OpFunction OperationHandler, bool[] VisibleTab)
		{
			Operations.Add(Name, OperationHandler, VisibleTab);
			contextMenu1.MenuItems.Add(Name, new EventHandler(RunOperation));
			this.ContextMenu=contextMenu1;
		}

		public void AddOperation(string Name, OpFunction OperationHandler)
		{
			AddOperation(Name, OperationHandler, null);
		}

		public void AddOperationSeparator()
		{
			// A "-" item draws as a separator line and is never clicked, so RunOperation never
			// sees it.
			contextMenu1.MenuItems.Add("-");
		}

		/// <summary>
		/// Finds the handler by the clicked item's text and passes the grid as the sender.
		/// </summary>
		private void RunOperation(object sender, EventArgs arg)
		{
			Operations[((MenuItem)sender).Text]
			(this, new EventArgs());
		}
	}
}
