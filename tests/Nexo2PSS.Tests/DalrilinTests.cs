using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Dalrilin;
using MySqlConnector;
using Xunit;
using static Nexo2PSS.Tests.TestSupport;

namespace Nexo2PSS.Tests
{
	/// <summary>The Dalrilin library's grids, filter dialog and lookup box against the example's database DalrilinDemo.</summary>
	public class DalrilinTests
	{
		const string Cs = "Server=127.0.0.1;Port=3306;Database=DalrilinDemo;User ID=dalrilin;Password=dalrilin";
		const string Visible = "(status IS NULL OR status=0 OR status>=3)";

		static object Sql(string sql)
		{
			using (var connection = new MySqlConnection(Cs))
			{
				connection.Open();
				return new MySqlCommand(sql, connection).ExecuteScalar();
			}
		}

		static Source Mother(long user = 1, long group = 2) => new Source(Cs)
		{
			CurrentUser = new UserDescription { Id = user, GroupId = group },
			PrivilegeTableName = "uprawnienia", PrivilegeTable_Code = "kod", PrivilegeTable_Access = "dostep",
			PrivilegeTable_Id = "uzytkownik", PrivilegeTable_Type = "typ"
		};

		// the example's grid over towary, shown in a form
		static Grid ShownGrid(string prefs = null)
		{
			var grid = new Grid { Dock = DockStyle.Fill, RegisterPrefsPath = prefs };
			var form = new Form { ClientSize = new Size(700, 300) };
			form.Controls.Add(grid);
			grid.SetConnection(Mother());
			grid.SetTable("towary", "id", "stamp", "status");
			grid.SetSort("towary.id");
			foreach (var c in new[] { ("nazwa", typeof(string)), ("cena", typeof(decimal)), ("ilosc", typeof(int)), ("dostawa", typeof(DateTime)), ("rodzaj", typeof(short)) })
			{
				grid.AddColumn(c.Item1, "towary", c.Item2);
				grid.ShowColumn(c.Item1, c.Item1, 100, true, null);
			}
			grid.Connection.Columns["rodzaj"].Posibilities = new[] { "meble", "chemia", "narzędzia" };
			grid.SetTableName("towary");
			Assert.True(grid.Create());
			form.Show();
			Application.DoEvents();
			return grid;
		}

		// The details form's controls give a field back in the type its column asks for, an
		// empty box as zero, and a checked combo box is read as a control.
		[Fact]
		public void Expose_GetValue_GivesColumnType()
		{
			var combo = new ComboBox();
			combo.Items.AddRange(new object[] { "meble", "chemia", "narzędzia" });
			combo.SelectedIndex = 1;
			Assert.Empty(Answer(f => { }, () =>
			{
				Assert.Equal(2L, (long)new EnumExpose(combo).GetValue(typeof(long)));
				Assert.Equal((short)1, (short)new EnumExpose(combo).GetValue(typeof(short)));
				var day = new DateTime(2024, 5, 6, 7, 8, 9);
				Assert.Equal(day, DateTime.Parse((string)new DateExpose(new DateTimePicker { Value = day }).GetValue(typeof(string))));
				Assert.Equal(0m, new NumberExpose(new TextBox()).GetValue(typeof(decimal)));
				Assert.Equal(0L, new TextExpose(new TextBox()).GetValue(typeof(long)));
				var text = new TextExpose(combo);
				text.SetFilter("^[a-z]+$");
				Call(text, "CheckText", combo, EventArgs.Empty);
			}));
		}

		// Create shows every visible row of the table; an UPDATE by another client appears on
		// the next synchronization, and the grid still follows clicks afterwards.
		[Fact]
		public void GridCreate_ShowsRows_FollowsOtherClients()
		{
			var grid = ShownGrid();
			Assert.Same(grid.dataView, grid.DataSource);
			Assert.Equal(Convert.ToInt32(Sql("SELECT COUNT(*) FROM towary WHERE " + Visible)), grid.BindingContext[grid.dataView].Count);
			Assert.Equal(Sql("SELECT nazwa FROM towary WHERE " + Visible + " ORDER BY id LIMIT 1"), grid[0, 1]);

			var name = (string)Sql("SELECT nazwa FROM towary WHERE id=2");
			grid.SetSyncInterval(60000);
			grid.Connection.Synchronize(null, null);
			try
			{
				Sql("UPDATE towary SET nazwa='Stół z innego klienta' WHERE id=2");
				grid.Connection.Synchronize(null, null);
				Assert.Equal("Stół z innego klienta", grid.dataView.Table.Select("[towary.id]=2")[0]["nazwa"]);
				grid.CurrentCell = new DataGridCell(2, 1);
				Assert.Equal(2, grid.CurrentCell.RowNumber);

				// after a reload (as an edit ends), a sync that only removes rows (two deleted by
				// another client) leaves the grid signalling data source changes; one that finds no
				// change date keeps the timer on
				System.Threading.Thread.Sleep(1100);
				grid.Connection.Synchronize(null, null);	// the sync time passes the update above
				grid.RefreshSource();
				int count = grid.dataView.Count, changes = 0;
				grid.DataChangeEvent += (s, e) => changes++;
				Sql("UPDATE towary SET status=2 WHERE id IN (3, 4)");
				grid.Connection.Synchronize(null, null);
				Assert.Equal(count - 2, grid.dataView.Count);
				grid.DataSource = null;
				grid.DataSource = grid.dataView;
				Assert.NotEqual(0, changes);
				Sql("DELETE FROM changedate WHERE TableName='towary'");
				grid.Connection.Synchronize(null, null);
				Assert.True(Get<Timer>(grid.Connection, "SyncBase").Enabled);

				// a reload that the database refuses is reported to the caller
				grid.Connection.FiltrString = "no_such_column=1";
				Answer(f => { }, () => Assert.Throws<DalrilinException>(() => grid.RefreshSource()));
				grid.Connection.FiltrString = null;

				// a click on a grid that a filter has emptied signals no row
				grid.SelectionChangeEvent += (s, e) => { };
				grid.Filters.Add().FilterString = "[towary.id]=-1";
				Call(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 30, 0));
			}
			finally
			{
				Sql("UPDATE towary SET nazwa='" + name + "' WHERE id=2");
				Sql("UPDATE towary SET status=0 WHERE id IN (3, 4)");
				Sql("INSERT IGNORE INTO changedate VALUES ('towary', NOW())");
				grid.Connection.DisposeAll();
				grid.FindForm().Close();
			}
		}

		// A row height stored as the drag stores it sizes the rows on the next Create, and
		// ResetPrefs brings them back to the height from the fonts.
		[Fact]
		public void GridCreate_SizesRowsByStoredHeight_ResetPrefsRestores()
		{
			const string prefs = @"Software\Dalrilin\Nexo2PSS.Tests";
			Microsoft.Win32.Registry.CurrentUser.CreateSubKey(prefs).SetValue("RowHeight", 40);
			var grid = ShownGrid(prefs);
			try
			{
				Assert.Equal(41, grid.GetCellBounds(0, 1).Height);
				Assert.Equal(grid.GetCellBounds(0, 1).Bottom, grid.GetCellBounds(1, 1).Top);
				grid.ResetPrefs();
				Assert.InRange(grid.RowHeight, 1, 39);
				Assert.Equal(grid.RowHeight + 1, grid.GetCellBounds(1, 1).Height);
			}
			finally
			{
				grid.Connection.DisposeAll();
				grid.FindForm().Close();
			}
		}

		// A master Grid over producenci drives a detail Grid over towary through a child
		// filter; both grids are on the form before either is set up, as Designer code adds them.
		[Fact]
		public void MasterGrid_FiltersDetailGrid_ByCurrentRow()
		{
			var master = new Grid { Dock = DockStyle.Left, Width = 300 };
			var detail = new Grid { Dock = DockStyle.Fill };
			var form = new Form { ClientSize = new Size(700, 300) };
			form.Controls.Add(detail);
			form.Controls.Add(master);
			detail.SetConnection(Mother());
			detail.SetTable("towary", "id", "stamp", "status");
			detail.AddColumn("nazwa", "towary", typeof(string));
			detail.ShowColumn("nazwa", "Nazwa", 200, true, null);
			detail.AddColumn("producent_id", "towary", typeof(long));
			detail.SetTableName("towary");
			Assert.True(detail.Create());
			master.SetConnection(Mother());
			master.SetTable("producenci", "id", "zmiana", "stan");
			master.SetSort("producenci.id");
			master.AddColumn("id", "producenci", typeof(long));
			master.AddColumn("producent", "producenci", typeof(string));
			master.ShowColumn("producent", "Producent", 200, true, null);
			master.AutoBindColumn("id", detail.Filters.Add(), "producent_id");
			master.SetTableName("producenci");
			Assert.True(master.Create());
			form.Show();
			Application.DoEvents();
			try
			{
				string[] Goods() => detail.dataView.Cast<DataRowView>().Select(r => (string)r["nazwa"]).OrderBy(n => n).ToArray();
				string[] Expected(int producer) => ((string)Sql("SELECT GROUP_CONCAT(nazwa ORDER BY nazwa SEPARATOR '|') FROM towary WHERE producent_id=" + producer + " AND " + Visible)).Split('|').OrderBy(n => n).ToArray();
				Assert.Equal(Expected(1), Goods());
				master.CurrentCell = new DataGridCell(1, 0);
				Assert.Equal(Expected(2), Goods());
			}
			finally
			{
				master.Connection.DisposeAll();
				detail.Connection.DisposeAll();
				form.Close();
			}
		}

		// An add or an edit that nothing handles (no details form, no handler) frees the row
		// it locked and lets automatic synchronization run again.
		[Fact]
		public void GridRowEditing_Unhandled_FreesRowAndResumesSync()
		{
			var grid = ShownGrid();
			grid.SetSyncInterval(60000);
			var sync = Get<Timer>(grid.Connection, "SyncBase");
			try
			{
				grid.AddRow();
				Assert.True(sync.Enabled);
				grid.CurrentCell = new DataGridCell(1, 1);
				grid.ModifyRow();
				Assert.True(sync.Enabled);
				Assert.Equal((short)0, Sql("SELECT status FROM towary WHERE id=" + grid.SelectedData()[0]));
			}
			finally
			{
				Sql("UPDATE towary SET status=0 WHERE status=3");
				grid.Connection.DisposeAll();
				grid.FindForm().Close();
			}
		}

		// A new row is allocated, filled (text with _ and %, a date) and deleted through
		// Source, and the status locks keep a second Source out of an edited row. A column is
		// found by name, the first one too, and a missing one names itself in the message.
		[Fact]
		public void Source_AllocatesUpdatesDeletes_AndLocksRows()
		{
			var grid = ShownGrid();
			var a = grid.Connection;
			var b = new Source(a) { TableName = "towary", IDFieldName = "id", RowStatusName = "status" };
			long id = a.AllocateNewRow();
			try
			{
				Answer(f => { }, () => Assert.Same(a.Columns[0], a.Columns["towary.id"]));
				Assert.Contains("Try get column brak", Assert.Throws<DalrilinException>(() => Answer(f => { }, () => _ = a.Columns["brak"])).Message);
				Assert.Equal((short)Source.SQLRowStatus.allocated, Sql("SELECT status FROM towary WHERE id=" + id));
				a.BeginTransaction();
				a.UpdateRow(new object[] { id, "Klej_b 50%", 12.5m, 3, new DateTime(2024, 5, 6), (short)1 });
				a.CommitTransaction();
				Assert.Equal("Klej_b 50%", Sql("SELECT nazwa FROM towary WHERE id=" + id));
				Assert.Equal(new DateTime(2024, 5, 6), Sql("SELECT dostawa FROM towary WHERE id=" + id));
				a.FiltrString = "towary.id=" + id;
				Assert.Single(a.GetDataView());

				Assert.True(a.AllocModify(id));
				Assert.False(b.AllocModify(id));
				Assert.False(b.AllocateView(id));
				a.FreeRow(id);
				Assert.True(b.AllocateView(id));
				Assert.True(a.AllocateView(id));
				Assert.False(a.AllocModify(id));
				a.FreeView(id);
				b.FreeView(id);
				Assert.True(b.AllocModify(id));
				b.FreeRow(id);

				a.DeleteRow(id);
				Assert.Empty(a.GetDataView());
				Assert.Equal((short)Source.SQLRowStatus.deleted, Sql("SELECT status FROM towary WHERE id=" + id));
			}
			finally
			{
				a.CancelAllocateRow(id);
				grid.FindForm().Close();
			}
		}

		// Each control type of the filter dialog builds a filter the grid's view applies
		// like the same condition in SQL; every control lies inside its row, and the buttons inside
		// the dialog when a column gets no control.
		[Fact]
		public void FilterForm_FiltersEachColumnType()
		{
			var grid = ShownGrid();
			var form = new FilterForm(grid.Connection.Columns);
			var panels = form.Controls.Cast<Control>().Where(p => p.Controls.Count > 2).ToArray();
			Assert.Equal(5, panels.Length);
			Assert.All(panels.SelectMany(p => p.Controls.Cast<Control>()), c => Assert.True(c.Top < 30 && c.Dock == DockStyle.None));
			var filter = grid.Filters.Add();
			void Check(string where)
			{
				filter.FilterString = (string)Call(Get<object>(form, "filters"), "GetFilterString");
				Assert.Equal(Convert.ToInt32(Sql("SELECT COUNT(*) FROM towary WHERE " + Visible + " AND " + where)), grid.dataView.Count);
				foreach (var p in panels) ((ComboBox)p.Controls[p.Controls.Count - 2]).SelectedIndex = 0;
				foreach (var t in panels.SelectMany(p => p.Controls.OfType<TextBox>())) t.Text = "";
			}
			panels[0].Controls[0].Text = "Farba";
			Check("nazwa LIKE '%Farba%'");
			((ComboBox)panels[1].Controls[2]).SelectedIndex = 3;
			panels[1].Controls[1].Text = "100";
			panels[1].Controls[0].Text = "300";
			Check("cena BETWEEN 100 AND 300");
			((ComboBox)panels[2].Controls[2]).SelectedIndex = 1;
			panels[2].Controls[1].Text = "50";
			Check("ilosc>=50");
			panels[2].Controls[1].Text = "123456789012";
			Check("ilosc=123456789012");
			((ComboBox)panels[3].Controls[2]).SelectedIndex = 7;
			((DateTimePicker)panels[3].Controls[1]).Value = new DateTime(2024, 5, 1, 13, 0, 0);
			((DateTimePicker)panels[3].Controls[0]).Value = new DateTime(2024, 5, 31, 9, 0, 0);
			Check("dostawa BETWEEN '2024-05-01' AND '2024-05-31'");
			((ComboBox)panels[4].Controls[0]).SelectedIndex = 2;
			Check("rodzaj=1");
			grid.FindForm().Close();
			var odd = new ColumnColection();
			odd.Add(new Column { Name = "wolny", Type = typeof(bool), Filtrable = true });
			odd.Add(new Column { Name = "ilosc", Type = typeof(int), Filtrable = true });
			var small = new FilterForm(odd);
			var buttons = small.Controls[small.Controls.Count - 1];
			Assert.InRange(buttons.Top + buttons.Controls[0].Bottom, 0, small.ClientSize.Height);
		}

		// Typing lists matching names from the lookup table, picking one fills the bound id;
		// a name column containing "as" is found; a new name is inserted only with the privilege.
		[Fact]
		public void Instynkt_ListsPicksAndInsertsLookupValues()
		{
			Instynkt Lookup(string column, Source mother)
			{
				var box = new TextBox();
				new Form().Controls.Add(box);
				var instynkt = new Instynkt { Insertable = true };
				instynkt.SetupConnection("producenci", "id", "zmiana", "stan", mother);
				instynkt.Connection.SetPrivileges("producenci_dodaj", null, null);
				instynkt.SetInstynkt(column, box);
				instynkt.Create();
				return instynkt;
			}
			var producer = Lookup("producent", Mother());
			var forceCheck = typeof(Instynkt).GetField("ForceCheck", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var text = ((TextExpose)producer.MainColumn.DataView).mText;
			forceCheck.SetValue(producer, true);	// as if typed into the focused box
			text.Text = "Far";
			forceCheck.SetValue(producer, false);
			Assert.Equal(new[] { "Farby Śnieżka" }, producer.Data.Cast<DataRowView>().Select(r => r["producent"]));
			producer.InstynktList.SelectedIndex = 0;
			Call(producer, "InstynktClick", null, EventArgs.Empty);
			Assert.Equal(2L, producer.GetValue());
			Assert.Equal("Farby Śnieżka", text.Text);
			Assert.Equal(3L, Lookup("miasto", Mother()).FindValueByString("Poznań"));

			var stranger = Lookup("producent", Mother(3, 3));
			stranger.SetValue("Bez Uprawnień Sp. z o.o.", typeof(string));
			Assert.Equal(-1L, stranger.GetValue());
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) => { foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList()) box.DialogResult = DialogResult.Yes; };
			timer.Start();
			try
			{
				producer.SetValue("Nowy Producent Testowy", typeof(string));
				long id = producer.GetValue();
				Assert.Equal("Nowy Producent Testowy", Sql("SELECT producent FROM producenci WHERE id=" + id));
			}
			finally
			{
				timer.Stop();
				Sql("DELETE FROM producenci WHERE producent IN ('Nowy Producent Testowy', 'Bez Uprawnień Sp. z o.o.')");
			}
		}

		// Typing in a column sorted descending moves to the last row when only it matches.
		[Fact]
		public void GridView_DescendingTypeAhead_ReachesLastRow()
		{
			var table = new DataTable("t");
			table.Columns.Add("id", typeof(long));
			table.Columns.Add("n", typeof(string));
			foreach (var n in new[] { "b", "d", "a", "c" }) table.Rows.Add((long)table.Rows.Count, n);
			var view = new GridView { Dock = DockStyle.Fill, SortedColumn = 1, SortAscent = false };
			var style = new DataGridTableStyle { MappingName = "t", RowHeadersVisible = false };
			style.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "id" });
			style.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "n" });
			view.TableStyles.Clear();
			view.TableStyles.Add(style);
			view.DataSource = new DataView(table) { Sort = "n DESC" };
			var form = new Form();
			form.Controls.Add(view);
			form.Show();
			Application.DoEvents();
			Get<TextBox>(view, "flowEdit").Text = "A";
			Assert.Equal(3, view.CurrentRowIndex);
			Assert.Equal("a", view[3, 1]);
			// unbinding, then a click on a view with no row, with a selection handler attached
			view.SelectionChangeEvent += (s, e) => { };
			view.DataSource = null;
			view.DataSource = new DataView(table) { RowFilter = "id<0" };
			Call(view, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 30, 0));
			form.Close();
		}

		// Paints row 0 of a column into a bitmap through its private paint method, with no currency
		// manager, so the value is read from the owner's dataView.
		static Bitmap PaintCell(DataGridColumnStyle column, string method)
		{
			new DataGridTableStyle().GridColumnStyles.Add(column);
			var bitmap = new Bitmap(120, 20);
			using (var g = Graphics.FromImage(bitmap))
				Call(column, method, g, new Rectangle(0, 0, 120, 20), null, 0);
			return bitmap;
		}

		static bool HasRed(Bitmap b) =>
			Enumerable.Range(0, b.Width * b.Height).Select(i => b.GetPixel(i % b.Width, i / b.Width)).Any(p => p.R > 200 && p.G < 90 && p.B < 90);

		static DataView Rows(Type type, object value, string format)
		{
			var table = new DataTable();
			table.Columns.Add("v", type);
			table.Columns.Add("f", typeof(string));
			table.Rows.Add(value, format);
			return new DataView(table);
		}

		// A format colour written #RRGGBB paints the enum name in that colour.
		[Fact]
		public void EnumColumn_SixDigitFormatColour_PaintsVisibleText()
		{
			var view = new GridView { dataView = Rows(typeof(short), (short)0, "Color={#FF0000} Style={bold}") };
			new Form().Controls.Add(view);
			var column = new EnumColumn(view, new Font(FontFamily.GenericSansSerif, 12), new[] { "WWWWWW" }) { FormatMappingName = "f" };
			Assert.True(HasRed(PaintCell(column, "PrintEnum")));
		}

		// A date column of a Grid reads its value and its format colour from the Grid's dataView.
		[Fact]
		public void GridDateColumn_PaintsValueInFormatColour()
		{
			var grid = new Grid { dataView = Rows(typeof(DateTime), new DateTime(2024, 5, 6), "Color={#FFFF0000} Style={bold}") };
			new Form().Controls.Add(grid);
			var column = new DateColumn(grid, new Font(FontFamily.GenericSansSerif, 12)) { FormatMappingName = "f", StringFormat = "yyyy-MM-dd" };
			Assert.True(HasRed(PaintCell(column, "PrintDate")));
		}

		// An image column over a byte or decimal field draws the image, with no message box.
		[Fact]
		public void ImageColumn_ByteOrDecimalIndex_DrawsImage()
		{
			var red = new Bitmap(16, 16);
			using (var g = Graphics.FromImage(red))
				g.Clear(Color.Red);
			var images = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
			images.Images.Add(red);
			foreach (var value in new object[] { (byte)0, 0m })
			{
				var column = new ImageColumn(new GridView { dataView = Rows(value.GetType(), value, "") }, images);
				Bitmap cell = null;
				Assert.Empty(Answer(f => { }, () => cell = PaintCell(column, "DrawImage")));
				Assert.True(HasRed(cell));
			}
		}
	}
}
