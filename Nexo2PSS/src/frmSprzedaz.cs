/*
 * Lists sale documents read over the given SqlConnection, lets the user narrow them by period, by
 * a filter dialog and by sort order, tick rows, and write the line items of the ticked documents
 * to DOWODY.TXT as colon-separated records. Each refresh runs GetData (query, then FormatGrid
 * builds the column styles, then the grid is sorted by column 1), then DoFilter (RowFilter on the
 * grid's view), then SortList. The period handler sets _dateFrom, _dateTo and _notSetDate, which
 * GetData and SetLabelValue read. _processing blocks re-entry while a query or export runs, and
 * _loadForm mutes the period handler while code changes its selection. Window placement and column
 * widths are read from the HKCU key _keyName, and placement and row height are written back on
 * close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Nexo2PSS.Helpers;
using Dalrilin;

namespace Nexo2PSS
{
    public partial class frmSprzedaz : Form
    {
        #region Private fields
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER, built from the executing assembly's name. Load
        /// and WriteToRegistry use it for window placement, and FormatGrid uses it for column
        /// widths and the grid's RegisterPrefsPath.
        /// </summary>
        private readonly string _keyName = @"SOFTWARE\FENVEREN\" + Assembly.GetExecutingAssembly().GetName().Name + @"\SaleDocuments";
        /// <summary>
        /// Period bounds as whole days, both ends included; GetData adds one day to _dateTo to get
        /// an exclusive upper limit. Both start at today, which matches combo index 0 selected on
        /// load.
        /// </summary>
        private DateTime _dateFrom = DateTime.Today;
        private DateTime _dateTo = DateTime.Today;
        /// <summary>
        /// Filter dialog kept between openings so its fields keep their values; null means no
        /// filter, and DoFilter then applies only its base clause.
        /// </summary>
        private frmFilter _filter;
        private readonly SqlConnection _connection;
        /// <summary>
        /// Set for combo index 9; GetData then drops both date conditions and SetLabelValue leaves
        /// the label blank.
        /// </summary>
        private bool _notSetDate;
        /// <summary>
        /// While true, TcmbOkresSelectedIndexChanged returns at once, so code can set SelectedIndex
        /// without running a new query.
        /// </summary>
        private bool _loadForm;
        /// <summary>
        /// Re-entry guard shared by GetData, the export loop, refresh and the period handler.
        /// </summary>
        private bool _processing;
        /// <summary>
        /// Combo index to go back to when the month or period dialog is cancelled; 0 matches the
        /// selection made on load.
        /// </summary>
        private int _lastSelected;
        /// <summary>
        /// Used as MinimumSize and as the default size when the registry holds none.
        /// </summary>
        private const int _startWidth = 560;
        private const int _startHeight = 360;
        #endregion

        #region Constructor
        /// <summary>
        /// The connection is only stored here; ParameterHelper.Read and CommonHelper.GetDataView
        /// receive it on every query.
        /// </summary>
        public frmSprzedaz(SqlConnection connection)
        {
            // connection param
            this._connection = connection;
            // initialization
            InitializeComponent();
        }
        #endregion

        #region Form events
        /// <summary>
        /// SortChanged is hooked before GetData so the sort GetData applies already updates the
        /// menu ticks.
        /// </summary>
        private void FrmSprzedazLoad(object sender, EventArgs e)
        {
            // register sort event handler
            myResultGrid.SortChanged += SortChanged;
            // get data
            GetData();
            // _filter is still null here, so only the base clause is applied.
            DoFilter();
            // registry
            _loadForm = true;
            // Data for today is already loaded, so _loadForm stops the handler from querying again
            // for the same period.
            tcmbOkres.ComboBox.SelectedIndex = 0;
            _loadForm = false;
            SetLabelValue();
            // open key or create new one
            var regKey = Registry.CurrentUser.OpenSubKey(_keyName);
            // Opened read-only; a missing key is created so later reads find it, and every value
            // then falls back to its default.
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(_keyName);
            }
            // retrieve data
            if (regKey != null)
            {
                // WriteToRegistry stores the window state as an int, so the stored value compares
                // directly against Maximized; a maximized window ignores the saved bounds.
                if ((int)regKey.GetValue("State", (int)FormWindowState.Normal) == (int)FormWindowState.Maximized)
                {
                    // form maximized
                    WindowState = FormWindowState.Maximized;
                }
                else
                {
                    // size
                    var tmp = _startWidth;
                    // If the stored text does not parse, TryParse sets tmp to 0, and MinimumSize
                    // then raises the width to 560.
                    int.TryParse(regKey.GetValue("Width", tmp).ToString(), out tmp);
                    Width = tmp;
                    tmp = _startHeight;
                    int.TryParse(regKey.GetValue("Height", tmp).ToString(), out tmp);
                    Height = tmp;
                    // location
                    tmp = (Screen.PrimaryScreen.Bounds.Width - Width) / 2;
                    int.TryParse(regKey.GetValue("X", tmp).ToString(), out tmp);
                    Left = tmp;
                    tmp = (Screen.PrimaryScreen.Bounds.Height - Height) / 2;
                    int.TryParse(regKey.GetValue("Y", tmp).ToString(), out tmp);
                    Top = tmp;
                }
                // Setting the size from code raises no ResizeEnd, so the wait label is recentred
                // here by hand.
                FrmSprzedazResizeEnd(null, null);
                regKey.Close();
            }
        }

        private void FrmSprzedazFormClosed(object sender, FormClosedEventArgs e)
        {
            // Saves row height and placement once the form has closed.
            WriteToRegistry();
        }

        /// <summary>
        /// Centres the wait label over the grid, for example grid top 49, height 277 and label
        /// height 33 give a top of 49 + (277 - 33) / 2 = 171.
        /// </summary>
        private void FrmSprzedazResizeEnd(object sender, EventArgs e)
        {
            // update label position
            lWait.Top = myResultGrid.Top + (myResultGrid.Height - lWait.Height) / 2;
            lWait.Left = myResultGrid.Left + (myResultGrid.Width - lWait.Width) / 2;
        }
        #endregion

        #region Control events

        private void MyResultGridMouseClick(object sender, MouseEventArgs e)
        {
            // Passes the click point so CheckUnCheckRow toggles only when a cell of the tick
            // column was hit.
            CheckUnCheckRow(true, e.X, e.Y);
        }

        private void MyResultGridKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles the current row whatever its column, so no hit test is asked for.
            if (e.KeyCode == Keys.Space)
            {
                CheckUnCheckRow(false, 0, 0);
            }
        }

        /// <summary>
        /// Maps the period combo to a date range, re-runs the query, filter and sort, then
        /// remembers the index and updates the label.
        /// </summary>
        private void TcmbOkresSelectedIndexChanged(object sender, EventArgs e)
        {
            // check if not form loading
            if (_loadForm || _processing)
            {
                return;
            }
            // set date false
            _notSetDate = false;
            // check selection
            switch (tcmbOkres.ComboBox.SelectedIndex)
            {
                // this day (0)
                case 0:
                    _dateFrom = DateTime.Today;
                    _dateTo = DateTime.Today;
                    break;
                // this week (1)
                case 1:
                    // The week runs Monday to Sunday. DayOfWeek counts Sunday as 0, so (n + 6) % 7 is
                    // the number of days since Monday: on a Wednesday (3) the range runs from 2 days
                    // back to 4 days ahead, and on a Sunday from 6 days back to today.
                    _dateFrom = DateTime.Today.AddDays(-1 * ((Convert.ToInt32(DateTime.Today.DayOfWeek) + 6) % 7));
                    _dateTo = _dateFrom.AddDays(6);
                    break;
                // this month (2)
                case 2:
                    // First day of the month; the end is that day plus one month minus one day, so
                    // in February of a leap year it is the 29th.
                    _dateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    _dateTo = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
                    break;
                // this quarter (3)
                case 3:
                    // Quarter bounds are fixed per month group, each running from the first day of
                    // its first month to the last day of its third.
                    switch (DateTime.Today.Month)
                    {
                        case 1:
                        case 2:
                        case 3:
                            _dateFrom = new DateTime(DateTime.Today.Year, 1, 01);
                            _dateTo = new DateTime(DateTime.Today.Year, 3, 31);
                            break;
                        case 4:
                        case 5:
                        case 6:
                            _dateFrom = new DateTime(DateTime.Today.Year, 4, 01);
                            _dateTo = new DateTime(DateTime.Today.Year, 6, 30);
                            break;
                        case 7:
                        case 8:
                        case 9:
                            _dateFrom = new DateTime(DateTime.Today.Year, 7, 01);
                            _dateTo = new DateTime(DateTime.Today.Year, 9, 30);
                            break;
                        case 10:
                        case 11:
                        case 12:
                            _dateFrom = new DateTime(DateTime.Today.Year, 10, 01);
                            _dateTo = new DateTime(DateTime.Today.Year, 12, 31);
                            break;
                    }
                    break;
                // this year (4)
                case 4:
                    _dateFrom = new DateTime(DateTime.Today.Year, 1, 1);
                    _dateTo = new DateTime(DateTime.Today.Year, 12, 31);
                    break;
                // last week (5)
                case 5:
                    // Both ends are included, so this covers eight calendar days: with today on
                    // the 10th it runs from the 3rd to the 10th.
                    _dateFrom = DateTime.Today.AddDays(-7);
                    _dateTo = DateTime.Today;
                    break;
                // last month (6)
                case 6:
                    // Likewise 31 calendar days, today included.
                    _dateFrom = DateTime.Today.AddDays(-30);
                    _dateTo = DateTime.Today;
                    break;
                // selected month or period (7, 8)
                case 7:
                case 8:
                    // The dialog gets true for "dowolny monat" index 7 and false for index 8, plus
                    // the current bounds as its start values; the using block disposes it after it
                    // returns.
                    using (var frm = new frmOkres(tcmbOkres.ComboBox.SelectedIndex == 7, _dateFrom, _dateTo))
                    {
                        // show dialog
                        if (frm.ShowDialog(this) == DialogResult.OK)
                        {
                            // get period
                            _dateFrom = frm.GetDateFrom();
                            _dateTo = frm.GetDateTo();
                        }
                        else
                        {
                            // restore last period
                            _loadForm = true;
                            // Cancelling puts the previous index back with the handler muted, and
                            // returns before any query, so the old dates and data stay.
                            tcmbOkres.ComboBox.SelectedIndex = _lastSelected;
                            _loadForm = false;
                            return;
                        }
                    }
                    break;
                // not specific time (9)
                case 9:
                    // The old dates are left as they were; GetData simply ignores them while
                    // _notSetDate is true.
                    _notSetDate = true;
                    break;
            }

            GetData();
            DoFilter();
            // GetData has just set SortedColumn to 1, and SortedColumn counts from 1 over the four
            // mnUporzadkuj items in order, so this re-applies that sort through SortList, which
            // also ticks the matching item.
            SortList(mnUporzadkuj.DropDownItems[myResultGrid.SortedColumn - 1], null);
            // save last period
            _lastSelected = tcmbOkres.ComboBox.SelectedIndex;
            // set label
            SetLabelValue();
        }

        /// <summary>
        /// F5 reloads the current period and re-applies filter and sort; ignored while a query or
        /// export runs.
        /// </summary>
        private void MnOdswiezClick(object sender, EventArgs e)
        {
            if (_processing)
            {
                return;
            }
            // get data
            GetData();
            DoFilter();
            SortList(mnUporzadkuj.DropDownItems[myResultGrid.SortedColumn - 1], null);
        }

        private void MnEksportClick(object sender, EventArgs e)
        {
            // Nothing happens while busy or when the grid has no rows.
            if (_processing || myResultGrid.Count == 0) return;
            // get selected rows
            var idList = new List<int>();
            // Walks the filtered, sorted view rather than the table, so ticked rows hidden by the
            // filter are not exported.
            for (var i = 0; i < myResultGrid.dataView.Count; i++)
            {
                if (myResultGrid.dataView[i]["w_IsSelect"].ToString() == "1")
                {
                    idList.Add(Convert.ToInt32(myResultGrid.dataView[i]["w_Id"]));
                }
            }
            // check if selected rows
            if (idList.Count == 0) return;
            // get parameters
            var parameters = ParameterHelper.Read(_connection);
            // export directory
            if (string.IsNullOrEmpty(parameters.ExportDirectory))
            {
                // Parameters are read again for each export, and the first missing or invalid one
                // stops the export before any file is created.
                MessageBox.Show(this, "Nie ustawiono w parametrach zestawienia katalogu, w którym należy stworzyć plik DOWODY.TXT", @"Brak parametru", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!Directory.Exists(parameters.ExportDirectory))
            {
                MessageBox.Show(this, "Katalog ustawiony w parametrach zestawienia jest niepoprawny.", @"Niepoprawny parametr", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrEmpty(parameters.AliasPSS))
            {
                MessageBox.Show(this, "Nie ustawiono w parametrach zestawienia skrótu firmy.", @"Brak parametru", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // KlientSymbol is used as a column name of the export query for field 15, so it has to
            // name one of the columns selected there.
            if (string.IsNullOrEmpty(parameters.KlientSymbol))
            {
                MessageBox.Show(this, "Nie ustawiono w parametrach źródła symbolu placówki.", @"Brak parametru", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (string.IsNullOrEmpty(parameters.PriceType))
            {
                MessageBox.Show(this, "Nie ustawiono w parametrach eksportowanego typu cen.", @"Brak parametru", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // file name
            var fileName = Path.Combine(parameters.ExportDirectory, "DOWODY.TXT");
            // open file
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                if (fs == null)
                {
                    MessageBox.Show(this, "Nie można stworzyć pliku DOWODY.TXT", @"Brak pliku", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // wait cursor
                var cursorTmp = Cursor;
                Cursor = Cursors.WaitCursor;
                // _processing blocks refresh, period change and a second export until the loop
                // ends or fails.
                _processing = true;
                // The forced Refresh paints the wait label before the loop blocks the UI thread.
                lWait.Visible = true;
                Refresh();
                try
                {
                    // write file
                    using (var writer = new StreamWriter(fs, System.Text.Encoding.GetEncoding("ISO-8859-2")))
                    {
                        // create query
                        var query = "SELECT D.DataWydaniaWystawienia, D.NumerWewnetrzny_PelnaSygnatura, D.Symbol, A.PKWiU, A.Nazwa, PD.Ilosc, JM.Symbol AS w_Jm,";
                        query += " PD.Cena_NettoPrzedRabatem, PD.Cena_NettoPoRabacie, PD.Cena_BruttoPrzedRabatem, PD.Cena_BruttoPoRabacie, PD.CenaEwidencyjna,";
                        query += " A.Symbol AS w_TwSymbol, SV.Stawka, SV.Symbol AS w_VatSymbol, P.Sygnatura_PelnaSygnatura, KK.Kod, ISNULL(ST.w_Stan, 0) AS w_Stan,";
                        query += " PW.PoleWlasne1, PW.PoleWlasne2, PW.PoleWlasne3, PW.PoleWlasne4, PW.PoleWlasne5, PW.PoleWlasne6, PW.PoleWlasne7, PW.PoleWlasne8, ISNULL(RA.RodzajDlaOpakowania_Id, 0) AS w_Opakowanie";
                        query += " FROM ModelDanychContainer.PozycjeDokumentu AS PD";
                        query += " INNER JOIN ModelDanychContainer.Dokumenty AS D ON PD.Dokument_Id = D.Id";
                        query += " INNER JOIN ModelDanychContainer.Asortymenty AS A ON PD.AsortymentAktualnyId = A.Id";
                        query += " INNER JOIN ModelDanychContainer.StawkiVat AS SV ON PD.StawkaVatId = SV.Id";
                        query += " INNER JOIN ModelDanychContainer.Podmioty AS P ON D.PodmiotId = P.Id";
                        // The inner join on barcodes gives one result row per barcode of the
                        // line's measure unit, and a line with no barcode produces no row.
                        query += " INNER JOIN ModelDanychContainer.KodyKreskowe AS KK ON PD.JednostkaMiaryAsId = KK.JednostkaMiaryAsortymentu_Id";
                        query += " INNER JOIN ModelDanychContainer.JednostkiMiarAsortymentow AS JMA ON KK.JednostkaMiaryAsortymentu_Id = JMA.Id";
                        query += " INNER JOIN ModelDanychContainer.JednostkiMiar AS JM ON JMA.JednostkaMiary_Id = JM.Id";
                        query += " INNER JOIN [ModelDanychContainer].[RodzajeAsortymentu] AS RA ON A.Rodzaj_Id = RA.Id";
                        // Available quantity is summed per product over all stock rows; with no
                        // stock row the left join yields NULL, which ISNULL turns into 0 in the
                        // select list.
                        query += " LEFT JOIN (SELECT Asortyment_Id, SUM(IloscDostepna) AS w_Stan FROM [ModelDanychContainer].[StanyMagazynowe]  GROUP BY Asortyment_Id) AS ST ON A.Id = ST.Asortyment_Id";
                        query += " LEFT JOIN (SELECT [Id],[PoleWlasne1],[PoleWlasne2],[PoleWlasne3],[PoleWlasne4],[PoleWlasne5],[PoleWlasne6],[PoleWlasne7],[PoleWlasne8] FROM [ModelDanychContainer].[Podmioty_PolaWlasnePodmiot]) AS PW ON P.Id = PW.Id";
                        // The IDs come from Convert.ToInt32, so the list holds only digits and
                        // commas, and it is never empty because the export returns earlier on an
                        // empty list.
                        query += $" WHERE (D.Id IN ({string.Join(",", idList)}))";
                        query += " AND (A.Rodzaj_Id IN (SELECT [Id] FROM [ModelDanychContainer].[RodzajeAsortymentu] WHERE [StanyMagazynowe] = 1))";
                        // not active products
                        if (parameters.NotActiveProducts) query += " AND (A.IsInRecycleBin = 0)";
                        // not in stock products
                        if (parameters.NotInStockProducts) query += " AND (w_Stan > 0)";

                        // get sales
                        var sales = CommonHelper.GetDataView(_connection, query);
                        // Progress per row, with count 0 treated as 1; for the default Maximum of
                        // 100 and 40 rows each row adds 2.5.
                        decimal dValue = ((decimal)myProgressBar.Maximum / (sales.Count == 0 ? 1 : (decimal)sales.Count));
                        decimal dPos = 0;
                        myProgressBar.Value = myProgressBar.Minimum;
                        myProgressBar.Visible = true;

                        // Each record has 17 fields, every one followed by a colon; text fields
                        // have their colons removed so fields cannot shift. Field 14 is V when
                        // DocumentType is FS and D otherwise.
                        for (var i = 0; i < sales.Count; i++)
                        {
                            dPos += dValue;
                            // The decimal running total is truncated to int, so with 2.5 per row
                            // the bar reads 2, 5, 7, 10 and so on.
                            myProgressBar.Value = (int)dPos;
                            // write
                            var line = new System.Text.StringBuilder();
                            // 1) alias
                            line.Append(parameters.AliasPSS.Replace(":", string.Empty) + ":");
                            // 2) sale date yyyyMMdd
                            line.Append($"{(DateTime)sales[i]["DataWydaniaWystawienia"]:yyyyMMdd}:");
                            // 3) article code
                            line.Append(sales[i]["Kod"].ToString().Replace(":", string.Empty) + ":");
                            // 4) PKWiU code
                            line.Append(sales[i]["PKWiU"].ToString().Replace(":", string.Empty) + ":");
                            // 5) article name
                            line.Append(sales[i]["Nazwa"].ToString().Replace(":", string.Empty) + ":");
                            // 6) is packaging
                            line.Append((sales[i]["w_Opakowanie"].ToString() == "0" ? "T" : "O") + ":");
                            // 7) price
                            string fieldName = string.Empty;
                            // PriceType has to match one of these five texts exactly, since they
                            // are compared as plain strings.
                            switch (parameters.PriceType)
                            {
                                case "cena netto":
                                    fieldName = "Cena_NettoPrzedRabatem";
                                    break;
                                case "cena netto po rabacie":
                                    fieldName = "Cena_NettoPoRabacie";
                                    break;
                                case "cena brutto":
                                    fieldName = "Cena_BruttoPrzedRabatem";
                                    break;
                                case "cena brutto po rabacie":
                                    fieldName = "Cena_BruttoPoRabacie";
                                    break;
                                case "cena magazynowa":
                                    fieldName = "CenaEwidencyjna";
                                    break;
                            }
                            // Two decimals in the current culture, so 12.5 is written as 12.50
                            // with that culture's separator; the quantity field below replaces a
                            // comma with a dot instead.
                            line.Append($"{Convert.ToDecimal(sales[i][fieldName]):#0.00}:");
                            // 8) article count
                            line.Append(":");
                            // 9) measure
                            line.Append($"{sales[i]["w_Jm"].ToString().Replace(":", string.Empty).CutToLength(3)}:");
                            // 10) quantity
                            line.Append(Convert.ToDecimal(sales[i]["Ilosc"]).ToString("#0.000").Replace(",", ".") + ":");
                            // 11) VAT value
                            line.Append($"{sales[i]["w_VatSymbol"].ToString().Replace(":", string.Empty).CutToLength(2)}:");
                            // 12) sale number
                            fieldName = sales[i]["NumerWewnetrzny_PelnaSygnatura"].ToString().Replace(":", string.Empty);
                            // The short form keeps only what follows the first space, so "FS 12/A"
                            // becomes "12/A".
                            if (!parameters.LongDocumentNumber)
                            {
                                // search space char
                                var position = fieldName.IndexOf(' ');
                                // Requires at least one character after the space, so a number
                                // that ends in a space is left as it is.
                                if (position >= 0 && fieldName.Length > position + 1)
                                {
                                    // cur string
                                    fieldName = fieldName.Substring(position + 1).Trim();
                                }
                            }
                            // Whichever form was chosen is passed through CutToLength(10).
                            line.Append($"{fieldName.CutToLength(10)}:");
                            // 13) always "+"
                            line.Append("+:");
                            // 14) doc type
                            line.Append($"{(parameters.DocumentType == "FS" ? "V" : "D")}:");
                            // 15) client symbol
                            line.Append($"{sales[i][parameters.KlientSymbol]}".Replace(":", string.Empty) + ":");
                            // 16) always "3"
                            line.Append("3:");
                            // 17) empty
                            line.Append(":");
                            // write line
                            writer.WriteLine(line.ToString());
                        }

                    }
                }
                finally
                {
                    // normal cursor
                    _processing = false;
                    // Runs even when the query or the writing throws, so the form unlocks; the
                    // exception then passes on and the success message is skipped.
                    lWait.Visible = false;
                    myProgressBar.Visible = false;
                    Cursor = cursorTmp;
                    Refresh();
                }
                // Shown only after every record has been written without an exception.
                MessageBox.Show(this, $@"Eksport do pliku ({fileName}) został zakończony pomyślnie.", @"Koniec eksportu danych", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Does nothing when the filter is already off; otherwise it drops the dialog, so the next
        /// filter starts with empty fields, and applies only the base clause.
        /// </summary>
        private void MnDeleteFilterClick(object sender, EventArgs e)
        {
            if (mnDeleteFilter.Checked)
            {
                return;
            }
            // set flag
            mnFilter.Checked = tbFilter.Checked = false;
            mnDeleteFilter.Checked = tbDeleteFilter.Checked = true;
            // window save
            if (_filter != null)
            {
                _filter.Close();
                _filter = null;
            }
            DoFilter();
        }

        /// <summary>
        /// Reuses the kept dialog so earlier entries reappear. OK applies the filter and unticks
        /// every row; cancel calls MnDeleteFilterClick, which goes ahead because the flags were
        /// just set to filter-on.
        /// </summary>
        private void MnFilterClick(object sender, EventArgs e)
        {
            // set flag
            mnFilter.Checked = tbFilter.Checked = true;
            mnDeleteFilter.Checked = tbDeleteFilter.Checked = false;
            // filter window
            if (_filter == null)
            {
                _filter = new frmFilter();
            }
            _filter.ShowDialog(this);
            if (_filter.DialogResult == DialogResult.OK)
            {
                DoFilter();
                MnOdznaczWszystkieClick(null, null);
            }
            else
            {
                MnDeleteFilterClick(null, null);
            }
        }

        private void MnZaznaczWszystkieClick(object sender, EventArgs e)
        {
            // Unticks every row of the table first, including rows hidden by the filter, then
            // ticks only rows in the view, so the ticks match exactly what is visible.
            for (var i = 0; i < myResultGrid.dataView.Table.Rows.Count; i++)
            {
                myResultGrid.dataView.Table.Rows[i]["w_IsSelect"] = 0;
            }
            for (var i = 0; i < myResultGrid.dataView.Count; i++)
            {
                myResultGrid.dataView[i]["w_IsSelect"] = 1;
            }
            myResultGrid.Invalidate();
        }

        private void MnOdznaczWszystkieClick(object sender, EventArgs e)
        {
            // Works on the whole table, so hidden rows are unticked as well.
            for (var i = 0; i < myResultGrid.dataView.Table.Rows.Count; i++)
            {
                myResultGrid.dataView.Table.Rows[i]["w_IsSelect"] = 0;
            }
            myResultGrid.Invalidate();
        }

        private void MnZakonczClick(object sender, EventArgs e)
        {
            // close form
            Close();
        }
        #endregion

        #region Other private methods

        /// <summary>
        /// Loads the document list for the current period into the grid, rebuilds the column styles
        /// and resets the sort to column 1 ascending. The constant 1 in w_IsSelect makes every
        /// loaded row start ticked, and any earlier ticks are lost.
        /// </summary>
        private void GetData()
        {
            // check if processing
            if (_processing)
            {
                return;
            }
            // mark as processing
            _processing = true;
            // show wait cursor 
            var cursorTmp = Cursor;
            Cursor = Cursors.WaitCursor;
            lWait.Visible = true;
            Refresh();
            try
            {
                // get parameter
                var parameters = ParameterHelper.Read(_connection);
                // create query
                var query = "SELECT (1) AS w_IsSelect, [DataWprowadzenia] AS w_DataWyst, [NumerWewnetrzny_PelnaSygnatura] AS w_NrPelny, [NazwaSkrocona] AS w_Kontrahent,";
                query += " [Wartosc_BruttoPoRabacie] AS w_WartBrutto, [NumerWewnetrzny_Numer] AS w_Nr, [ModelDanychContainer].[Dokumenty].[Id] AS w_Id FROM [ModelDanychContainer].[Dokumenty]";
                query += " INNER JOIN [ModelDanychContainer].[Podmioty] ON [ModelDanychContainer].[Dokumenty].[PodmiotWybranyId]=[ModelDanychContainer].[Podmioty].[Id]";
                // DocumentType has its quotes doubled before it goes into the literal; when it is
                // null the literal is empty.
                query += $" WHERE ([Symbol] = '{parameters.DocumentType?.Replace("'", "''")}')";
                query += " AND ([StatusDokumentuId] IN (SELECT [Id] FROM [ModelDanychContainer].[StatusyDokumentow] WHERE [SkutekMagazynowyWydania] = 3))";
                // if set date
                if (!_notSetDate)
                {
                    // Dates are sent as yyyyMMdd literals. The upper bound is the next midnight, so
                    // documents entered during the last day of the period are included.
                    query += $" AND ([DataWprowadzenia] >= '{_dateFrom:yyyyMMdd}')";
                    // The upper bound is the day after _dateTo, so a period ending on the 31st
                    // compares against the 1st of the next month.
                    query += $" AND ([DataWprowadzenia] < '{_dateTo.AddDays(1):yyyyMMdd}')";
                }
                // get sales
                var sales = CommonHelper.GetDataView(_connection, query);
                // set grid
                myResultGrid.DataSource = sales;
                // Has to follow DataSource, since the new style's MappingName is taken from the
                // newly bound table.
                FormatGrid();
                // sort list
                myResultGrid.SortAscent = true;
                // Column 1 is the first column with a header, the date column, because SortList
                // and SortChanged count from 1 and skip the tick column.
                myResultGrid.SortedColumn = 1;
                myResultGrid.MakeSort();
                // set focus on grid
                ActiveControl = myResultGrid;
                myResultGrid.Focus();
                // Lets pending window messages run before the finally block hides the wait label.
                Application.DoEvents();
            }
            finally
            {
                // hide wait cursor
                Cursor = cursorTmp;
                lWait.Visible = false;
                _processing = false;
            }
            Refresh();
            myResultGrid.Focus();
        }

        /// <summary>
        /// Builds the five column styles (tick, date, number, contractor, value) and replaces
        /// whatever style the grid had. Widths come from the registry, keyed by header text, with
        /// defaults 70, 120, 210 and 80.
        /// </summary>
        private void FormatGrid()
        {
            // set value to registry
            myResultGrid.RegisterPrefsPath = _keyName;
            // open key or create new one
            var regKey = Registry.CurrentUser.OpenSubKey(myResultGrid.RegisterPrefsPath);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(myResultGrid.RegisterPrefsPath);
            }
            // grid
            var tableStyle = new DataGridTableStyle
            {
                AllowSorting = false,
                ColumnHeadersVisible = true,
                RowHeadersVisible = false,
                DataGrid = myResultGrid,
                ForeColor = myResultGrid.ForeColor,
                AlternatingBackColor = Color.FromArgb(240, 240, 240),
                BackColor = Color.White,
                GridLineColor = Color.FromArgb(231, 231, 234),
                HeaderBackColor = Color.Gray,
                HeaderForeColor = Color.FromArgb(255, 255, 255),
                SelectionBackColor = Color.FromArgb(12, 7, 169),
                SelectionForeColor = Color.FromArgb(255, 255, 255),
                RowHeaderWidth = 0,
                MappingName = myResultGrid.dataView.Table.TableName
            };
            // The style stays with the grid; the key is closed once the widths are read.
            using (regKey)
            {
                // create checkbox column
                tableStyle.GridColumnStyles.Add(new TickColumn
                {
                    Width = 20,
                    MappingName = @"w_IsSelect",
                    HeaderText = "",
                    ReadOnly = false,
                    AllowNull = false,
                    TrueValue = 1,
                    FalseValue = 0
                });
                // create date column
                var dColumn = new DateColumn(myResultGrid, myResultGrid.Font)
                {
                    MappingName = @"w_DataWyst",
                    HeaderText = "Data",
                    ReadOnly = false,
                    StringFormat = @"yyyy-MM-dd"
                };
                // ListNumber gets the column's index in the bound table, looked up by MappingName.
                dColumn.ListNumber = myResultGrid.dataView.Table.Columns.IndexOf(dColumn.MappingName);
                // readsettings width column
                var tmp = 70;
                if (regKey != null)
                {
                    // Unparsable stored text makes TryParse set tmp to 0, so that column gets
                    // width 0.
                    int.TryParse(regKey.GetValue(dColumn.HeaderText, tmp).ToString(), out tmp);
                }
                dColumn.Width = tmp;
                // add date column
                tableStyle.GridColumnStyles.Add(dColumn);
                // create number column
                var tColumn = new TextColumn(myResultGrid, myResultGrid.Font)
                {
                    MappingName = @"w_NrPelny",
                    HeaderText = "Numer",
                    ReadOnly = false
                };
                tColumn.ListNumber = myResultGrid.dataView.Table.Columns.IndexOf(tColumn.MappingName);
                // readsettings width column
                tmp = 120;
                if (regKey != null)
                {
                    int.TryParse(regKey.GetValue(tColumn.HeaderText, tmp).ToString(), out tmp);
                }
                tColumn.Width = tmp;
                // add number column
                tableStyle.GridColumnStyles.Add(tColumn);
                // create contractor column
                tColumn = new TextColumn(myResultGrid, myResultGrid.Font)
                {
                    MappingName = @"w_Kontrahent",
                    HeaderText = "Kontrahent",
                    ReadOnly = false
                };
                tColumn.ListNumber = myResultGrid.dataView.Table.Columns.IndexOf(tColumn.MappingName);
                // readsettings width column
                tmp = 210;
                if (regKey != null)
                {
                    int.TryParse(regKey.GetValue(tColumn.HeaderText, tmp).ToString(), out tmp);
                }
                tColumn.Width = tmp;
                // add contractor column
                tableStyle.GridColumnStyles.Add(tColumn);
                // create value column
                tColumn = new TextColumn(myResultGrid, myResultGrid.Font)
                {
                    MappingName = @"w_WartBrutto",
                    HeaderText = "Wartość",
                    ReadOnly = false,
                    StringAlignment = StringAlignment.Far,
                    StringFormat = @"{0:#,##0.00}"
                };
                tColumn.ListNumber = myResultGrid.dataView.Table.Columns.IndexOf(tColumn.MappingName);
                // readsettings width column
                tmp = 80;
                if (regKey != null)
                {
                    int.TryParse(regKey.GetValue(tColumn.HeaderText, tmp).ToString(), out tmp);
                }
                tColumn.Width = tmp;
                // add value column
                tableStyle.GridColumnStyles.Add(tColumn);
                // Row height is the font height times 1.25, truncated, times RowLines; a 13-pixel
                // font gives 16 per line.
                myResultGrid.RowHeight = (int)(myResultGrid.Font.GetHeight() * 1.25) * myResultGrid.RowLines;
                // send to grid
                myResultGrid.TableStyles.Clear();
                // Clearing first keeps a single style, so repeated GetData calls do not stack
                // styles.
                myResultGrid.TableStyles.Add(tableStyle);
            }
        }

        /// <summary>
        /// Mono's DataGridBoolColumn ticks only bool data, and on the read-only grid it keeps and
        /// toggles a tick state of its own for the cell being edited. This one hands it the stored
        /// value and never starts an edit, so the tick always shows w_IsSelect, which
        /// CheckUnCheckRow alone changes. When a filter shrinks the view, Mono repaints before it
        /// drops the rows that are gone; those get DBNull, as Mono's own column styles give them.
        /// </summary>
        private class TickColumn : DataGridBoolColumn
        {
            /// <summary>
            /// The grid is bound to a DataView, so each list item is read as a DataRowView.
            /// </summary>
            protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum) =>
                rowNum < source.Count ? ((DataRowView)source.List[rowNum])[MappingName] : DBNull.Value;

            protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
            {
            }
        }

        /// <summary>
        /// Builds a DataView RowFilter from the filter dialog's checked dates and parsed fields.
        /// The base clause gives every later clause an AND to follow.
        /// </summary>
        private void DoFilter()
        {

            // create row filter
            var filter = @"([w_Id] <> -1)";
            if (_filter != null)
            {
                if (_filter.dtpDataOd.Checked)
                {
                    // The date is written with ToShortDateString, so its text follows the current
                    // culture.
                    filter += $" AND ([w_DataWyst] >= '{_filter.dtpDataOd.Value.ToShortDateString()}')";
                }
                if (_filter.dtpDataDo.Checked)
                {
                    // Before the next midnight, so rows entered later that day stay in.
                    filter += $" AND ([w_DataWyst] < '{_filter.dtpDataDo.Value.Date.AddDays(1).ToShortDateString()}')";
                }
                // A number is added only if it parses as an integer, as the value below.
                int nNumber;
                // Empty or non-numeric text adds no condition rather than failing.
                if (!string.IsNullOrEmpty(_filter.txtNumerOd.Text.Trim()) && int.TryParse(_filter.txtNumerOd.Text.Trim(), out nNumber))
                {
                    filter += $" AND ([w_Nr] >= {nNumber})";
                }
                if (!string.IsNullOrEmpty(_filter.txtNumerDo.Text.Trim()) && int.TryParse(_filter.txtNumerDo.Text.Trim(), out nNumber))
                {
                    filter += $" AND ([w_Nr] <= {nNumber})";
                }
                if (!string.IsNullOrEmpty(_filter.txtKontrahent.Text.Trim()))
                {
                    // LIKE takes [, * and % inside the text only in brackets.
                    filter += $" AND ([w_Kontrahent] LIKE '%{_filter.txtKontrahent.Text.Trim().Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]")}%')";
                }
                double dNumber;
                if (!string.IsNullOrEmpty(_filter.txtWartosc.Text.Trim()) && double.TryParse(_filter.txtWartosc.Text.Trim(), out dNumber))
                {
                    // The operator is taken from cmbWartosc's text, and the number is written with
                    // a dot because filter expressions expect one; 12,5 becomes 12.5.
                    filter += $" AND ([w_WartBrutto] {_filter.cmbWartosc.Text.Trim()} {dNumber.ToString().Replace(',', '.')})";
                }
            }
            // apply row filter
            myResultGrid.dataView.RowFilter = filter;
        }

        /// <summary>
        /// Shared click handler for the ascending and descending items and the four column items.
        /// For a column item it counts column styles with a header, skipping the tick column, until
        /// MappingName equals the item's Tag; mnKontrahent with tag w_Kontrahent is the third,
        /// giving SortedColumn 3.
        /// </summary>
        private void SortList(object sender, EventArgs arg)
        {
            // get sender
            if (sender.Equals(mnRosnaco))
            {
                // set menu
                mnRosnaco.Checked = true;
                mnMalejaco.Checked = false;
                // sort list
                myResultGrid.SortAscent = true;
            }
            else
            {
                if (sender.Equals(mnMalejaco))
                {
                    // set menu
                    mnRosnaco.Checked = false;
                    mnMalejaco.Checked = true;
                    // sort list
                    myResultGrid.SortAscent = false;
                }
                else
                {
                    var iSortColumn = 0;
                    // search in style
                    foreach (DataGridColumnStyle gridColumn in myResultGrid.TableStyles[0].GridColumnStyles)
                    {
                        if (string.IsNullOrEmpty(gridColumn.HeaderText)) continue;
                        iSortColumn += 1;
                        // Items without a Tag never match, and SortedColumn then stays as it was.
                        if (gridColumn.MappingName != ((ToolStripMenuItem)sender).Tag?.ToString()) continue;
                        // set menu
                        ((ToolStripMenuItem)sender).Checked = true;
                        // set column
                        myResultGrid.SortedColumn = iSortColumn;
                        break;
                    }
                }
            }
            // sort grid
            myResultGrid.MakeSort();
        }

        /// <summary>
        /// Sets all four column ticks and both direction ticks from the grid's state; this relies
        /// on the mnUporzadkuj items being in the same order as the headed columns.
        /// </summary>
        private void SortChanged(object sender, EventArgs arg)
        {
            for (var i = 0; i < mnUporzadkuj.DropDownItems.Count; i++)
            {
                ((ToolStripMenuItem)mnUporzadkuj.DropDownItems[i]).Checked = i == (myResultGrid.SortedColumn - 1);
            }
            mnRosnaco.Checked = myResultGrid.SortAscent;
            mnMalejaco.Checked = !(myResultGrid.SortAscent);
        }

        private void SetLabelValue()
        {
            // clear value
            lOkres.Text = string.Empty;
            // check if not set
            if (_notSetDate)
            {
                return;
            }
            // Both bounds are shown inclusive, exactly as chosen, without the extra day GetData
            // adds.
            lOkres.Text = $@"od {_dateFrom:yyyy-MM-dd} do {_dateTo:yyyy-MM-dd}";
        }

        /// <summary>
        /// Toggles w_IsSelect of the current row. A mouse click counts only on a cell of column 0,
        /// the tick column; Space needs only a current row. CurrentRowIndex is a position in the
        /// filtered, sorted view, so the row changed is the one shown there.
        /// </summary>
        private void CheckUnCheckRow(bool hitTest, int x, int y)
        {
            // if hittest use cell
            if (hitTest)
            {
                if (myResultGrid.HitTest(x, y).Type != DataGrid.HitTestType.Cell)
                {
                    return;
                }
                if (myResultGrid.Count == 0 || myResultGrid.CurrentCell.ColumnNumber != 0)
                {
                    return;
                }
            }
            else
            {
                if (myResultGrid.Count == 0 || myResultGrid.CurrentCell.RowNumber < 0)
                {
                    return;
                }
            }
            // set value
            if (myResultGrid.dataView[myResultGrid.CurrentRowIndex]["w_IsSelect"].ToString() == "1")
            {
                myResultGrid.dataView[myResultGrid.CurrentRowIndex]["w_IsSelect"] = 0;
            }
            else
            {
                myResultGrid.dataView[myResultGrid.CurrentRowIndex]["w_IsSelect"] = 1;
            }
            // repaint grid
            myResultGrid.Invalidate();

        }

        /// <summary>
        /// Opens the key writable. Row height is stored in every state, but placement is skipped
        /// when minimized so the next load does not restore minimized bounds.
        /// </summary>
        private void WriteToRegistry()
        {
            // open key or create new one
            var regKey = Registry.CurrentUser.OpenSubKey(_keyName, true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(_keyName);
            }
            // update row height
            regKey?.SetValue("RowHeight", myResultGrid.RowHeight);
            regKey?.Close();
            // write details
            if (WindowState == FormWindowState.Minimized) return;
            // open key or create new one
            regKey = Registry.CurrentUser.OpenSubKey(_keyName, true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey(_keyName);
            }
            // write
            if (regKey != null)
            {
                // The state is written even when maximized, while the bounds below are written
                // only in Normal, so the last normal size survives a maximized close.
                regKey.SetValue("State", (int)WindowState);
                // if not maximized
                if (WindowState == FormWindowState.Normal)
                {
                    regKey.SetValue("X", Left);
                    regKey.SetValue("Y", Top);
                    regKey.SetValue("Width", Width);
                    regKey.SetValue("Height", Height);
                }
                regKey.Close();
            }
        }
        #endregion
    }
}
