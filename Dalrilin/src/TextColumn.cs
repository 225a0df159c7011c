/*
 * Paints a read-only text cell for a Grid or GridView, with selection and alternating-row colours,
 * per-cell override colours and font styles read from a mapping column. Every Paint overload goes
 * to PrintWrapped. It picks brushes, lets the DataGridDisableCell event swap in the edit colours
 * and paints the background. It then reads the cell value through a chain of fallbacks, applies
 * the mapping column's Color and Style blocks, and draws the text, optionally through the owner's
 * ColumnPaintCtrl callback. HeaderTextChanged updates MinWidth through CalcMinWidth, and
 * WidthChanged clamps the width to it and saves the width in the current user's registry.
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
    public class TextColumn : DataGridTextBoxColumn
    {
        /// <summary>
        /// Set by the Grid or GridView constructor; if both are non-null, the Grid branch is
        /// checked first throughout.
        /// </summary>
        public Grid grid = null;
        public GridView gridview = null;
        /// <summary>
        /// Column index into the owner's data-view row, used for the fallback value lookup, the
        /// Connection column given to ColumnPaintCtrl and the DataGridDisableCell arguments.
        /// </summary>
        public int ListNumber;
        public Font ColumnFont;
        /// <summary>
        /// Floor for Width, kept at 20 or more by CalcMinWidth and enforced by CheckWidth.
        /// </summary>
        private int MinWidth = 20;
        /// <summary>
        /// Composite format with the cell value as argument 0: "{0:N2}" turns 3.14159 into "3.14"
        /// under a culture using a dot. Null means ToString() is used.
        /// </summary>
        public string StringFormat;
        public StringAlignment StringAlignment = StringAlignment.Near;
        /// <summary>
        /// Left inset only: bounds at X 100 with width 80 and padding 4 draw text at X 104 with
        /// width 76.
        /// </summary>
        public int CellPadding = 0;
        /// <summary>
        /// Name of a column in the owner's data view whose text carries the format blocks; null or
        /// empty skips that parsing.
        /// </summary>
        public string FormatMappingName = null;
        /// <summary>
        /// Used in place of the selection or normal colours when a DataGridDisableCell handler sets
        /// EnableValue.
        /// </summary>
        public Color EditBackColor;
        public Color EditForeColor;

        /// <summary>
        /// Leaves both owners and ColumnFont null and attaches no width or header handlers; heights
        /// then fall back to 12.
        /// </summary>
        public TextColumn(PropertyDescriptor pcol) : base(pcol)
        {
        }
        public TextColumn(Grid grid, Font font) : base()
        {
            this.grid = grid;
            Init(font);
        }
        public TextColumn(GridView grid, Font font) : base()
        {
            this.gridview = grid;
            Init(font);
        }
        private void Init(Font font)
        {
            this.ColumnFont = font;
            this.WidthChanged += new System.EventHandler(this.CheckWidth);
            this.HeaderTextChanged += new System.EventHandler(this.CalcMinWidth);
        }

        /// <summary>
        /// Abort, Commit and Edit are no-ops, so the base text box is never shown and Commit
        /// reports success without writing.
        /// </summary>
        protected override void Abort(int RowNum)
        {
            return;
        }

        protected override bool Commit(CurrencyManager DataSource, int RowNum)
        {
            return true;
        }

        protected override void Edit(CurrencyManager Source, int Rownum, Rectangle Bounds, bool ReadOnly, string InstantText, bool CellIsVisible)
        {
        }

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
        /// Measures the value with ColumnFont, floors the width at 10 and adds 2: a 7.3 by 13.8
        /// measurement gives Size(12, 13). It also grows the owner control's Height when the text
        /// is taller than it.
        /// </summary>
        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            SizeF textSize = g.MeasureString(Value.ToString(), ColumnFont);
            if (textSize.Width < 10)
            {
                textSize.Width = 10;
            }
            if (grid != null)
            {
                if (grid.Height < (int)textSize.Height)
                {
                    grid.Height = (int)textSize.Height;
                }
            }
            else if (gridview != null)
            {
                if (gridview.Height < (int)textSize.Height)
                {
                    gridview.Height = (int)textSize.Height;
                }
            }
            return new Size((int)textSize.Width + 2, (int)textSize.Height);
        }

        /// <summary>
        /// Colours are chosen in order: selection or row parity, then the edit colours from
        /// DataGridDisableCell, then the mapping column's Color block, each replacing the brush
        /// before it.
        /// </summary>
        private void PrintWrapped(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            FontStyle style = FontStyle.Regular;
            SolidBrush foreBrush, backBrush;
            bool issel = false;
            if (grid != null)
            {
                issel = grid.Selectable && rowNum == grid.CurrentCell.RowNumber;
            }
            else if ((gridview != null) && gridview.Selectable)
            {
                if (gridview.Multiselect)
                {
                    issel = gridview.SelectedRowsId.Contains(rowNum);
                }
                else
                {
                    issel = rowNum == gridview.CurrentCell.RowNumber;
                }
            }
            if (issel)
            {
                foreBrush = new SolidBrush(this.DataGridTableStyle.SelectionForeColor);
                backBrush = new SolidBrush(this.DataGridTableStyle.SelectionBackColor);
            }
            else
            {
                foreBrush = new SolidBrush(this.DataGridTableStyle.ForeColor);
                backBrush = new SolidBrush((rowNum & 1) == 1
                                              ? this.DataGridTableStyle.AlternatingBackColor
                                              : this.DataGridTableStyle.BackColor);
            }
            if (DataGridDisableCell != null)
            {
                // Raised once per painted cell with the row and ListNumber; a handler setting
                // EnableValue swaps both brushes for the edit colours.
                DataGridDisableCellEventArgs e = new DataGridDisableCellEventArgs(rowNum, ListNumber);
                DataGridDisableCell(this, e);
                if (e.EnableValue)
                {
                    foreBrush.Dispose();
                    backBrush.Dispose();
                    foreBrush = new SolidBrush(EditForeColor);
                    backBrush = new SolidBrush(EditBackColor);
                }
            }

            // The background is final from here, so the back brush is released; the mapping column
            // below can change only the text brush and font.
            g.FillRectangle(backBrush, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            backBrush.Dispose();

            object obj;
            // The value lookup falls back step by step: the bound property, then the Grid's data
            // view by ListNumber, then the GridView's. With no Grid owner the second step throws
            // and passes to the third, and if all fail obj is null and only the background shows.
            try
            {
                obj = GetColumnValueAtRow(source, rowNum);
            }
            catch (Exception ex)
            {
                ex.Source = ex.Source;
                try
                {
                    obj = grid.dataView[rowNum][ListNumber];
                }
                catch (Exception ex2)
                {
                    ex2.Source = ex2.Source;
                    try
                    {
                        obj = gridview.dataView[rowNum][ListNumber];
                    }
                    catch
                    {
                        obj = null;
                    }
                }
            }

            // The mapping column may hold "Color={#AARRGGBB}" and "Style={bold,italic,...}".
            // Without an alpha byte, "#FF0000" gives an opaque colour. The style names are
            // case-insensitive.
            if (!string.IsNullOrEmpty(FormatMappingName))
            {
                // Any exception while parsing is swallowed, so a missing or malformed block leaves
                // the brush and style as they were at that point; a Color block already applied
                // stays even if the Style parse fails.
                try
                {
                    // The owner's data view is read here, the Grid's or else the GridView's.
                    string strView = (grid != null ? grid.dataView : gridview.dataView)[rowNum][FormatMappingName].ToString();
                    string refFormat = "Color={";
                    if (strView.Contains(refFormat))
                    {
                        int iIndFormat = strView.IndexOf(refFormat) + refFormat.Length;
                        int findFormat = strView.IndexOf("}", iIndFormat);
                        foreBrush.Dispose();
                        foreBrush = new SolidBrush(FormatColor(strView.Substring(iIndFormat, findFormat - iIndFormat).Trim().Replace("#", "")));
                    }

                    refFormat = "Style={";
                    // Without a Style block, IndexOf gives -1 and iInd becomes 6; the substring is
                    // then taken from there to the next brace, or Substring throws into the catch
                    // when none follows.
                    int iInd = strView.IndexOf(refFormat) + refFormat.Length;
                    int find = strView.IndexOf("}", iInd);
                    // Each recognised name adds its flag, so " Bold ,italic" gives Bold | Italic;
                    // other names are ignored.
                    string[] sMembers = strView.Substring(iInd, find - iInd).Trim().Split(',');
                    if (sMembers.Length > 0)
                    {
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


            // Null and DBNull draw no text, leaving only the background.
            if (obj != null && obj != DBNull.Value)
            {
                string strval = StringFormat == null ? obj.ToString() : string.Format(StringFormat, obj);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment;
                RectangleF InflatedBounds = new RectangleF(bounds.X + CellPadding, bounds.Y, bounds.Width - CellPadding, bounds.Height);
                // A new Font is built only for a non-regular style and is disposed after drawing;
                // ColumnFont itself is kept.
                Font font = style == FontStyle.Regular ? ColumnFont : new Font(ColumnFont, style);
                // The callback may rewrite the text, font, brush and format in ce before drawing.
                // On a selected row the brush it leaves is replaced by the selection fore colour,
                // and that temporary brush is disposed after drawing.
                if (grid != null && grid.ColumnPaintCtrl != null)
                {
                    Dalrilin.Grid.ColumnPaintCtrlArgs ce = new Grid.ColumnPaintCtrlArgs();
                    ce.strval = strval;
                    ce.font = font;
                    ce.draw = foreBrush;
                    ce.format = format;
                    ce.data = grid.dataView[rowNum].Row.ItemArray;
                    ce.column = grid.Connection.Columns[ListNumber];
                    ce.grid = grid;
                    grid.ColumnPaintCtrl(this, ce);
                    if (issel)
                    {
                        ce.draw = new SolidBrush(this.DataGridTableStyle.SelectionForeColor);
                    }
                    g.DrawString(ce.strval, ce.font, ce.draw, InflatedBounds, ce.format);
                    if (issel)
                    {
                        ce.draw.Dispose();
                    }
                }
                else if (gridview != null && gridview.ColumnPaintCtrl != null)
                {
                    Dalrilin.GridView.ColumnPaintCtrlArgs ce = new GridView.ColumnPaintCtrlArgs();
                    ce.strval = strval;
                    ce.font = font;
                    ce.draw = foreBrush;
                    ce.format = format;
                    ce.data = gridview.dataView[rowNum].Row.ItemArray;
                    ce.grid = gridview;
                    ce.style = this;
                    gridview.ColumnPaintCtrl(this, ce);
                    if (issel)
                    {
                        ce.draw = new SolidBrush(this.DataGridTableStyle.SelectionForeColor);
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
                if (font != ColumnFont)
                {
                    font.Dispose();
                }
                format.Dispose();
            }
            // foreBrush exists on every path above, so it is released even when the cell had no
            // value.
            foreBrush.Dispose();
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            this.PrintWrapped(g, Bounds, Source, RowNum);
        }
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            this.PrintWrapped(g, Bounds, Source, RowNum);
        }
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            this.PrintWrapped(g, Bounds, Source, RowNum);
        }
        /// <summary>
        /// Setting Width here raises WidthChanged again; on that pass the width already meets
        /// MinWidth, so it is not changed again. Each call writes the width as a value named by
        /// HeaderText under the owner's RegisterPrefsPath in HKEY_CURRENT_USER, creating the key if
        /// needed.
        /// </summary>
        private void CheckWidth(object sender, EventArgs e)
        {
            if (Width < MinWidth)
            {
                Width = MinWidth;
            }
            if (grid != null)
            {
                if ((grid.RegisterPrefsPath != null) && (grid.RegisterPrefsPath != ""))
                {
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
        /// Needs the grid to be on a form, because it measures with that form's window. The minimum
        /// width never goes below 20 pixels.
        /// </summary>
        /// <summary>
        /// The colour of a format's Color={...} block, also for DateColumn and EnumColumn. Eight hex
        /// digits are a full ARGB value ("FF0000FF" is opaque blue); six (RRGGBB) carry no alpha byte
        /// and give an opaque colour.
        /// </summary>
        internal static Color FormatColor(string hex)
        {
            // An eight-digit value above 7FFFFFFF parses to a negative int, which FromArgb reads
            // as the same 32 bits.
            Color color = Color.FromArgb(int.Parse(hex, NumberStyles.HexNumber));
            return hex.Length > 6 ? color : Color.FromArgb(255, color);
        }

        /// <summary>
        /// Runs on HeaderTextChanged and only updates MinWidth; the current Width is clamped on the
        /// next WidthChanged. A header measuring 57.6 pixels gives MinWidth 57, and with no owner
        /// the 20-pixel default size gives 20.
        /// </summary>
        private void CalcMinWidth(object sender, EventArgs e)
        {
            SizeF textSize;
            if (grid != null)
            {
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
                MinWidth = (int)textSize.Width;
            }
        }

        #region DataGridDisableCell stuff
        /// <summary>
        /// Null until subscribed; PrintWrapped raises it only when a handler is attached.
        /// </summary>
        public event DataGridDisableCellHandler DataGridDisableCell = null;
        #endregion
    }
}
