/*
 * Paints a read-only column that shows, for each row, the name from a string table indexed by the
 * row's stored short value. The constructors measure every name once to fix the column's preferred
 * size, then hook width and header-text events. All three Paint overloads go to PrintEnum, which
 * fills the background by selection and row parity, reads the value with fallbacks, applies
 * optional per-row Color and Style markup through TextColumn.FormatColor, and lets the owner's
 * paint hook adjust the text. Width changes are clamped to a header-based minimum and saved per
 * user in the registry. The owner must already be on a form, since measuring uses that form's
 * window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Win32;

namespace Dalrilin
{
    /// <summary>
    /// Column that shows a name looked up from NamesTab, using the cell value as the index.
    /// </summary>
    public class EnumColumn : DataGridColumnStyle
    {
        public Grid grid = null;
        public GridView gridview = null;
        /// <summary>
        /// Column index into the owner's data view, used when the currency manager lookup fails
        /// and, for Grid, to pick ce.column.
        /// </summary>
        public int ListNumber;
        public Font ColumnFont;
        /// <summary>
        /// Lookup table for display text: a stored value n shows NamesTab[n].
        /// </summary>
        private string[] NamesTab;
        /// <summary>
        /// Fixed preferred size set by the constructors and returned for every cell.
        /// </summary>
        private Size colsize;
        /// <summary>
        /// Starts at 20 and is only recomputed when the header text changes, so CheckWidth clamps
        /// to 20 until then.
        /// </summary>
        private int MinWidth = 20;
        /// <summary>
        /// Composite format in which {0} is the looked-up name; null draws the name as is.
        /// </summary>
        public string StringFormat;
        public StringAlignment StringAlignment = StringAlignment.Near;
        /// <summary>
        /// Left inset in pixels; the text rectangle loses the same amount of width.
        /// </summary>
        public int CellPadding = 0;
        /// <summary>
        /// Name of a data view column holding Color and Style markup per row; null or empty turns
        /// the markup off.
        /// </summary>
        public string FormatMappingName = null;

        public EnumColumn(PropertyDescriptor pcol) : base(pcol)
        {
        }
        /// <summary>
        /// The gridview branch is never taken, because gridview is still null at this point. When
        /// grid is null the preferred size stays at 60 by 12 and nothing is measured.
        /// </summary>
        public EnumColumn(Grid grid, Font font, string[] NamesTab) : base()
        {
            ColumnFont = font;
            this.grid = grid;
            this.NamesTab = NamesTab;
            Graphics g;
            if (this.grid != null)
            {
                // Measuring uses the form's window, so the grid must already have a parent form; g
                // is disposed after the loop.
                g = Graphics.FromHwnd(this.grid.FindForm().Handle);
            }
            else if (gridview != null)
            {
                g = Graphics.FromHwnd(gridview.FindForm().Handle);
            }
            else
            {
                colsize = new Size(60, 12);
                // Handlers are still attached on this path, so width clamping and saving still
                // run, and CalcMinWidth then falls back to 20.
                this.WidthChanged += new System.EventHandler(this.CheckWidth);
                this.HeaderTextChanged += new System.EventHandler(this.CalcMinWidth);
                return;
            }
            // The preferred width is the widest name plus 2, with a floor of 10. The height is the
            // grid's Height, which is raised to the tallest name if needed.
            int iMaxWidth = 0, iMaxHeight = 0;
            // An empty table leaves both maxima at 0, so the width floor gives a preferred width
            // of 12 and the height stays at the grid's own Height.
            for (int i = 0; i < NamesTab.Length; i++)
            {
                SizeF textSize = g.MeasureString(NamesTab[i], ColumnFont);
                if (iMaxWidth < (int)textSize.Width) iMaxWidth = (int)textSize.Width;
                if (iMaxHeight < (int)textSize.Height) iMaxHeight = (int)textSize.Height;
            }
            g.Dispose();
            if (iMaxWidth < 10) iMaxWidth = 10;
            if (this.grid != null)
            {
                // A side effect on the owner: its Height grows to fit the tallest name and is
                // never lowered here.
                if (this.grid.Height < iMaxHeight) this.grid.Height = iMaxHeight;
                colsize = new Size(iMaxWidth + 2, this.grid.Height);
            }
            else if (gridview != null)
            {
                if (gridview.Height < iMaxHeight) gridview.Height = iMaxHeight;
                colsize = new Size(iMaxWidth + 2, gridview.Height);
            }
            this.WidthChanged += new System.EventHandler(this.CheckWidth);
            this.HeaderTextChanged += new System.EventHandler(this.CalcMinWidth);
        }
        /// <summary>
        /// gridview must be non-null and already on a form, or FindForm().Handle throws.
        /// </summary>
        public EnumColumn(GridView grid, Font font, string[] NamesTab) : base()
        {
            ColumnFont = font;
            this.gridview = grid;
            this.NamesTab = NamesTab;
            // Same measuring as the Grid constructor, without the branch for a missing owner.
            Graphics g = Graphics.FromHwnd(gridview.FindForm().Handle);
            int iMaxWidth = 0, iMaxHeight = 0;
            for (int i = 0; i < NamesTab.Length; i++)
            {
                SizeF textSize = g.MeasureString(NamesTab[i], ColumnFont);
                if (iMaxWidth < (int)textSize.Width) iMaxWidth = (int)textSize.Width;
                if (iMaxHeight < (int)textSize.Height) iMaxHeight = (int)textSize.Height;
            }
            g.Dispose();
            if (iMaxWidth < 10) iMaxWidth = 10;
            if (gridview.Height < iMaxHeight) gridview.Height = iMaxHeight;
            colsize = new Size(iMaxWidth + 2, gridview.Height);
            this.WidthChanged += new System.EventHandler(this.CheckWidth);
            this.HeaderTextChanged += new System.EventHandler(this.CalcMinWidth);
        }
        protected override void Abort(int RowNum) { return; }
        protected override bool Commit(CurrencyManager DataSource, int RowNum) { return true; }
        protected override void Edit(CurrencyManager Source, int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible) { }
        /// <summary>
        /// When both owners are set, Grid's row height wins; with neither the column reports 12
        /// pixels.
        /// </summary>
        protected override int GetMinimumHeight()
        {
            if (grid != null)
            {
                return grid.RowHeight;
            }
            else if (gridview != null)
            {
                return gridview.RowHeight;
            }
            return 12;
        }
        protected override int GetPreferredHeight(Graphics g, object Value)
        {
            return GetMinimumHeight();
        }
        /// <summary>
        /// Every cell reports the same size, worked out once from NamesTab at construction.
        /// </summary>
        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            return colsize;
        }

        private void PrintEnum(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            // Stays Regular unless the markup adds styles; any other value makes the draw step
            // build a new Font.
            FontStyle style = FontStyle.Regular;
            SolidBrush foreBrush, backBrush;
            bool issel = false;
            // Grid only highlights its current row; GridView also honours its multiselect set.
            if (grid != null)
            {
                if (grid.Selectable)
                {
                    if (RowNum == grid.CurrentCell.RowNumber)
                    {
                        issel = true;
                    }
                }
            }
            else if (gridview != null)
            {
                if (gridview.Selectable)
                {
                    if (gridview.Multiselect)
                    {
                        issel = gridview.SelectedRowsId.Contains(RowNum);
                    }
                    else
                    {
                        issel = RowNum == gridview.CurrentCell.RowNumber;
                    }
                }
            }
            if (issel)
            {
                foreBrush = new SolidBrush(DataGridTableStyle.SelectionForeColor);
                backBrush = new SolidBrush(DataGridTableStyle.SelectionBackColor);
            }
            else
            {
                foreBrush = new SolidBrush(DataGridTableStyle.ForeColor);
                // Row 3 takes the alternating colour and row 4 the normal one.
                if ((RowNum & 1) == 1)
                {
                    backBrush = new SolidBrush(DataGridTableStyle.AlternatingBackColor);
                }
                else
                {
                    backBrush = new SolidBrush(DataGridTableStyle.BackColor);
                }
            }
            // The background is painted and its brush released before the value is read, so null,
            // DBNull or out-of-range values still get a filled cell.
            g.FillRectangle(backBrush, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            backBrush.Dispose();

            // The fallback reads the owner's data view, the Grid's or else the GridView's.
            object obj;
            try
            {
                // Reads through the column's bound property on the currency manager; a failure
                // falls through to the owner's data view.
                obj = GetColumnValueAtRow(Source, RowNum);
            }
            catch (Exception ex)
            {
                ex.Source = ex.Source;
                try
                {
                    // With no owner, the null dereference throws and the inner catch leaves obj
                    // null, so no text is drawn.
                    obj = (grid != null ? grid.dataView : gridview.dataView)[RowNum][ListNumber];
                }
                catch
                {
                    obj = null;
                }
            }
            // This parses the same Color and Style markup as TextColumn, read from the owner's
            // data view. Any parse failure is swallowed.
            if (!string.IsNullOrEmpty(FormatMappingName))
            {
                try
                {
                    // Markup is read per row from the named column, so each row can carry its own
                    // colour and style.
                    string strView = (grid != null ? grid.dataView : gridview.dataView)[RowNum][FormatMappingName].ToString();
                    string refFormat = "Color={";
                    if (strView.Contains(refFormat))
                    {
                        // For "Color={#00FF00}" the start index is 0 + 7 = 7 and the closing brace
                        // sits at 14, so Substring(7, 7) yields "#00FF00" and the hash is stripped
                        // before parsing.
                        int iIndFormat = strView.IndexOf(refFormat) + refFormat.Length;
                        int findFormat = strView.IndexOf("}", iIndFormat);
                        // The old brush is released before being replaced, and the final Dispose
                        // at the end releases whichever brush is current.
                        foreBrush.Dispose();
                        foreBrush = new SolidBrush(TextColumn.FormatColor(strView.Substring(iIndFormat, findFormat - iIndFormat).Trim().Replace("#", "")));
                    }

                    // The colour is set before this block runs, so if style parsing throws, the
                    // catch keeps the parsed colour and a Regular style.
                    refFormat = "Style={";
                    int iInd = strView.IndexOf(refFormat) + refFormat.Length;
                    int find = strView.IndexOf("}", iInd);
                    string[] sMembers = strView.Substring(iInd, find - iInd).Trim().Split(',');
                    if (sMembers.Length > 0)
                    {
                        // Each entry is trimmed and lower-cased, so "Style={ Bold , ITALIC }"
                        // gives Bold | Italic; unknown names are ignored.
                        if (sMembers.Any(x => x.Trim().ToLower() == "bold"))
                        {
                            style = style | FontStyle.Bold;
                        }
                        if (sMembers.Any(x => x.Trim().ToLower() == "italic"))
                        {
                            style = style | FontStyle.Italic;
                        }
                        if (sMembers.Any(x => x.Trim().ToLower() == "underline"))
                        {
                            style = style | FontStyle.Underline;
                        }
                        if (sMembers.Any(x => x.Trim().ToLower() == "strikeout"))
                        {
                            style = style | FontStyle.Strikeout;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // The cell must hold a boxed short. Unboxing any other numeric type throws here, and
            // that exception is not caught.
            if (obj != null && obj != DBNull.Value)
            {
                // Values outside the range 0 to NamesTab.Length - 1 draw only the background. For
                // example, with three names only 0, 1 and 2 get text.
                if (((short)obj >= 0) && ((short)obj < NamesTab.Length))
                {
                    string strval = NamesTab[(short)obj];
                    if (StringFormat != null)
                    {
                        // The format is applied to the looked-up name, not to the stored number.
                        strval = string.Format(StringFormat, strval);
                    }
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment;
                    // With Bounds.X = 100, Width = 80 and CellPadding = 4, text is laid out from X
                    // = 104 with width 76.
                    RectangleF InflatedBounds = new RectangleF(Bounds.X + CellPadding, Bounds.Y, Bounds.Width - CellPadding, Bounds.Height);
                    // A styled font is built on top of ColumnFont and disposed after drawing;
                    // ColumnFont itself is never disposed here.
                    Font font = style == FontStyle.Regular ? ColumnFont : new Font(ColumnFont, style);

                    // If both owners exist, only Grid's hook runs. Grid's arguments carry the
                    // connection column, while GridView's carry this column style instead.
                    if (grid != null && grid.ColumnPaintCtrl != null)
                    {
                        Grid.ColumnPaintCtrlArgs ce = new Grid.ColumnPaintCtrlArgs();
                        ce.strval = strval;
                        ce.font = font;
                        ce.draw = foreBrush;
                        ce.format = format;
                        ce.data = grid.dataView[RowNum].Row.ItemArray;
                        ce.column = grid.Connection.Columns[ListNumber];
                        ce.grid = grid;
                        // The handler can rewrite ce, but a selected row always keeps the
                        // selection text colour.
                        grid.ColumnPaintCtrl(this, ce);
                        if (issel)
                        {
                            // This brush is created only for the selected row and disposed
                            // straight after drawing; foreBrush is still released at the end.
                            ce.draw = new SolidBrush(DataGridTableStyle.SelectionForeColor);
                        }
                        g.DrawString(ce.strval, ce.font, ce.draw, InflatedBounds, ce.format);
                        if (issel)
                        {
                            ce.draw.Dispose();
                        }
                    }
                    else if (gridview != null && gridview.ColumnPaintCtrl != null)
                    {
                        GridView.ColumnPaintCtrlArgs ce = new GridView.ColumnPaintCtrlArgs();
                        ce.strval = strval;
                        ce.font = font;
                        ce.draw = foreBrush;
                        ce.format = format;
                        ce.data = gridview.dataView[RowNum].Row.ItemArray;
                        ce.grid = gridview;
                        ce.style = this;
                        gridview.ColumnPaintCtrl(this, ce);
                        if (issel)
                        {
                            ce.draw = new SolidBrush(DataGridTableStyle.SelectionForeColor);
                        }
                        g.DrawString(ce.strval, ce.font, ce.draw, InflatedBounds, ce.format);
                        if (issel)
                        {
                            ce.draw.Dispose();
                        }
                    }
                    else
                    {
                        g.DrawString(strval, font, foreBrush, InflatedBounds, format);
                    }
                    // Only a font built in this method is disposed, so the shared ColumnFont
                    // survives across paints.
                    if (font != ColumnFont)
                    {
                        font.Dispose();
                    }
                    format.Dispose();
                }
            }
            // Runs on every path, including when no text was drawn.
            foreBrush.Dispose();
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            PrintEnum(g, Bounds, Source, RowNum);
        }
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            PrintEnum(g, Bounds, Source, RowNum);
        }
        /// <summary>
        /// AlignToRight and the supplied brushes are ignored; colours come from the table style,
        /// the markup and the paint hook.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            PrintEnum(g, Bounds, Source, RowNum);
        }

        /// <summary>
        /// Clamps the width to the minimum, then saves it per user in the registry under the header
        /// text. The two owner checks are independent, so a column with both owners writes twice.
        /// </summary>
        private void CheckWidth(object sender, EventArgs e)
        {
            // Setting Width raises WidthChanged again. With MinWidth 64 and a drag to 30, the
            // nested call stores 64, then this call stores 64 again.
            if (Width < MinWidth)
            {
                Width = MinWidth;
            }
            if (grid != null)
            {
                if ((grid.RegisterPrefsPath != null) && (grid.RegisterPrefsPath != ""))
                {
                    // CreateSubKey opens the key or creates it under HKEY_CURRENT_USER; the int
                    // width is written as a DWORD named after the header text.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(grid.RegisterPrefsPath))
                    {
                        key.SetValue(HeaderText, Width);
                    }
                }
            }
            if (gridview != null)
            {
                if ((gridview.RegisterPrefsPath != null) && (gridview.RegisterPrefsPath != ""))
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(gridview.RegisterPrefsPath))
                    {
                        key.SetValue(HeaderText, Width);
                    }
                }
            }
        }
        /// <summary>
        /// The minimum width is the header text width, or 20 pixels if that is smaller. With no
        /// owner it stays at 20.
        /// </summary>
        private void CalcMinWidth(object sender, EventArgs e)
        {
            SizeF textSize;
            if (grid != null)
            {
                // The owner must be on a form here too, because measuring uses that form's window.
                using (Graphics g = Graphics.FromHwnd(grid.FindForm().Handle))
                {
                    textSize = g.MeasureString(HeaderText, ColumnFont);
                }
            }
            else if (gridview != null)
            {
                using (Graphics g = Graphics.FromHwnd(gridview.FindForm().Handle))
                {
                    textSize = g.MeasureString(HeaderText, ColumnFont);
                }
            }
            else
            {
                textSize = new SizeF(20, 12);
            }
            if (textSize.Width < 20)
            {
                MinWidth = 20;
            }
            else
            {
                // The measured width is truncated, so a 57.8-pixel header gives a minimum of 57.
                // The current width is not changed until the next WidthChanged.
                MinWidth = (int)textSize.Width;
            }
        }
    }
}
