/*
 * Builds a modal dialog that shows one row per filterable column, picking the row type from the
 * column's runtime type: text, number, enum list or date. When the user confirms, each row adds
 * its condition to a shared string, the conditions are joined with AND, and the result is stored
 * in filter.FilterString. Rows are stacked 30 pixels apart, and the OK/Close panel goes below the
 * last one. The form's height comes from the summed row heights. A static counter gives every
 * panel and control a tab index in the order it is created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Dalrilin
{
	/// <summary>
	/// Formularz wyświetlany po wyborze w menu ustawień filtrów 
	/// </summary>
	public class FilterForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Static, so the value keeps growing across every FilterForm created in the process; each
		/// control takes the next number, so tab order follows creation order.
		/// </summary>
		private static int tabnr = 0;
		/// <summary>
		/// Rows in creation order, which is also the order their conditions appear in the final
		/// string.
		/// </summary>
		private FilterControlCollection filters;	
		private System.ComponentModel.Container components;
		/// <summary>
		/// Receives the result in OpenFilter, so it must be assigned before that call.
		/// </summary>
		public Dalrilin.Filter filter;

		/// <summary>
		/// Captured once at construction and shared with every DateControl, so "bieżący
		/// dzień/miesiąc/rok" mean the moment the form was built, not the moment of confirmation.
		/// </summary>
		public DateTime now = DateTime.Now;

		public FilterForm(ColumnColection Columns)
		{
			InitializeComponent();

			// Top edge of the next row; it grows by 30 per row created, so the button panel lands
			// right under the last row.
			int y = 5;
			filters = new FilterForm.FilterControlCollection();

			//w petli wyznaczane sa odpowiednie pola filtrow z obslugami 
			//przeznaczonymi do obslugi kazdego typu pola
			foreach(Column col in Columns)
			{
				// Columns not marked filterable get no row and take no vertical space.
				if(col.Filtrable)
				{
					// Matching is on the full type name; Decimal, Double, Int64 and Int32 all get
					// the same numeric row.
					switch( col.Type.ToString() )
					{
						case "System.String":
							{
								TextControl tc = new TextControl();
								tc.Create(y, col.Name, col.Caption);
								this.Controls.Add(tc.FilterPanel);	filters.Add(tc);
							}break;

						case "System.Decimal":
							{
								NumberControl nc = new NumberControl();
								nc.Create(y, col.Name, col.Caption);
								this.Controls.Add(nc.FilterPanel);	filters.Add(nc);
							}break;

						case "System.Double":
							{
								NumberControl nc = new NumberControl();
								nc.Create(y, col.Name, col.Caption);
								this.Controls.Add(nc.FilterPanel);	filters.Add(nc);
							}break;

						case "System.Int64":
							{
								NumberControl nc = new NumberControl();
								nc.Create(y, col.Name, col.Caption);
								this.Controls.Add(nc.FilterPanel);	filters.Add(nc);
							}break;

						case "System.Int32":
							{
								NumberControl nc = new NumberControl();
								nc.Create(y, col.Name, col.Caption);
								this.Controls.Add(nc.FilterPanel);	filters.Add(nc);
							}break;

						// Int16 with a Posibilities array is treated as an enumeration whose
						// stored value is the array index; without the array it falls back to a
						// numeric row.
						case "System.Int16":
							if(col.Posibilities!=null)
							{
								// obsluga enumów
								EnumControl ec = new EnumControl();
								ec.Create(y, col.Name, col.Caption);
								ec.AddNames(col.Posibilities);
								this.Controls.Add(ec.FilterPanel);	filters.Add(ec);
							}
							else
							{
								NumberControl nc = new NumberControl();
								nc.Create(y, col.Name, col.Caption);
								this.Controls.Add(nc.FilterPanel);	filters.Add(nc);
							}
							break;

							// date control dla typu DateTime
						case "System.DateTime":
							{
								DateControl dc = new DateControl();
								// Gives the row the form's shared timestamp, which its relative
								// options later use as "today".
								dc.now = now;
								dc.Create(y, col.Name, col.Caption);
								this.Controls.Add(dc.FilterPanel);	filters.Add(dc);
							}break;

						// other types get no panel and take no row
						default: continue;
					}
					// Reached only after a row was added, because the default branch uses continue
					// and skips it.
					y+=30;
				}	
			}
			// dodaje Button, OK i anuluj
			Panel p = new Panel();
			p.Location = new System.Drawing.Point(0, y);
			p.Size = new System.Drawing.Size(400, 40);
			p.TabIndex = tabnr++;
			p.TabStop = false;

			Button b = new Button();
			// Setting DialogResult on the buttons is enough for ShowDialog to close and return
			// that value without any click handler.
			b.DialogResult = DialogResult.OK;
			b.Location = new System.Drawing.Point(20, 3);
			b.Size = new System.Drawing.Size(80, 24);
			b.Text = "Zatwierdź";
			p.Controls.Add(b);

			b = new Button();
			b.DialogResult = DialogResult.Cancel;
			b.Location = new System.Drawing.Point(300, 3);
			b.Size = new System.Drawing.Size(80, 24);
			b.Text = "Zamknij";
			p.Controls.Add(b);

			this.Controls.Add(p);

			this.Width = 400;
			// Each row panel is 30 high; the extra 70 covers the 40-pixel button panel plus the
			// window frame, e.g. 3 rows give 90+70=160. Equal minimum and maximum sizes fix the
			// window size.
			this.Height = filters.GetHeight() + 70;
			MinimumSize = new System.Drawing.Size(400, Height);
			MaximumSize = new System.Drawing.Size(400, Height);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;		
		}

		//obsluga naciśnięcia Enter i Escape
		private void FilterForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is set in InitializeComponent, so these keys reach the form even while a
			// child control has focus. Plain Enter does nothing here; only Ctrl+Enter confirms.
			switch(e.KeyCode)
			{
				case Keys.Return: 
					if(e.Control)
					{
						this.DialogResult = DialogResult.OK;
						this.Close();
					}
					break;
				case Keys.Escape: this.DialogResult = DialogResult.Cancel;
					this.Close();
					break;
			}
		}

		// wywołanie formularza i ustawienie filtrów
		public void OpenFilter()
		{
			// On Cancel or Escape the previous FilterString is left unchanged.
			if(this.ShowDialog() == DialogResult.OK)
				filter.FilterString = filters.GetFilterString();
		}

		#region interna klasa filtrów oraz ich kolekcji
/// <summary>
/// Klasa FilterControl 
/// zarządza filtrem, stanowi wzorzec kontrolki
/// </summary>
		private abstract class FilterControl
		{
			protected string ColumnName;
			public Panel FilterPanel;
			protected ComboBox FilterCombo;
			protected Label FilterLabel;

			/// <summary>
			/// Builds the panel, label and operator combo but adds none of them to the panel; each
			/// subclass calls this first and then adds the label, the combo and its own inputs
			/// itself.
			/// </summary>
			public virtual void Create(int y, string Name, string Caption)
			{
				ColumnName = Name;

				FilterPanel = new Panel();
				FilterPanel.Location = new System.Drawing.Point(0, y);
				FilterPanel.Size = new System.Drawing.Size(400, 30);
				FilterPanel.TabIndex = tabnr++;
				this.FilterPanel.TabStop = false;

				FilterLabel = new Label();
				FilterLabel.Location = new System.Drawing.Point(10, 3);
				FilterLabel.Size = new System.Drawing.Size(70, 30);
				FilterLabel.Text = Caption;
				FilterLabel.TabIndex = tabnr++;
				FilterLabel.TabStop = false;

				FilterCombo = new ComboBox();
				FilterCombo.DropDownStyle = ComboBoxStyle.DropDownList;;
				FilterCombo.Location = new System.Drawing.Point(80, 3);
				FilterCombo.Size = new System.Drawing.Size(80, 20);
				FilterCombo.TabIndex = tabnr++;
				FilterCombo.TabStop = true;
			}

			/// <summary>
			/// Both width queries ignore MinWidth and return 100, so SetSizing gives every row a
			/// 100-pixel label and a 100-pixel combo.
			/// </summary>
			public int GetLabelWidth(int MinWidth)
			{
				return 100;
			}

			public int GetComboWidth(int MinWidth)
			{
				return 100;
			}


			public void SetSize(int LabelWidth, int ComboWidth)
			{
				FilterCombo.Size = new System.Drawing.Size(ComboWidth, 24);
				FilterLabel.Size = new Size(LabelWidth, FilterLabel.Size.Height);
			}

			/// <summary>
			/// Takes the accumulated query and returns it unchanged when the row has no condition;
			/// otherwise it appends " AND " (only if the query is non-empty) followed by its own
			/// condition.
			/// </summary>
			public abstract string GetFilterString(string query);
		}

/// <summary>
/// Klasa TextControl rozszerza FilterControl w sekcji string
/// </summary>
		private class TextControl : FilterControl
		{
			private TextBox text;

			public override void Create(int y, string Name, string Caption)
			{
				base.Create(y, Name, Caption);

				text = new TextBox();
				text.Location = new System.Drawing.Point(170, 3);
				text.Size = new System.Drawing.Size(200, 20);
				text.TabIndex = tabnr++;
				text.TabStop = true;

				FilterCombo.Items.Add("zawiera");
				FilterCombo.Items.Add("jest równe");
				FilterCombo.Items.Add("zaczyna się od");
				FilterCombo.Items.Add("kończy się na");
				FilterCombo.SelectedIndex = 0;

				FilterPanel.Controls.Add(text);
				FilterPanel.Controls.Add(FilterCombo);
				FilterPanel.Controls.Add(FilterLabel);
			}

			public override string GetFilterString(string query)
			{
				// An empty box adds no condition. Single quotes are doubled so the value stays
				// inside the SQL literal, e.g. O'Neil becomes O''Neil.
				string str = text.Text;
				if(str=="") return query;
				str = str.Replace("'", "''");

				if(query!="") query += " AND ";
				query = query + ColumnName + " LIKE '";
				// Combo index picks the wildcard placement: with "ab", index 0 gives Name LIKE
				// '%ab%', 1 gives 'ab', 2 gives 'ab%' and 3 gives '%ab'.
				switch(FilterCombo.SelectedIndex)
				{
					case 0: query = query + "%" + str + "%"; break;
					case 1: query = query + str; break;
					case 2: query = query + str + "%"; break;
					case 3: query = query + "%" + str; break;
				}
				query = query + "'";
				return query;
			}
		}


/// <summary>
/// Klasa NumberControl rozszerza FilterControl w sekcję liczby całkowitej
/// </summary>
		private class NumberControl : FilterControl
		{
			private TextBox num1;
			private TextBox num2;

			public override void Create(int y, string Name, string Caption)
			{
				base.Create(y, Name, Caption);

				num1 = new TextBox();
				num1.Location = new System.Drawing.Point(170, 3);
				num1.Size = new System.Drawing.Size(60, 20);
				num1.TextChanged += new System.EventHandler(num_TextChanged);
				num1.TabIndex = tabnr++;
				num1.TabStop = true;

				num2 = new TextBox();
				num2.Location = new System.Drawing.Point(240, 3);
				num2.Size = new System.Drawing.Size(60, 20);
				num2.Visible = false;
				num2.TextChanged += new System.EventHandler(num_TextChanged);
				num2.TabIndex = tabnr++;
				num2.TabStop = true;

				FilterCombo.Items.Add("równe");
				FilterCombo.Items.Add("większe od");
				FilterCombo.Items.Add("mniejsze od");
				FilterCombo.Items.Add("pomiędzy");
				FilterCombo.SelectedIndex = 0;
				FilterCombo.SelectedIndexChanged += new System.EventHandler(FilterCombo_IndexChanged);

				FilterPanel.Controls.Add(num2);
				FilterPanel.Controls.Add(num1);
				FilterPanel.Controls.Add(FilterCombo);
				FilterPanel.Controls.Add(FilterLabel);
			}

			private void FilterCombo_IndexChanged(object sender, System.EventArgs e)
			{
				// The second box is needed only for "pomiędzy" (index 3).
				if(FilterCombo.SelectedIndex<3)		num2.Visible = false;
				else								num2.Visible = true;
			}			

			/// <summary>
			/// Rebuilds the text from its digits alone, e.g. "12a3" becomes "123", then restores
			/// the caret. Any nested call caused by assigning Text finds only digits and changes
			/// nothing more. Because only digits survive, decimal.Parse below never sees a sign or
			/// a separator.
			/// </summary>
			private void num_TextChanged(object sender, System.EventArgs e)
			{
				char[] str = {'0','1','2','3','4','5','6','7','8','9'};
				TextBox txtbox = (TextBox)sender;				
				int pos = txtbox.SelectionStart;
				string txt = txtbox.Text;				
				string rez = "";

				for(int i=0; i<txt.Length; i++)
					for(int j=0; j<str.Length; j++)	
				{
					if(txt[i]==str[j])
					{
						rez = rez + txt[i];
						break;
					}
				}
				txtbox.Text = rez;
				txtbox.SelectionStart = pos;
			}

			public override string GetFilterString(string query)
			{
				// Indices 0–2 of this array match combo items 0–2, e.g. index 1 with "5" on column
				// Price gives Price>=5. Index 3 is built separately as an inclusive range: "5" and
				// "9" give Price>=5 AND Price<=9.
				string[] op = {"=", ">=", "<="};
				int opNr = FilterCombo.SelectedIndex;
				
				if(num1.Text=="") return query;
				if(opNr==3)
					if(num2.Text=="") return query;

				decimal n1 = decimal.Parse(num1.Text);

				if(query!="") query += " AND ";
				query += ColumnName;

				if(opNr<3)	query = query + op[opNr] + n1;
				else
				{
					decimal n2 = decimal.Parse(num2.Text);
					query = query + ">=" + n1 + " AND " + ColumnName + "<=" + n2;
				}

				return query;
			}
		}

/// <summary>
/// Klasa EnumControl rozszerza FilterControl w sekcji wyli, czyli zbioru tekstów
/// reprezentowanych przez liczby całkowite
/// </summary>
		private class EnumControl : FilterControl
		{
			private ComboBox combo;

			public override void Create(int y, string Name, string Caption)
			{
				base.Create(y, Name, Caption);

				combo = new ComboBox();
				combo.DropDownStyle = ComboBoxStyle.DropDownList;
				combo.Location = new System.Drawing.Point(170, 3);
				combo.Size = new System.Drawing.Size(100, 20);

				FilterCombo.Items.Add("równy");
				FilterCombo.SelectedIndex = 0;

				FilterPanel.Controls.Add(combo);
				FilterPanel.Controls.Add(FilterCombo);
				FilterPanel.Controls.Add(FilterLabel);
			}

			public void AddNames(string[] names)
			{
				// "Wszystkie" takes index 0 and means no condition, which shifts every name up by
				// one position in the combo.
				combo.Items.Add("Wszystkie");
				for(int i=0; i<names.Length; i++)
					combo.Items.Add(names[i]);
				combo.SelectedIndex = 0;
			}


			public override string GetFilterString(string query)
			{
				int i=combo.SelectedIndex;
				if(i==0) return query;

				if(query!="") query += " AND ";
				// Subtracting 1 undoes that shift, so the condition uses the name's index in
				// Posibilities. For example, with names {a, b}, choosing b (combo index 2) gives
				// Col=1.
				query = query + ColumnName + "=" + (i-1);
				return query;
			}
		}

/// <summary>
/// Klasa DateControl rozszerza FilterControl w sekcji czas
/// </summary>
		private class DateControl : FilterControl
		{
			public DateTime now;

			private DateTimePicker date1;
			private DateTimePicker date2;

			public override void Create(int y, string Name, string Caption)
			{
				base.Create(y, Name, Caption);
				
				date1 = new DateTimePicker();
				date1.Format = DateTimePickerFormat.Custom;
				date1.Location = new System.Drawing.Point(170, 3);
				date1.Size = new System.Drawing.Size(100, 20);
				date1.Visible = false;

				date2 = new DateTimePicker();
				date2.Format = DateTimePickerFormat.Custom;
				date2.Location = new System.Drawing.Point(280, 3);
				date2.Size = new System.Drawing.Size(100, 20);
				date2.Visible = false;

				FilterCombo.Items.Add("wszystkie");
				FilterCombo.Items.Add("bieżący dzień");
				FilterCombo.Items.Add("bieżący miesiąc");
				FilterCombo.Items.Add("bieżący rok");
				FilterCombo.Items.Add("dowolny dzień");
				FilterCombo.Items.Add("dowolny miesiąc");
				FilterCombo.Items.Add("dowolny rok");
				FilterCombo.Items.Add("dowolny okres");
				FilterCombo.SelectedIndex = 0;
				FilterCombo.SelectedIndexChanged += new System.EventHandler(FilterCombo_IndexChanged);

				FilterPanel.Controls.Add(date2);
				FilterPanel.Controls.Add(date1);
				FilterPanel.Controls.Add(FilterCombo);
				FilterPanel.Controls.Add(FilterLabel);
			}

			private void FilterCombo_IndexChanged(object sender, System.EventArgs e)
			{
				int opNr = FilterCombo.SelectedIndex;
				// Options 0–3 need no picker. Options 4–6 show only date1, with a format for a
				// day, month or year. Option 7 shows both pickers for a range.
				if(opNr<4)
				{
					date1.Visible = false;
					date2.Visible = false;
					return;
				}

				date1.Visible = true;
				date2.Visible = false;

				switch(opNr)
				{
					case 4: date1.CustomFormat = "yyy-MM-dd"; date1.ShowUpDown = false; break;
					case 5: date1.CustomFormat = "yyy-MMMM"; date1.ShowUpDown = true; break;
					case 6: date1.CustomFormat = "yyy"; date1.ShowUpDown = true; break;
					case 7: date1.CustomFormat = "yyy-MM-dd"; date1.ShowUpDown = false;
						date2.CustomFormat = "yyy-MM-dd"; date2.Visible = true; break;
				}
			}


			public override string GetFilterString(string query)
			{
				int opNr = FilterCombo.SelectedIndex;
				if(opNr==0) return query;

				if(query!="") query += " AND ";
 
				// Each option sets a half-open range [st, en) that is written as Column>='st' AND
				// Column<'en'.
				DateTime st = DateTime.MinValue;
				DateTime en = DateTime.MaxValue;

				switch(opNr)
				{
					// Subtracting TimeOfDay gives midnight of the shared timestamp. For the month
					// and year options, AddDays(1-Day) moves to day 1 (day 17 plus -16 gives day
					// 1), and AddMonths(1-Month) moves to January.
					case 1: st = now.Subtract(now.TimeOfDay);
						en = st.AddDays(1);
						break;
					case 2:	st = now.Subtract(now.TimeOfDay);
						st = st.AddDays(1-st.Day);
						en = st.AddMonths(1);
						break;
					case 3:	st = now.Subtract(now.TimeOfDay);
						st = st.AddDays(1-st.Day);
						st = st.AddMonths(1-st.Month);
						en = st.AddYears(1);
						break;
					
					// date1.Value may carry a time of day, but ToShortDateString below keeps only
					// the date part.
					case 4: st = date1.Value;
						en = st.AddDays(1);	
						break;
					case 5:	st = date1.Value.AddDays(1-date1.Value.Day);
						en = st.AddMonths(1);
						break;
					case 6:	st = date1.Value.AddDays(1-date1.Value.Day);
						st = st.AddMonths(1-st.Month);
						en = st.AddYears(1);
						break;
					case 7: st = date1.Value;
						// Adding one day to date2 makes the exclusive end include all of the last
						// chosen day.
						en = date2.Value.AddDays(1);
						break;
				}

				query = query + ColumnName + ">='" + st.ToShortDateString() + "'";
				query += " AND ";
				query = query + ColumnName + "<'" + en.ToShortDateString() + "'";
				return query;
			}
		}


		/// <summary>
		/// Singly linked list that always ends in an empty node. Add fills that trailing node and
		/// appends a new empty one, so every loop stops at the node whose next is null and never
		/// reads its empty here.
		/// </summary>
		private class FilterControlCollection
		{
/// <summary>
/// Implementacja obsługi listy FilterControl
/// </summary>
		private class Lista
			{
				public FilterControl here;
				public Lista next;
			}

			private Lista first;

			public FilterControlCollection()
			{
				first = new Lista();
			}

			public void Add(FilterControl fc)
			{
				Lista list = first;
				while(list.next!=null) list=list.next;
				list.here = fc;
				list.next = new Lista();
			}

			/// <summary>
			/// Works in two passes: the first gathers label and combo widths across all rows, and
			/// the second applies the same widths to every row.
			/// </summary>
			public void SetSizing()
			{
				int lw = 0;
				int cw = 0;
				Lista list = first;
				while(list.next!=null)
				{
					lw = list.here.GetLabelWidth(lw);
					cw = list.here.GetComboWidth(cw);
					list=list.next;
				}

				list = first;
				while(list.next!=null)
				{
					list.here.SetSize(lw, cw);
					list=list.next;
				}
			}

			/// <summary>
			/// Adds up the row panel heights; the constructor uses this to size the form, and it is
			/// 0 when no column is filterable.
			/// </summary>
			public int GetHeight()
			{
				int height=0;
				for(Lista list=first; list.next!=null; list=list.next)
					height += list.here.FilterPanel.Height;
				return height;
			}

			/// <summary>
			/// Passes the growing string through every row in insertion order; rows with no
			/// condition leave it unchanged, so an empty result means no filter.
			/// </summary>
			public string GetFilterString()
			{
				string query="";
				for(Lista list=first; list.next!=null; list=list.next)
					query = list.here.GetFilterString(query);
				return query;
			}
		}

		#endregion

		/// <summary>
		/// Zwolnienie wszystkich zasobów używanych przez tą procedurę.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed resources are disposed only when called from Dispose, not from a finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Wymagana metoda obsługi projektanta - nie należy modyfikować
		/// jej zawartości w edytorze kodu.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// FilterForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 271);
			this.KeyPreview = true;
			this.Name = "FilterForm";
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FilterForm_KeyUp);
		}
		#endregion
	}
}
