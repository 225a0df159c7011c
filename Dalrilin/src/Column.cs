using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Dalrilin
{
	/// <summary>
	/// Opis kolumny w tabeli
	/// </summary>
	public class Column
	{
		// kolejność kolumn w tabeli
		public int Number;
		// etykieta w nagłowku tabeli
		public string Caption;
		// Nazwa kolumny
		public string Name;
		// Nazwa tabeli(encji)
		public string Table;
		// minimalna szerokość kolumny. Kiedy Width=0 kolumna jest ukryta.
		public int Width;
		// szerokość domyślna
		public int DefWidth;
		// zapas na prawo od najdłuższego tekstu
		public int CellPadding;
		// tablica aktualnych wartości
		public string[] Posibilities;
		// obiekt wyposażony w wektor ikon. Jeśli istnieje wyświetla grafikę, jeśli nie tekst
		public ImageList Images;
		// czy kolumna ma możliwość filtrowania
		public bool Filtrable;
		// typ wartości
		public Type Type;
		// czcionka w nagłówku
		public Font Font;
		// Formatowanie Wyświetlania Danych
		public DataExpose DataView;
		// wzorzec tekstu przy filtrowaniu
		public string RegExpPattern;
		public string StringFormat;		// "d2"
		public StringAlignment StringAlignment;
		// aktualizacja obiektu wyświetlającego bez konieczności powtórnego wywołania Refresh
		public bool RealTimeRefresh = false;
		// wskaźnik do obiektu zawierającego filtr dla danej kolumny
		public Dalrilin.Filter ChildFilter;
		// nazwa filtra dla tej kolumny jeśli istnieje
		public string ChildFilterName;
	}
	
	/// <summary>
	/// Kolekcja obiektów klasy Column
	/// </summary>
	public class ColumnColection : CollectionBase
	{
		/// <summary>
		/// Kolekcja obiektów określająca relacje pomiędzy tabelami
		/// </summary>
		public class RelationCollection : System.Collections.CollectionBase
		{
			public ColumnColection mother;
			
			/// <summary>
			/// Uses mother.MainTableName as it is at call time, so MainTableName must be set before
			/// this overload runs.
			/// </summary>
			public virtual void Add(string mField, string sTable, string sField)
			{
				List.Add( new Relation("LEFT", mother.MainTableName, mField, sTable, sField ));
			}

			public virtual void Add(string mTable, string mField, string sTable, string sField)
			{
				List.Add( new Relation("LEFT", mTable, mField, sTable, sField ));
			}

			public virtual void Add(string RelationType, string mTable, string mField, string sTable, string sField)
			{
				List.Add( new Relation(RelationType, mTable, mField, sTable, sField ));
			}

			/// <summary>
			/// Each relation wraps the string built so far, so relations are applied in the order
			/// they were added and the first one joins directly to MainTable.
			/// </summary>
			public string GetRelationsString(string MainTable)
			{
				string str = MainTable;
				foreach(Relation rel in this)
				{
					str=rel.BuildRelationsString(str);
				}
				return str;
			}

			/// <summary>
			/// Relacja pomiędzy dwiema tabelami
			/// </summary>
			private class Relation
			{
				public string rType;
				public string mTable;
				public string mField;
				public string sTable;
				public string sField;

				public Relation(string rType, string MainTable, string MainField, string SecondTable, string SecondField)
				{
					this.rType = rType;
					mTable = MainTable;
					mField = MainField;
					sTable = SecondTable;
					sField = SecondField;
				}

				/// <summary>
				/// Example: str "Orders", rType "LEFT", Orders.CustId to Cust.Id gives " (Orders
				/// LEFT JOIN Cust ON Orders.CustId=Cust.Id)".
				/// </summary>
				public string BuildRelationsString(string str)
				{
					string join = " (" + str + " " + rType + " JOIN " + sTable;
					join = join + " ON " + mTable + "." + mField;
					join = join + "=" + sTable + "." + sField + ")";
					return join;
				}
			}
		}

		/// <summary>
		/// Czy obiekt dzieli się na wiele tabel?
		/// </summary>
		public ColumnColection.RelationCollection Relations;

		/// <summary>
		/// Główna tabela w obiekcie
		/// </summary>
		public string MainTableName;

		public ColumnColection()
		{
			Relations = new ColumnColection.RelationCollection();
			Relations.mother = this;
		}

		/// <summary>
		/// Number is the position in the list, so indexing by number follows the order of Add
		/// calls. Type must be set, or ToString throws.
		/// </summary>
		public virtual void Add(Column NewColumn)
		{
			NewColumn.Number = List.Count;
			switch(NewColumn.Type.ToString())
			{
				case "System.String": NewColumn.StringAlignment = StringAlignment.Near; break;
				case "System.DateTime": NewColumn.StringFormat = "yyyy-MM-dd"; NewColumn.StringAlignment = StringAlignment.Far; break;
				case "System.Decimal": NewColumn.StringFormat = "{0:C}"; NewColumn.StringAlignment = StringAlignment.Far; break;
				case "System.Int16": NewColumn.StringAlignment = StringAlignment.Far; break;
				case "System.Int32": NewColumn.StringAlignment = StringAlignment.Far; break;
				case "System.Int64": NewColumn.StringAlignment = StringAlignment.Far; break;
				case "System.Single": NewColumn.StringAlignment = StringAlignment.Far; break;
				case "System.Double": NewColumn.StringAlignment = StringAlignment.Far; break;
				default: NewColumn.StringAlignment = StringAlignment.Far; break;
			}

			List.Add(NewColumn);
		}

		/// <summary>
		/// Duplicates are checked by Name only. A duplicate shows a message and is not added.
		/// </summary>
		public void Add(string Name, string Table, Type Type)
		{
			foreach(Column c in this)
				if(Name==c.Name)
				{
					MessageBox.Show("Column '"+Name+"' already exist");
					return;
				}

			Column col = new Column();
			col.Name = Name; 
			col.Table = Table; 
			col.Type = Type;
			Add(col); 
		}

		public void SetPattern(string Name, string StringFormat)
		{
			this[Name].StringFormat = StringFormat;
		}

		public void SetPattern(string Name, string StringFormat, StringAlignment StringAlignment)
		{
			this[Name].StringFormat = StringFormat;
			this[Name].StringAlignment = StringAlignment;
		}

		public void ShowColumn(string Name, string Caption, int Width, bool Filtrable, Font Font)
		{
			Column c = this[Name];
			c.Caption = Caption;
			c.Width = Width;
			c.DefWidth = Width;
			c.Filtrable = Filtrable;
			c.Font = Font;
		}

		public void SetImageColumn(string Name, string Caption, int Width, bool Filtrable, ImageList Images)
		{
			Column c = this[Name];
			c.Caption = Caption;
			c.Width = Width;
			c.DefWidth = Width;
			c.Filtrable = Filtrable;
			c.Images = Images;
		}
		//ustala właściwości kolumn w głównej tabeli
		//właściwości są przechowywane w osobnym obiekcie kolumny
		public void BindColumn(bool RealTimeRefresh, string Name, Control DataView, string NullValue)
		{
			TextExpose e = new TextExpose(DataView);
			e.NullValue = NullValue;

			Column column = this[Name];
			// A column's StringFormat is copied only at bind time, so SetPattern must come before
			// BindColumn to take effect.
			if(column.StringFormat!= null) e.StringFormat = column.StringFormat;

			//Try to set Aligment of the label
			if(DataView.GetType().ToString()=="System.Windows.Forms.Label")
			{
				if(column.StringAlignment==StringAlignment.Center)
					((Label)DataView).TextAlign=System.Drawing.ContentAlignment.TopCenter;
				else if(column.StringAlignment==StringAlignment.Near)
					((Label)DataView).TextAlign=System.Drawing.ContentAlignment.TopLeft;
				else if(column.StringAlignment==StringAlignment.Far)
					((Label)DataView).TextAlign=System.Drawing.ContentAlignment.TopRight;
			}

			if(column.RegExpPattern!= null) e.SetFilter(column.RegExpPattern);

			column.DataView = e;
			column.RealTimeRefresh = RealTimeRefresh;
		}

		//ustala właściwości kolumn w głównej tabeli
		//właściwości są przechowywane w osobnym obiekcie kolumny
		public void BindColumn(bool RealTimeRefresh, string Name, Control DataView)
			{ BindColumn(RealTimeRefresh, Name, DataView, ""); }

		//ustala właściwości kolumn w głównej tabeli
		//właściwości są przechowywane w osobnym obiekcie kolumny
		public void BindColumn(string Name, ComboBox DataView)
		{ this[Name].DataView = new EnumExpose(DataView); }
		
		//ustala właściwości kolumn w głównej tabeli
		//właściwości są przechowywane w osobnym obiekcie kolumny
		public void BindColumn(string Name, DateTimePicker DataView)
		{ this[Name].DataView = new DateExpose(DataView); }
		
		//ustala właściwości kolumn w tabeli np podrzędnej w wyniku relacji
		//właściwości są przechowywane w osobnym obiekcie kolumny
		//argument Name powyższych proceduri zastępowany jest nazwą klasy.kolumny
		public void BindColumn(string Name, ComboBox DataView, string DataRelationIDField, string dstIDField)
		{
			// Also adds an Int64 column named "MainTable.Field" bound to the same combo, so the id
			// and the shown text share one control. It has Width 0, so it stays hidden. Binding
			// the same relation field twice shows the duplicate message.
			this[Name].DataView = new EnumExpose(DataView);
			Relations.Add(DataRelationIDField, this[Name].Table, dstIDField);

			string UnicalName = MainTableName + "." + DataRelationIDField;
			Add(UnicalName, MainTableName, System.Type.GetType("System.Int64"));	
			this[UnicalName].DataView = new EnumExpose(DataView);
		}

		public void BindColumn(string Name, Instynkt DataView, string DataRelationIDField, string dstIDField)
		{
			this[Name].DataView = DataView;
			Relations.Add(DataRelationIDField, this[Name].Table, dstIDField);

			string UnicalName = MainTableName + "." + DataRelationIDField;
			Add(UnicalName, MainTableName, System.Type.GetType("System.Int64"));	
			this[UnicalName].DataView = DataView;
		}

		public virtual Column this[int index]
		{
			get
			{
				foreach(Column c in this)
				{
					if(index==c.Number)
						return c;
				}
				string str = "Try get column " + index;
				str = str + "/" + Count + " from " + MainTableName;
				throw new DalrilinException(str)	;
			}
		}

		// column index is translated to table.column name
		public virtual Column this[string name]
		{
			get
			{
				// the first column (the id) answers only to its own name, so "id" finds a column
				// named "id" before the first column "table.id"
				string secondname = null;
				foreach(Column c in this)
				{
					if(name==c.Name)
						return c;
					if(secondname==null)	secondname = c.Table+"." + name;
					else
					{
						if(secondname==c.Name)
							return c;
					}
				}
				throw new DalrilinException("Try get column " + name + " from " + MainTableName);
			}
		}

		/// <summary>
		/// n counts visible columns only (Width &gt; 0). Example: widths 0, 50, 40 and n = 1 return
		/// the third column's name.
		/// </summary>
		public virtual string VisibleName(int n)
		{
			for(int c=0; c<Count; c++)
			{
				if(((Column)List[c]).Width>0)
					n--;

				if(n<0)
					return ((Column)List[c]).Name;
			}
			throw new DalrilinException("Try get visible column " + n + " from " + MainTableName);
		}

		/// <summary>
		/// Gives the number of visible columns before Name. A hidden column therefore gets the
		/// index of the next visible one.
		/// </summary>
		public virtual int VisibleNumber(string Name)
		{
			int j=0;
			for(int c=0; c<Count; c++)
			{
				if(((Column)List[c]).Name==Name)
					return j;

				if(((Column)List[c]).Width>0)
					j++;
			}
			throw new DalrilinException("Try get column " + Name + " from " + MainTableName);
		}

		/// <summary>
		/// data is indexed by list position, so its order must match the order of Add calls and its
		/// length must be at least Count. Columns with no DataView are skipped.
		/// </summary>
		public void CopyToControls(object[] data, bool Editable)
		{
			for(int i=0; i<Count; i++)
			{
				Column col = (Column)List[i];
				if(col.DataView!=null)
				{
					col.DataView.SetValue(data[i], col.Type);
					col.DataView.Editable = Editable;
				}
			}
		}

		/// <summary>
		/// i advances for unbound columns too, so their slots in data keep their old values.
		/// </summary>
		public void CopyFromControls(object[] data)
		{
			int i=0;
			foreach(Column col in this)
			{
				if(col.DataView!=null)
					data[i] = col.DataView.GetValue(col.Type);
				i++;
			}
		}
	}
}
