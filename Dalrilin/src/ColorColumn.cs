/*
 * Paints a grid column whose cell values are ARGB integers as a 20-pixel colour swatch with a
 * black outline, drawn over the row's background. Every Paint overload goes to PrintColor.
 * PrintColor picks the selection, alternating or plain background colour from the table style and
 * the owner's selection state, reads the cell value with fallbacks, and draws the swatch. The
 * column is read-only, since the editing hooks do nothing. The owner-based constructors hook width
 * and header events, so the width is kept at or above MinWidth and each change is saved to the
 * registry.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using Microsoft.Win32;
using System.Linq;

namespace Dalrilin
{
    public class ColorColumn : DataGridColumnStyle
    {
        /// <summary>
        /// This is the owner when the column is built from a Grid, and gridview stays null; the
        /// GridView constructor does the reverse. Row height, selection, fallback data and the
        /// registry path come from whichever owner is set.
        /// </summary>
        public Grid grid;
        public GridView gridview;
        /// <summary>
        /// Column index into the owner's dataView rows, used only when GetColumnValueAtRow throws.
        /// </summary>
        public int ListNumber;
        /// <summary>
        /// The floor that CheckWidth applies; CalcMinWidth resets it.
        /// </summary>
        private int MinWidth = 20;
        public int CellPadding;
        /// <summary>
        /// Name of a dataView column whose text holds tokens such as "Color={...}" and
        /// "Style={...}"; a null or empty name skips reformatting.
        /// </summary>
        public string FormatMappingName; // Mapping per la formattazione delle Celle


        /// <summary>
        /// This constructor sets no owner and does not call Init, so this instance gets no width
        /// clamping or registry saving.
        /// </summary>
        public ColorColumn(PropertyDescriptor pcol)
            : base(pcol)
        {

        }

        public ColorColumn(Grid grid)
        {
            this.grid = grid;
            this.Init();
        }

        public ColorColumn(GridView grid)
        {
            this.gridview = grid;
            this.Init();
        }

        /// <summary>
        /// Every owner constructor must call this, because it wires the handlers that enforce
        /// MinWidth and save the width.
        /// </summary>
        private void Init()
        {
            this.WidthChanged += new EventHandler(CheckWidth);
            this.HeaderTextChanged += new EventHandler(CalcMinWidth);
        }

        protected override void Abort(int RowNum)
        {
        }

        /// <summary>
        /// Nothing is ever edited, so returning true just reports success to the grid.
        /// </summary>
        protected override bool Commit(CurrencyManager DataSource, int RowNum)
        {
            return true;
        }

        protected override void Edit(CurrencyManager Source, int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
        {
        }

        /// <summary>
        /// The Grid's RowHeight takes precedence over the GridView's; with neither owner the height
        /// is 12 pixels.
        /// </summary>
        protected override int GetMinimumHeight()
        {
            if (grid != null)
                return grid.RowHeight;
            if (gridview != null)
                return gridview.RowHeight;
            return 12;
        }

        protected override int GetPreferredHeight(Graphics g, object Value)
        {
            return GetMinimumHeight();
        }

        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            // The width of 20 matches the swatch drawn in PrintColor.
            return new Size(20, GetMinimumHeight());
        }

        private void PrintColor(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            FontStyle fs = FontStyle.Regular;

            // Prepara Pennello per testo e sfondo
            SolidBrush ptext;
            SolidBrush pback;

            // With a Grid, only the current row counts as selected. A multiselect GridView checks
            // SelectedRowsId, and any other GridView checks its current row.
            bool issel = false;
            if (grid != null)
            {
                if (grid.Selectable)
                    if (RowNum == grid.CurrentCell.RowNumber)
                        issel = true;
            }
            else if (gridview != null)
            {
                if (gridview.Selectable)
                {
                    if (gridview.Multiselect)
                        issel = gridview.SelectedRowsId.Contains(RowNum);
                    else
                        issel = RowNum == gridview.CurrentCell.RowNumber;
                }
            }

            if (issel)
            {
                ptext = new SolidBrush(this.DataGridTableStyle.SelectionForeColor);
                pback = new SolidBrush(this.DataGridTableStyle.SelectionBackColor);

            }
            else
            {
                ptext = new SolidBrush(this.DataGridTableStyle.ForeColor);
                // Odd rows (1, 3, 5 and so on) take AlternatingBackColor, and even rows take
                // BackColor.
                if ((RowNum & 1) == 1)
                    pback = new SolidBrush(this.DataGridTableStyle.AlternatingBackColor);
                else
                    pback = new SolidBrush(this.DataGridTableStyle.BackColor);
            }

            g.FillRectangle(pback, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            pback.Dispose();

            // Prepare objecet to print
            object o;
            // Three reads are tried in turn: the bound CurrencyManager, then the Grid's dataView,
            // then the GridView's. A null owner makes its step throw and fall through, and if all
            // three fail o is null, so only the background is drawn.
            try
            {
                o = GetColumnValueAtRow(Source, RowNum);
            }
            catch (Exception exc)  // Succede quando apre lo spazio bianco nel datagrid 
            {  // in alcuni casi da il seguente errore: Cross-thread operation not valid: Control accessed from a thread other than the thread it was created on.
                exc.Source = exc.Source;
                try
                {
                    o = grid.dataView[RowNum][ListNumber];
                }
                catch (Exception exc2)  // Succede quando apre lo spazio bianco nel datagrid 
                {  // in alcuni casi da il seguente errore: Cross-thread operation not valid: Control accessed from a thread other than the thread it was created on.
                    exc2.Source = exc2.Source;
                    try
                    {
                        o = gridview.dataView[RowNum][ListNumber];
                    }
                    catch
                    {
                        o = null;
                    }
                }
                // il problema sta nel fatto che la funzione viene chiamata dalla thread principal e non
                // dalla thread di background che carica i dati
                // questo succede anche con i normal DataGrid
                // Sbattimenti per infilare la funzione nella giusta thread : http://msdn.microsoft.com/en-us/library/aa346855.aspx
            }

            // Riformattazione a seconda del FormatMappingName
            if (!string.IsNullOrEmpty(FormatMappingName))
            {
                try
                {
                    // Only the GridView's dataView is read here. With a Grid owner, gridview is
                    // null, so the lookup throws and the catch skips all reformatting.
                    string format = gridview.dataView[RowNum][FormatMappingName].ToString();
                    string colorskey = "Color={";
                    if (format.Contains(colorskey))
                    {
                        int cStart = format.IndexOf(colorskey) + colorskey.Length;
                        int cEnd = format.IndexOf("}", cStart);
                        ptext.Dispose();
                        // The hex text is parsed as a signed Int32 and passed to Color.FromArgb,
                        // so "#FFFF0000" gives alpha FF and red FF, which is opaque red.
                        ptext = new SolidBrush(Color.FromArgb(System.Int32.Parse(format.Substring(cStart, cEnd - cStart).Trim().Replace("#", ""), System.Globalization.NumberStyles.HexNumber)));
                    }
                    string stylekey = "Style={";
                    int sStart = format.IndexOf(stylekey) + stylekey.Length;
                    int sEnd = format.IndexOf("}", sStart);
                    // Style names are comma-separated and matched case-insensitively after
                    // trimming, so "Bold, italic" sets both flags.
                    string[] splits = format.Substring(sStart, sEnd - sStart).Trim().Split(',');

                    if (splits.Length > 0)
                    {
                        if (splits.Any(x => x.Trim().ToLower() == "bold")) fs |= FontStyle.Bold;
                        if (splits.Any(x => x.Trim().ToLower() == "italic")) fs |= FontStyle.Italic;
                        if (splits.Any(x => x.Trim().ToLower() == "underline")) fs |= FontStyle.Underline;
                        if (splits.Any(x => x.Trim().ToLower() == "strikeout")) fs |= FontStyle.Strikeout;
                    }

                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // Print cell text
            if (o != null && o != System.DBNull.Value)
            {
                int col = 0;
                // A value that does not parse leaves col at 0, which FromArgb turns into fully
                // transparent black. For example, -16776961 is 0xFF0000FF, which is opaque blue.
                Int32.TryParse(o.ToString(), out col);
                SolidBrush pcol = new SolidBrush(Color.FromArgb(col));
                // The swatch is 20 pixels wide and centred in the width less CellPadding: Bounds.X
                // 100, Width 80 and padding 0 give X 130, so it spans 130 to 150 around 140. It
                // sits 1 pixel below the top of the cell and is 3 pixels shorter than the cell.
                RectangleF Rect = new RectangleF(Bounds.X + (Bounds.Width - this.CellPadding) / 2 - 10, Bounds.Y + 1, 20, Bounds.Height - 3);

                // The fill is painted before the outline, so all four edges of the outline show.
                g.FillRectangle(pcol, Rect.X, Rect.Y, Rect.Width, Rect.Height);
                pcol.Dispose();
                g.DrawRectangle(Pens.Black, Rect.X, Rect.Y, Rect.Width, Rect.Height);
            }
            ptext.Dispose();
        }

        /// <summary>
        /// All three overloads ignore AlignToRight and the brushes passed in; the colours come from
        /// the table style.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            PrintColor(g, Bounds, Source, RowNum);
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            PrintColor(g, Bounds, Source, RowNum);
        }


        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            PrintColor(g, Bounds, Source, RowNum);
        }

        /// <summary>
        /// Raises Width to MinWidth if it is smaller, then stores it in HKEY_CURRENT_USER under the
        /// owner's RegisterPrefsPath, in a value named by HeaderText. A null or empty path skips
        /// saving.
        /// </summary>
        private void CheckWidth(object sender, EventArgs e)
        {
            if (Width < MinWidth)
                Width = MinWidth;
            if (grid != null)
                if (grid.RegisterPrefsPath != null && grid.RegisterPrefsPath != "")
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(grid.RegisterPrefsPath))
                        key.SetValue(HeaderText, Width);

            if (gridview != null)
                if (gridview.RegisterPrefsPath != null && gridview.RegisterPrefsPath != "")
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(gridview.RegisterPrefsPath))
                        key.SetValue(HeaderText, Width);

        }

        private void CalcMinWidth(object sender, EventArgs e)
        {
            // The size is fixed rather than measured from HeaderText, so MinWidth always becomes
            // 20.
            SizeF size = new SizeF(20, 12);
            MinWidth = size.Width < 20 ? 20 : (int)size.Width;
        }
    }
}
