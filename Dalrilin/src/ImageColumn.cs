using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace Dalrilin
{
    /// <summary>
    /// Draws an ImageList entry picked by the integer value of the cell. Rows are sized to the
    /// tallest image in the list.
    /// </summary>
    public class ImageColumn : DataGridColumnStyle
    {
        public Grid grid;
        public GridView gridview;
        public int ListNumber;
        Size colsize;
        private int MinWidth = 20;
        public StringAlignment ImageAlignment;
        public int CellPadding;
        public ImageList Images;
        public string FormatMappingName; // Mapping per la formattazione delle Celle


        public ImageColumn(PropertyDescriptor pcol)
            : base(pcol)
        {

        }



        public ImageColumn(Grid grid, ImageList images)
        {
            this.grid = grid;
            this.Init(images);
        }

        public ImageColumn(GridView grid, ImageList images)
        {
            this.gridview = grid;
            this.Init(images);
        }

        private void Init(ImageList images)
        {
            this.Images = images;
            int w = 0;
            int h = 0;
            // The preferred size is the largest width and the largest height over all images,
            // taken separately. Images of 16x32 and 24x16 give 24x32. An empty list gives 0x0.
            for (int i = 0; i < this.Images.Images.Count; i++)
            {
                if (w < this.Images.Images[i].Width)
                    w = Images.Images[i].Width;
                if (h < this.Images.Images[i].Height)
                    h = Images.Images[i].Height;
            }
            this.colsize = new Size(w, h);

            this.WidthChanged += new EventHandler(CheckWidth);
            this.HeaderTextChanged += new EventHandler(CalcMinWidth);
        }

        protected override void Abort(int RowNum)
        {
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
            // The row height comes from the image size, not the owner's RowHeight.
            return this.colsize.Height;
        }

        protected override int GetPreferredHeight(Graphics g, object Value)
        {
            return GetMinimumHeight();
        }

        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            return colsize;
        }

        private void DrawImage(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            // Prepara Pennello per testo e sfondo
            SolidBrush ptext;
            SolidBrush pback;

            // Selection rules match DateColumn: with a Grid only the current row counts, while a
            // multiselect GridView uses SelectedRowsId.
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
                // Odd rows use AlternatingBackColor unless the row is selected.
                if ((RowNum & 1) == 1)
                    pback = new SolidBrush(this.DataGridTableStyle.AlternatingBackColor);
                else
                    pback = new SolidBrush(this.DataGridTableStyle.BackColor);
            }

            g.FillRectangle(pback, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            ptext.Dispose();
            pback.Dispose();

            // Prepare objecet to print
            object o;

            try
            {
                // If this read throws, the owner's dataView (the Grid's, else the GridView's) is
                // tried next; if that throws too, o becomes null.
                o = GetColumnValueAtRow(Source, RowNum);
            }
            catch (Exception exc)  // Succede quando apre lo spazio bianco nel datagrid 
            {  // in alcuni casi da il seguente errore: Cross-thread operation not valid: Control accessed from a thread other than the thread it was created on.
                exc.Source = exc.Source;
                try
                {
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

            if (o != null && o != System.DBNull.Value)
            {
                int ImageIndex = 0;
                // Int16, Int32, Int64, Byte and Decimal are accepted as image indexes. Any other
                // type shows a message box on every paint of that cell and draws nothing more.
                switch (o.GetType().ToString())
                {
                    case "System.Int16":
                        ImageIndex = (short)o;
                        break;
                    case "System.Int32":
                        ImageIndex = (int)o;
                        break;
                    case "System.Int64":
                        // An Int64 is cast down to int before the range check.
                        ImageIndex = (int)(long)o;
                        break;
                    case "System.Byte":
                    case "System.Decimal":
                        ImageIndex = Convert.ToInt32(o);
                        break;
                    default:
                        MessageBox.Show("Unknown type of number in ImageColumn");
                        return;
                }

                // A negative index or one at or beyond Count throws while painting instead of
                // drawing a placeholder.
                if (ImageIndex < 0 || ImageIndex >= this.Images.Images.Count)
                    throw new DalrilinException("Images index in column " + this.HeaderText + " is out of range");
                else
                {
                    int sx = Bounds.X + this.CellPadding;
                    // Padding is removed from both sides here, unlike the date column. A 100-pixel
                    // cell with padding 4 leaves 92 pixels, starting at X+4.
                    int sw = Bounds.Width - this.CellPadding * 2;
                    int sy = Bounds.Y;
                    int sh = Bounds.Height;

                    int dx = sx;
                    int dy = sy;

                    int dw = this.Images.Images[ImageIndex].Width;
                    int dh = this.Images.Images[ImageIndex].Height;


                    // controlla se si stanno disegnando immagini troppo grandi per il riquadro
                    // se si cambiano le dimensioni in modo da poterle stampare
                    if (sh < dh)
                        // disegna immagini piu alte delle cella
                        dh = sh;
                    else
                        // disegna immagini piu basse delle cella
                        // e le centra la cella
                        dy = sy + (sh - dh) / 2;

                    // A wider image is cut to the available width. A narrower one is placed by
                    // ImageAlignment, with Near keeping the left padded edge.
                    if (sw < dw)
                        // disegna immagini piu larghe delle cella
                        dw = sw;
                    else
                        // disegna immagini piu strette delle cella
                        // e le centra la cella
                        if (ImageAlignment == System.Drawing.StringAlignment.Center)
                        {
                            // Centered placement: a 16-pixel image in 92 usable pixels starts 38
                            // pixels after the padded left edge.
                            dx = sx + (sw - dw) / 2;
                        }
                        else if (ImageAlignment == System.Drawing.StringAlignment.Far)
                        {
                            dx = sx + sw - dw;
                        }

                    // Drawn at the image's own size and clipped to the width and height worked
                    // out above, so large images are cut, never scaled down.
                    g.DrawImageUnscaledAndClipped(Images.Images[ImageIndex], new Rectangle(dx, dy, dw, dh));

                }
            }
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            DrawImage(g, Bounds, Source, RowNum);
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            DrawImage(g, Bounds, Source, RowNum);
        }

        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            DrawImage(g, Bounds, Source, RowNum);
        }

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
            SizeF size;
            if (grid != null)
                using (Graphics g = Graphics.FromHwnd(grid.FindForm().Handle))
                    size = g.MeasureString(HeaderText, grid.Font);
            else if (gridview != null)
                using (Graphics g = Graphics.FromHwnd(gridview.FindForm().Handle))
                    size = g.MeasureString(HeaderText, gridview.Font);
            else
                size = new SizeF(20, 12);
            if (size.Width < 20)
                MinWidth = 20;
            else if (size.Width < colsize.Width)
                MinWidth = colsize.Width;
            else
                MinWidth = (int)size.Width;
        }
    }
}
