/*
 * These tests drive the program's own WinForms forms against the demo database, using the
 * TestSupport helpers. Answer answers the dialogs and message boxes that a step opens. Get and
 * Call reach private controls and handlers by reflection. The tests share the demo database,
 * config.tcf, the registry key and the ParametryOnline row. For that reason, each list test first
 * writes the parameters it needs through SaveParameters and only then opens frmSprzedaz. The
 * assertions then recompute the expected rows, filters and export fields from the grid's own
 * DataView or from direct SQL, and compare.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using Dalrilin;
using Microsoft.Win32;
using Nexo2PSS.Helpers;
using Nexo2PSS.Models;
using Xunit;
using static Nexo2PSS.Tests.TestSupport;

namespace Nexo2PSS.Tests
{
	/// <summary>The program's connection, parameters, document list, filter and export, through its own forms, against the demo database.</summary>
	public class ProgramTests
	{
		/// <summary>
		/// Temp folder that goes into ParametersModel, is read back from the registry by the
		/// parameters test, and is where Export looks for DOWODY.TXT.
		/// </summary>
		static readonly string ExportDirectory = Path.Combine(Path.GetTempPath(), "nexo2pss-export");

		/// <summary>
		/// Baseline parameters: FS documents, alias SKL and client symbol from
		/// Sygnatura_PelnaSygnatura, which the export checks compare against fields 0 and 14.
		/// Optional arguments let a test change only the type, alias or client symbol.
		/// </summary>
		static ParametersModel Parameters(string documentType = "FS", string alias = "SKL", string klientSymbol = "Sygnatura_PelnaSygnatura") => new ParametersModel
		{
			ExportDirectory = ExportDirectory, DocumentType = documentType, AliasPSS = alias, LongDocumentNumber = false,
			PriceType = "cena brutto", KlientSymbol = klientSymbol, NotActiveProducts = true, NotInStockProducts = false
		};

		static void SaveParameters(ParametersModel parameters)
		{
			// Uses its own short-lived connection, so a form opened afterwards reads the values
			// just written.
			using (var connection = Open()) ParameterHelper.Write(connection, parameters);
		}

		// The start dialog refuses a wrong password, saves config.tcf on success, frmMain reads it
		// and passes its NIP/date check; a second start shows the saved settings; Cancel ends.
		[Fact]
		public void Connect_RefusesWrongPassword_SavesSettings_OpensMainWindow()
		{
			// Deleting the saved settings makes the first frmMain ask through frmStart, which the
			// Answer callback below fills in.
			var configFile = Path.Combine(CommonHelper.GetUserDataPath(), "config.tcf");
			File.Delete(configFile);
			int attempts = 0;
			frmMain main = null;
			// attempts++ == 0 is tested before the increment: the first pass sends "wrong" and
			// leaves attempts at 1, the second sends "demo" and leaves it at 2. A third frmStart,
			// if one appeared, would be cancelled.
			var boxes = Answer(form =>
			{
				if (!(form is frmStart)) return;
				if (attempts == 2) { Get<Button>(form, "cmdAnuluj").PerformClick(); return; }
				Get<TextBox>(form, "txtSerwer").Text = "127.0.0.1";
				Get<TextBox>(form, "txtUzytkownik").Text = "demo";
				Get<TextBox>(form, "txtHaslo").Text = attempts++ == 0 ? "wrong" : "demo";
				Get<TextBox>(form, "txtBaza").Text = "Demo";
				Get<Button>(form, "cmdOK").PerformClick();
			}, () => main = new frmMain());
			// Two submissions prove the wrong password was refused and the dialog reopened; the
			// closed message box captions must include the connection error.
			Assert.Equal(2, attempts);
			Assert.Contains(boxes, b => b.Contains("Błąd połączenia"));
			using (var stream = File.OpenRead(configFile))
			{
				// config.tcf holds a BinaryFormatter-serialized DatabaseHelper; comparing
				// connection strings checks that server, user, password and database all came
				// back.
				var saved = (DatabaseHelper)new BinaryFormatter().Deserialize(stream);
				Assert.Equal(Demo().CreateConnectionString(), saved.CreateConnectionString());
			}
			// Showing the window and pumping messages runs its load; no message box and a visible
			// window mean the saved settings passed its check.
			boxes = Answer(form => { }, () => { main.Show(); Application.DoEvents(); });
			Assert.Empty(boxes);
			Assert.True(main.Visible);
			main.Close();

			// A fresh frmStart is expected to fill its fields from the file just saved.
			using (var start = new frmStart())
				Assert.Equal("demo", Get<TextBox>(start, "txtUzytkownik").Text);

			// With the start dialog cancelled, the main window is expected to have closed itself
			// by the time it has been shown and its messages pumped.
			Answer(form => { if (form is frmStart) Get<Button>(form, "cmdAnuluj").PerformClick(); },
				() => main = new frmMain());
			main.Show();
			Application.DoEvents();
			Assert.True(main.IsDisposed);
		}

		[Fact]
		public void ConnectionTest_TrueForDemo_FalseForWrongPasswordOrDatabase()
		{
			// ConnectionTest reports failure as false for both a bad password and an unknown
			// database, rather than throwing.
			Assert.True(Demo().ConnectionTest());
			Assert.False(Demo("wrong").ConnectionTest());
			var missing = Demo();
			missing.Database = "Missing";
			Assert.False(missing.ConnectionTest());
		}

		// Values written by the dialog come back on reopening; the folder is in the registry and the
		// JSON in ParametryOnline leaves false flags out.
		[Fact]
		public void Parameters_DialogSavesAndShowsValues_FalseFlagLeftOutOfJson()
		{
			// Starting from PA makes the dialog's initial selection differ from the value chosen
			// below, so a real change is saved.
			SaveParameters(Parameters("PA"));
			using (var connection = Open())
			{
				using (var form = new frmParametry(connection))
				{
					// The combo holds ComboItem objects; Value is the stored code, as opposed to
					// the shown text.
					Assert.Equal("PA", ((ComboItem)Get<ComboBox>(form, "cmbTypDokumentu").SelectedItem).Value);
					Assert.Equal("cena brutto", Get<ComboBox>(form, "cmbTypCeny").SelectedItem);
					Assert.True(Get<CheckBox>(form, "chkNieaktywne").Checked);
					// The read-back below expects FS, so the first entry of cmbTypDokumentu maps
					// to FS here.
					Get<ComboBox>(form, "cmbTypDokumentu").SelectedIndex = 0;
					Get<CheckBox>(form, "chkNieaktywne").Checked = false;
					// Invoking the OK handler by reflection saves the values without showing the
					// dialog modally.
					Call(form, "CmdOKClick", null, EventArgs.Empty);
				}
				var combo = new ComboBox { Items = { new ComboItem("(brak)"), new ComboItem("Paragon (PA)", "PA") } };
				// Expected to land on index 1, the item whose value is PA, passing over the
				// one-argument (brak) entry.
				CommonHelper.SelectItem(combo, "PA");
				Assert.Equal(1, combo.SelectedIndex);
				var read = ParameterHelper.Read(connection);
				Assert.Equal("FS", read.DocumentType);
				Assert.False(read.NotActiveProducts);
				Assert.Equal(ExportDirectory, read.ExportDirectory);
				Assert.Equal("Sygnatura_PelnaSygnatura", read.KlientSymbol);
				// Reads the raw stored JSON to check its shape: the false NotActiveProducts flag
				// is absent and DocumentType is written as FS.
				using (var command = new System.Data.SqlClient.SqlCommand("SELECT Wartosc FROM ParametryOnline WHERE LiniaProduktow = 'Nexo2PSS'", connection))
				{
					var json = (string)command.ExecuteScalar();
					Assert.DoesNotContain("NotActiveProducts", json);
					Assert.Contains("\"DocumentType\":\"FS\"", json);
				}
			}
			// Besides the database row, the export folder is also kept under the current user's
			// registry key.
			Assert.Equal(ExportDirectory, Registry.CurrentUser.OpenSubKey(@"SOFTWARE\FENVEREN\Nexo2PSS\Parameters").GetValue("Directory"));
		}

		static frmSprzedaz OpenList(System.Data.SqlClient.SqlConnection connection)
		{
			// Show plus DoEvents lets the form's load handlers run and fill the grid before any
			// assertion reads it.
			var form = new frmSprzedaz(connection);
			form.Show();
			Application.DoEvents();
			return form;
		}

		static GridView Grid(frmSprzedaz form) => Get<GridView>(form, "myResultGrid");

		/// <summary>
		/// Reads through the grid's DataView, so the result follows the current sort and filter.
		/// </summary>
		static DateTime[] Dates(frmSprzedaz form) => Grid(form).dataView.Cast<DataRowView>().Select(r => (DateTime)r["w_DataWyst"]).ToArray();

		/// <summary>
		/// Selecting a period reloads the list. The indices used here are: 1 week, 2 month, 3
		/// quarter, 4 year, 5 last 7 days, 6 last 30 days, 8 a chosen period via frmOkres, and 9 no
		/// limit with an empty label.
		/// </summary>
		static void Period(frmSprzedaz form, int index) => Get<ToolStripComboBox>(form, "tcmbOkres").ComboBox.SelectedIndex = index;

		// The list shows the configured type with a warehouse-issue status for each period.
		[Fact]
		public void DocumentList_ShowsConfiguredTypeForEachPeriod()
		{
			SaveParameters(Parameters());
			using (var connection = Open())
			using (var form = OpenList(connection))
			{
				var today = DateTime.Today;
				// Right after opening, the list covers today only.
				Assert.NotEmpty(Dates(form));
				Assert.All(Dates(form), d => Assert.Equal(today, d.Date));
				Assert.StartsWith("FS", (string)Grid(form).dataView[0]["w_NrPelny"]);

				Period(form, 9);
				int all = Grid(form).Count;
				var allDates = Dates(form);
				// The unlimited list must match exactly the FS documents whose status has
				// SkutekMagazynowyWydania = 3.
				using (var command = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM Dokumenty D JOIN StatusyDokumentow S ON D.StatusDokumentuId = S.Id WHERE D.Symbol = 'FS' AND S.SkutekMagazynowyWydania = 3", connection))
					Assert.Equal(Convert.ToInt32(command.ExecuteScalar()), all);

				var month = new DateTime(today.Year, today.Month, 1);
				// Steps back to Monday. Sunday gives (0 + 6) % 7 = 6 days back; Wednesday gives (3
				// + 6) % 7 = 2.
				var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
				// Quarter start: for May, (5 - 1) / 3 * 3 + 1 = 4, so the range runs from 1 April
				// to 30 June.
				var ranges = new[] {
					(1, monday, monday.AddDays(6)),
					(2, month, month.AddMonths(1).AddDays(-1)),
					(3, new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1), new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1).AddMonths(3).AddDays(-1)),
					(4, new DateTime(today.Year, 1, 1), new DateTime(today.Year, 12, 31)),
					(5, today.AddDays(-7), today), (6, today.AddDays(-30), today) };
				foreach (var (index, from, to) in ranges)
				{
					Period(form, index);
					Assert.Equal($"od {from:yyyy-MM-dd} do {to:yyyy-MM-dd}", Get<ToolStripLabel>(form, "lOkres").Text);
					Assert.All(Dates(form), d => Assert.InRange(d.Date, from, to));
					// The count must equal the unlimited list's rows in range, so no rows are
					// added or lost by the period query.
					Assert.Equal(allDates.Count(d => d.Date >= from && d.Date <= to), Grid(form).Count);
				}

				// a load that fails (the connection is lost) leaves the next period change working
				connection.Close();
				// Refreshing over a closed connection throws out of the click handler. Reopening
				// and choosing period 9 must then reload everything and clear the label.
				Assert.ThrowsAny<InvalidOperationException>(() => Get<ToolStripMenuItem>(form, "mnOdswiez").PerformClick());
				connection.Open();
				Period(form, 9);
				Assert.Equal(all, Grid(form).Count);
				Assert.Equal("", Get<ToolStripLabel>(form, "lOkres").Text);
			}
		}

		// frmOkres: month mode covers the whole month (leap February), cancel restores the period.
		[Fact]
		public void ChosenMonth_RunsFirstToLastDay_CancelKeepsPreviousPeriod()
		{
			// In month mode, 10 Feb 2024 widens to the whole month, 1 to 29 February, since 2024
			// is a leap year.
			using (var okres = new frmOkres(true, new DateTime(2024, 2, 10), new DateTime(2024, 2, 10)))
			{
				Assert.Equal(new DateTime(2024, 2, 1), okres.GetDateFrom());
				Assert.Equal(new DateTime(2024, 2, 29), okres.GetDateTo());
			}
			SaveParameters(Parameters());
			using (var connection = Open())
			using (var form = OpenList(connection))
			{
				Period(form, 2);
				var label = Get<ToolStripLabel>(form, "lOkres").Text;
				// Index 8 opens frmOkres; cancelling it must put the combo back to 2 and leave the
				// label unchanged.
				Answer(f => { if (f is frmOkres) f.DialogResult = DialogResult.Cancel; }, () => Period(form, 8));
				Assert.Equal(2, Get<ToolStripComboBox>(form, "tcmbOkres").SelectedIndex);
				Assert.Equal(label, Get<ToolStripLabel>(form, "lOkres").Text);
			}
		}

		// Sorting by the Widok menu, ascending and descending, with the menu ticks following.
		[Fact]
		public void DocumentList_SortsByMenu()
		{
			SaveParameters(Parameters());
			using (var connection = Open())
			using (var form = OpenList(connection))
			{
				Period(form, 9);
				// Picking the column and then descending builds the Sort string from both choices;
				// the column tick moves from mnData to mnKontrahent.
				Get<ToolStripMenuItem>(form, "mnKontrahent").PerformClick();
				Get<ToolStripMenuItem>(form, "mnMalejaco").PerformClick();
				Assert.Equal("w_Kontrahent DESC", Grid(form).dataView.Sort);
				Assert.True(Get<ToolStripMenuItem>(form, "mnKontrahent").Checked);
				Assert.False(Get<ToolStripMenuItem>(form, "mnData").Checked);
				var names = Grid(form).dataView.Cast<DataRowView>().Select(r => (string)r["w_Kontrahent"]).ToList();
				// The order is checked with the current culture's string comparison.
				Assert.Equal(names.OrderByDescending(n => n, StringComparer.CurrentCulture), names);
			}
		}

		// Each criterion narrows the rows; cancelling removes the filter.
		[Fact]
		public void Filter_NarrowsRowsByEachCriterion_CancelRemovesIt()
		{
			SaveParameters(Parameters());
			using (var connection = Open())
			using (var form = OpenList(connection))
			{
				Period(form, 9);
				var view = Grid(form).dataView;
				int all = view.Count;
				var rows = view.Cast<DataRowView>().ToList();
				// Latest issue date in the full list, used for the date filter below.
				var day = rows.Select(r => ((DateTime)r["w_DataWyst"]).Date).Max();
				var filter = new frmFilter();
				// Placing a frmFilter the test holds into the private _filter field lets the test
				// set its controls directly before DoFilter reads them.
				form.GetType().GetField("_filter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, filter);

				// The type-ahead leaves the current cell in the tick column of a lower row; a filter
				// from the dialog down to one document keeps the list shown.
				var grid = Grid(form);
				Get<ToolStripMenuItem>(form, "mnKontrahent").PerformClick();
				Get<ToolStripMenuItem>(form, "mnMalejaco").PerformClick();
				// A key press with the lowercase first letter of the second row's contractor
				// should move the current row to index 1 under the descending sort.
				Call(grid, "OnKeyPress", new KeyPressEventArgs(char.ToLower(((string)view[1]["w_Kontrahent"])[0])));
				Assert.Equal(1, grid.CurrentRowIndex);
				// Using the last row's number as both bounds narrows the list to one document.
				var last = view[view.Count - 1]["w_Nr"].ToString();
				Answer(f => { if (f == filter) { filter.txtNumerOd.Text = filter.txtNumerDo.Text = last; f.DialogResult = DialogResult.OK; } },
					() => Get<ToolStripMenuItem>(form, "mnFilter").PerformClick());
				Application.DoEvents();
				Assert.Equal(1, view.Count);
				Assert.True(grid.Visible);
				filter.txtNumerOd.Text = filter.txtNumerDo.Text = "";

				// Both pickers on the same day select just that day; unticking them afterwards
				// lifts the date limit.
				filter.dtpDataOd.Value = filter.dtpDataDo.Value = day;
				filter.dtpDataOd.Checked = filter.dtpDataDo.Checked = true;
				Call(form, "DoFilter");
				Assert.Equal(rows.Count(r => ((DateTime)r["w_DataWyst"]).Date == day), view.Count);
				filter.dtpDataOd.Checked = filter.dtpDataDo.Checked = false;

				filter.txtNumerOd.Text = "2";
				filter.txtNumerDo.Text = "3";
				Call(form, "DoFilter");
				Assert.Equal(rows.Count(r => (int)r["w_Nr"] >= 2 && (int)r["w_Nr"] <= 3), view.Count);
				// A non-numeric lower bound is dropped, so only the upper bound of 3 still
				// applies.
				filter.txtNumerOd.Text = "x2";
				Call(form, "DoFilter");
				Assert.Equal(rows.Count(r => (int)r["w_Nr"] <= 3), view.Count);
				filter.txtNumerOd.Text = filter.txtNumerDo.Text = "";

				var name = (string)rows[0]["w_Kontrahent"];
				// Characters 1 to 3 of a name, lowercased, must match contractors containing them
				// in any case; this needs a name of at least four characters.
				filter.txtKontrahent.Text = name.Substring(1, 3).ToLower();
				Call(form, "DoFilter");
				Assert.Equal(rows.Count(r => ((string)r["w_Kontrahent"]).ToLower().Contains(name.Substring(1, 3).ToLower())), view.Count);
				filter.txtKontrahent.Text = "Jan*ski";
				Call(form, "DoFilter");
				Assert.Empty(view);
				filter.txtKontrahent.Text = "";

				var value = (decimal)rows[0]["w_WartBrutto"];
				filter.txtWartosc.Text = value.ToString();
				// Each operator is checked against the same comparison done in LINQ over the
				// unfiltered rows.
				foreach (var op in new[] { "=", "<>", "<", "<=", ">", ">=" })
				{
					filter.cmbWartosc.SelectedItem = op;
					Call(form, "DoFilter");
					var expected = rows.Count(r => { var v = (decimal)r["w_WartBrutto"]; return op == "=" ? v == value : op == "<>" ? v != value : op == "<" ? v < value : op == "<=" ? v <= value : op == ">" ? v > value : v >= value; });
					Assert.Equal(expected, view.Count);
				}

				// Cancelling the filter dialog must restore every row of the unlimited list.
				Answer(f => { if (f is frmFilter) f.DialogResult = DialogResult.Cancel; },
					() => Get<ToolStripMenuItem>(form, "mnFilter").PerformClick());
				Assert.Equal(all, view.Count);
			}
		}

		static string[] Export(frmSprzedaz form, out System.Collections.Generic.List<string> boxes)
		{
			// Deleting the file first makes a null return mean the export wrote nothing. The file
			// is read back as ISO-8859-2, and message box captions come back through boxes.
			var file = Path.Combine(ExportDirectory, "DOWODY.TXT");
			File.Delete(file);
			boxes = Answer(f => { }, () => Get<ToolStripMenuItem>(form, "mnEksport").PerformClick());
			return File.Exists(file) ? File.ReadAllLines(file, Encoding.GetEncoding("ISO-8859-2")) : null;
		}

		// the document's contractor's value in a column of Podmioty (P) or its own fields (PW)
		static object Contractor(System.Data.SqlClient.SqlConnection connection, string column, string number)
		{
			// The column name is spliced into the SQL so a caller can pick a Podmioty column or an
			// own-field one. The LEFT JOIN still returns P columns when a contractor has no PW
			// row.
			var sql = "SELECT " + column + " FROM ModelDanychContainer.Dokumenty AS D INNER JOIN ModelDanychContainer.Podmioty AS P ON D.PodmiotId = P.Id"
				+ " LEFT JOIN ModelDanychContainer.Podmioty_PolaWlasnePodmiot AS PW ON P.Id = PW.Id WHERE D.NumerWewnetrzny_PelnaSygnatura = @number";
			using (var command = new System.Data.SqlClient.SqlCommand(sql, connection))
			{
				command.Parameters.AddWithValue("@number", number);
				return command.ExecuteScalar();
			}
		}

		// Space and Zaznacz/Odznacz wszystkie set the ticks; only ticked, visible documents are
		// exported, one 17-field line per document line, the client symbol taken from the document's
		// contractor; a missing parameter warns and writes nothing.
		[Fact]
		public void Export_WritesTickedVisibleDocuments_MissingParameterWarns()
		{
			Directory.CreateDirectory(ExportDirectory);
			SaveParameters(Parameters());
			using (var connection = Open())
			using (var form = OpenList(connection))
			{
				Period(form, 9);
				var grid = Grid(form);
				// Unticks all rows, puts the current row at 0 and sends Space to the KeyDown
				// handler, which should tick exactly that one document.
				Get<ToolStripMenuItem>(form, "mnOdznaczWszystkie").PerformClick();
				grid.CurrentRowIndex = 0;
				Call(form, "MyResultGridKeyDown", grid, new KeyEventArgs(Keys.Space));
				Assert.Equal(1, grid.dataView.Cast<DataRowView>().Count(r => r["w_IsSelect"].ToString() == "1"));
				var number = (string)grid.dataView[0]["w_NrPelny"];

				var lines = Export(form, out var boxes);
				Assert.Contains(boxes, b => b.Contains("Koniec eksportu"));
				Assert.NotEmpty(lines);
				foreach (var fields in lines.Select(l => l.Split(':')))
				{
					// Splitting on ':' gives 18 pieces. Field 11 is the number after its first
					// space: for a number "FS 5/X", field 11 is "5/X". Field 13 is V, and field 5
					// is T or O.
					Assert.Equal(18, fields.Length);
					Assert.Equal("SKL", fields[0]);
					Assert.Equal(number.Substring(number.IndexOf(' ') + 1), fields[11]);
					Assert.Equal("V", fields[13]);
					Assert.Equal(Contractor(connection, "P.Sygnatura_PelnaSygnatura", number), fields[14]);
					Assert.Contains(fields[5], new[] { "T", "O" });
				}

				var filter = new frmFilter();
				filter.txtNumerOd.Text = filter.txtNumerDo.Text = grid.dataView[1]["w_Nr"].ToString();
				form.GetType().GetField("_filter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, filter);
				Call(form, "DoFilter");
				Get<ToolStripMenuItem>(form, "mnZaznaczWszystkie").PerformClick();
				// Counting ticks over the whole table rather than the view shows that rows hidden
				// by the filter carry no tick, including row 0 ticked earlier.
				Assert.Equal(grid.dataView.Count, grid.dataView.Table.Rows.Cast<DataRow>().Count(r => r["w_IsSelect"].ToString() == "1"));
				var visible = (string)grid.dataView[0]["w_NrPelny"];
				// With PoleWlasne1 configured, field 14 must come from the contractor's own
				// fields.
				SaveParameters(Parameters(klientSymbol: "PoleWlasne1"));
				lines = Export(form, out boxes);
				Assert.NotEmpty(lines);
				Assert.All(lines, l => Assert.Equal(visible.Substring(visible.IndexOf(' ') + 1), l.Split(':')[11]));
				Assert.All(lines, l => Assert.Equal(Contractor(connection, "PW.PoleWlasne1", visible), l.Split(':')[14]));

				// a line that cannot be written (no such client symbol field) leaves the next export working
				SaveParameters(Parameters(klientSymbol: "PoleWlasne9"));
				// An unknown field makes the export throw ArgumentException; after restoring the
				// default parameters, the next export must produce a file again.
				Assert.ThrowsAny<ArgumentException>(() => Export(form, out boxes));
				SaveParameters(Parameters());
				Assert.NotNull(Export(form, out boxes));

				// An empty alias must stop the export before any file is written and show the
				// missing-parameter message.
				SaveParameters(Parameters(alias: ""));
				Assert.Null(Export(form, out boxes));
				Assert.Contains(boxes, b => b.Contains("Brak parametru"));
			}
		}
	}
}
