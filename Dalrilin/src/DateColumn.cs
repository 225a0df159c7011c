using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using Microsoft.Win32;
using System.Linq;

namespace Dalrilin
{
    /// <summary>
    /// Date Column Class
    /// </summary>
    public class DateColumn : DataGridColumnStyle
    {
        public Grid grid;
        public GridView gridview;
        public int ListNumber;
        public Font ColumnFont;
        Size colsize;
        public string StringFormat;
        public CultureInfo Culture;
        private int MinWidth = 20;
        public StringAlignment StringAlignment;
        public int CellPadding;
        public string FormatMappingName; // Mapping per la formattazione delle Celle


        public DateColumn(PropertyDescriptor pcol)
            : base(pcol)
        {

        }



        /// <summary>
        /// Creates new DateColumn
        /// </summary>
        /// <param name="grid">Owner grid</param>
        /// <param name="font">Column font</param>
        public DateColumn(Grid grid, Font font)
        {
            ColumnFont = font;
            this.grid = grid;
            // Measures a fixed ten-character date-shaped sample in the column font, so the
            // preferred size is the same for every row whatever the actual values are.
            SizeF dim;
            using (Graphics g = Graphics.FromHwnd(this.grid.FindForm().Handle))
                dim = g.MeasureString("9999-99-99", ColumnFont);
            // Two extra pixels of width are added to the measured text. Measurement truncates, so
            // 61.7 x 13.2 becomes a 63 x 13 preferred size.
            colsize = new Size((int)dim.Width + 2, (int)dim.Height);
            // Width changes are clamped to MinWidth and saved to the registry. Header text changes
            // recompute MinWidth from the header's measured width.
            this.WidthChanged += new EventHandler(CheckWidth);
            this.HeaderTextChanged += new EventHandler(CalcMinWidth);
        }

        /// <summary>
        /// Creates new DateColumn
        /// </summary>
        /// <param name="grid">Owner gridview</param>
        /// <param name="font">Column font</param>
        public DateColumn(GridView grid, Font font)
        {
            // Same setup as the Grid constructor, but it binds to a GridView. Only one of grid and
            // gridview is set, and every later branch tests grid first.
            ColumnFont = font;
            this.gridview = grid;
            SizeF dim;
            using (Graphics g = Graphics.FromHwnd(gridview.FindForm().Handle))
                dim = g.MeasureString("9999-99-99", ColumnFont);
            colsize = new Size((int)dim.Width + 2, (int)dim.Height);
            this.WidthChanged += new EventHandler(CheckWidth);
            this.HeaderTextChanged += new EventHandler(CalcMinWidth);
        }

        /// <summary>
        /// Method is called if the user cancel a cell editing
        /// </summary>
        /// <param name="RowNum"></param>
        protected override void Abort(int RowNum)
        {
        }

        /// <summary>
        /// Method is called if the user end a cell editing
        /// </summary>
        /// <param name="DataSource"></param>
        /// <param name="RowNum"></param>
        /// <returns></returns>
        protected override bool Commit(CurrencyManager DataSource, int RowNum)
        {
            return true;
        }

        /// <summary>
        /// Method is called if the user whan tu start a cell editing
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Rownum"></param>
        /// <param name="Bounds"></param>
        /// <param name="ReadOnly"></param>
        /// <param name="InstantText"></param>
        /// <param name="CellIsVisible"></param>
        protected override void Edit(CurrencyManager Source, int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
        {
        }

        /// <summary>
        /// Returns the minimum height of the column
        /// </summary>
        /// <returns></returns>
        protected override int GetMinimumHeight()
        {
            // Rows take the owner's row height. The value 12 applies only when neither owner is
            // set, as with the PropertyDescriptor constructor.
            if (grid != null)
                return grid.RowHeight;
            if (gridview != null)
                return gridview.RowHeight;
            return 12;
        }

        /// <summary>
        /// Returns the preferred height of the column
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Value"></param>
        /// <returns></returns>

        protected override int GetPreferredHeight(Graphics g, object Value)
        {
            return GetMinimumHeight();
        }

        /// <summary>
        /// Returns the preferred size of the column
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            return colsize;
        }

        /// <summary>
        /// Draws one cell for all three Paint overloads. The brushes and alignment passed to those
        /// overloads are ignored, because colors always come from the table style, the selection
        /// state and the optional format column.
        /// </summary>
        private void PrintDate(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            FontStyle fs = FontStyle.Regular;


            // Prepara Pennello per testo e sfondo
            SolidBrush ptext;
            SolidBrush pback;

            // With a Grid, only the current cell's row counts as selected. With a multiselect
            // GridView, any row listed in SelectedRowsId counts as selected.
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
                // Odd row numbers get AlternatingBackColor, so row 3 uses it and row 4 uses
                // BackColor. Selected rows always use SelectionBackColor instead.
                if ((RowNum & 1) == 1)
                    pback = new SolidBrush(this.DataGridTableStyle.AlternatingBackColor);
                else
                    pback = new SolidBrush(this.DataGridTableStyle.BackColor);
            }

            // The background is filled before the value is read, so a null, DBNull or unreadable
            // value still leaves a painted empty cell.
            g.FillRectangle(pback, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            pback.Dispose();

            // Prepare objecet to print
            object o;

            try
            {
                o = GetColumnValueAtRow(Source, RowNum);
            }
            catch (Exception exc)  // Succede quando apre lo spazio bianco nel datagrid 
            {  // in alcuni casi da il seguente errore: Cross-thread operation not valid: Control accessed from a thread other than the thread it was created on.
                exc.Source = exc.Source;
                try
                {
                    // Falls back to reading the owner's dataView (the Grid's, else the GridView's)
                    // directly by row and column index. If that also throws, o stays null and only
                    // the background is drawn.
                    o = (grid != null ? grid.dataView : gridview.dataView)[RowNum][ListNumber];
                }
                catch
                {
                    o = null;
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
                    // The format column holds text such as "Color={#FF0000FF} Style={bold,
                    // italic}". Any exception from here down is swallowed and leaves the defaults
                    // in place.
                    string format = (grid != null ? grid.dataView : gridview.dataView)[RowNum][FormatMappingName].ToString();
                    string colorskey = "Color={";
                    if (format.Contains(colorskey))
                    {
                        int cStart = format.IndexOf(colorskey) + colorskey.Length;
                        int cEnd = format.IndexOf("}", cStart);
                        ptext.Dispose();
                        ptext = new SolidBrush(TextColumn.FormatColor(format.Substring(cStart, cEnd - cStart).Trim().Replace("#", "")));
                    }
                    string stylekey = "Style={";
                    // Color is applied before Style is parsed. If the Style block is missing, the
                    // exception is caught here but the color already set is kept.
                    int sStart = format.IndexOf(stylekey) + stylekey.Length;
                    int sEnd = format.IndexOf("}", sStart);

                    string[] splits = format.Substring(sStart, sEnd - sStart).Trim().Split(',');
                    if (splits.Length > 0)
                    {
                        // Style names are matched after trimming, without regard to case, and
                        // combined with OR. Unknown names are ignored, and duplicates have no
                        // extra effect.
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
                String str;
                if (Culture != null)
                {

                    // The stored value is converted to text and parsed back as a DateTime, so
                    // non-date content throws during painting. A null Culture means the current
                    // culture is used for formatting.
                    str = DateTime.Parse(o.ToString()).ToString(StringFormat, Culture);
                }
                else
                {

                    str = DateTime.Parse(o.ToString()).ToString(StringFormat);
                }
                StringFormat strformat = new StringFormat();
                strformat.Alignment = StringAlignment;
                // The text rectangle is shifted right by CellPadding and narrowed by the same
                // amount, so padding applies to the left edge only.
                RectangleF Rect = new RectangleF(Bounds.X + CellPadding, Bounds.Y, Bounds.Width - CellPadding, Bounds.Height);
                Font font = fs != FontStyle.Regular ? new Font(ColumnFont, fs) : ColumnFont;

                if (grid != null && grid.ColumnPaintCtrl != null)
                {
                    // The paint callback receives the formatted string, font, brush and the full
                    // row data, and may replace any of them before drawing.
                    Grid.ColumnPaintCtrlArgs e = new Grid.ColumnPaintCtrlArgs();
                    e.strval = str;
                    e.font = font;
                    e.draw = ptext;
                    e.format = strformat;
                    // Row data and column metadata are indexed with the same RowNum and ListNumber
                    // as the grid's dataView and Connection.Columns.
                    e.data = grid.dataView[RowNum].Row.ItemArray;
                    e.column = grid.Connection.Columns[ListNumber];
                    e.grid = grid;

                    grid.ColumnPaintCtrl(this, e);
                    // Reapplied after the callback so that selected rows always draw in
                    // SelectionForeColor, even if the callback or the format column changed the
                    // brush.
                    if (issel)
                        e.draw = new SolidBrush(this.DataGridTableStyle.SelectionForeColor);
                    g.DrawString(e.strval, e.font, e.draw, Rect, e.format);
                    if (issel)
                        e.draw.Dispose();
                }
                else if (gridview != null && gridview.ColumnPaintCtrl != null)
                {
                    GridView.ColumnPaintCtrlArgs e = new GridView.ColumnPaintCtrlArgs();
                    e.strval = str;
                    e.font = font;
                    e.draw = ptext;
                    e.format = strformat;
                    e.data = gridview.dataView[RowNum].Row.ItemArray;
                    e.grid = gridview;
                    e.style = this;
                    // Unlike the Grid path, no column metadata is passed here. Instead the column
                    // style itself goes in e.style.
                    gridview.ColumnPaintCtrl(this, e);
                    if (issel)
                        e.draw = new SolidBrush(this.DataGridTableStyle.SelectionForeColor);
                    g.DrawString(e.strval, e.font, e.draw, Rect, e.format);
                    if (issel)
                        e.draw.Dispose();
                }
                else
                {
                    g.DrawString(str, font, ptext, Rect, strformat);
                }
                if (font != ColumnFont)
                    font.Dispose();
                strformat.Dispose();
            }
            ptext.Dispose();
        }

        // Paint method

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            PrintDate(g, Bounds, Source, RowNum);
        }

        /// <summary>
        /// Paint method
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Bounds"></param>
        /// <param name="Source"></param>
        /// <param name="RowNum"></param>
        /// <param name="AlignToRight"></param>
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            PrintDate(g, Bounds, Source, RowNum);
        }

        /// <summary>
        /// Paint method
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Bounds"></param>
        /// <param name="Source"></param>
        /// <param name="RowNum"></param>
        /// <param name="BackBrush"></param>
        /// <param name="ForeBrush"></param>
        /// <param name="AlignToRight"></param>
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            PrintDate(g, Bounds, Source, RowNum);
        }

        private void CheckWidth(object sender, EventArgs e)
        {
            // Enforced on every width change. Reassigning Width raises WidthChanged again, but the
            // second pass passes the check and just saves the width again.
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
            SizeF size;
            if (grid != null)
                using (Graphics g = Graphics.FromHwnd(grid.FindForm().Handle))
                    size = g.MeasureString(HeaderText, ColumnFont);
            else if (gridview != null)
                using (Graphics g = Graphics.FromHwnd(gridview.FindForm().Handle))
                    size = g.MeasureString(HeaderText, ColumnFont);
            else
                size = new SizeF(20, 12);
            // The floor is 20 pixels, so a short or empty header still leaves a usable column.
            if (size.Width < 20)
                MinWidth = 20;
            else
                MinWidth = (int)size.Width;
        }
    }
}
