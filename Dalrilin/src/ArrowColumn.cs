/*
 * Paints a fixed 20-pixel row-marker column for a Grid or GridView. The selected row gets the
 * table's selection background with a black right-pointing triangle, and other rows get the plain
 * or alternating background. A constructor records the owner and sizes the triangle from the
 * owner's font height. Every Paint overload funnels into DrawArrow, which asks the owner which
 * rows are selected. A WidthChanged handler pins the width, and the edit hooks do nothing, so the
 * column is display-only.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Win32;

namespace Dalrilin
{
    public class ArrowColumn : DataGridColumnStyle
    {
        /// <summary>
        /// The Grid and GridView constructors each set one of these; where both are non-null, the
        /// Grid branch is checked first and wins.
        /// </summary>
        public Grid grid = null;
        public GridView gridview = null;
        public int ListNumber;

        /// <summary>
        /// Triangle geometry set in Init: the height is the owner's font height, the width is half
        /// of it rounded up, and the left offset centres it in the 20-pixel column. A font height
        /// of 13 gives width 7 and offset 6.
        /// </summary>
        private int ArrowLeft;
        private int ArrowWidth;
        private int ArrowHeight;

        /// <summary>
        /// Leaves both owners null, so heights fall back to 12, the geometry stays zero and no
        /// width handler is attached.
        /// </summary>
        public ArrowColumn(PropertyDescriptor pcol) : base(pcol)
        {
        }
        public ArrowColumn(Grid grid) : base()
        {
            this.grid = grid;
            Init((int)this.grid.Font.GetHeight());
        }
        public ArrowColumn(GridView grid) : base()
        {
            this.gridview = grid;
            Init((int)this.gridview.Font.GetHeight());
        }
        private void Init(int height)
        {
            ArrowHeight = height;
            ArrowWidth = (ArrowHeight + 1) / 2;
            ArrowLeft = (20 - ArrowWidth) / 2;

            WidthChanged += new System.EventHandler(this.CheckWidth);
        }

        /// <summary>
        /// Abort, Commit and Edit do nothing; Commit reports success without writing anything.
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
        protected override Size GetPreferredSize(Graphics g, object Value)
        {
            return new Size(20, GetMinimumHeight());
        }
        private void DrawArrow(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            SolidBrush b;
            bool issel = false;
            // A Grid treats only its current-cell row as selected; a GridView uses its selected
            // row ids when multiselect is on. A non-selectable owner leaves every row unselected.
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
                b = new SolidBrush(DataGridTableStyle.SelectionBackColor);
                g.FillRectangle(b, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);

                Point[] points = new Point[3];
                int x = Bounds.X + ArrowLeft;
                // Centres the arrow vertically: a 17-pixel row with a 13-pixel arrow starts 2
                // pixels down, and the third point puts the tip at mid-height.
                int y = Bounds.Y + (Bounds.Height - ArrowHeight) / 2;
                points[0] = new Point(x, y);
                points[1] = new Point(x, y + ArrowHeight);
                points[2] = new Point(x + ArrowWidth, y + (ArrowHeight / 2));

                SolidBrush solidbrush = new SolidBrush(Color.Black);
                g.FillPolygon(solidbrush, points);
                solidbrush.Dispose();
            }
            else
            {
                // Odd rows take the alternating background, even rows the plain one.
                if ((RowNum & 1) == 1)
                {
                    b = new SolidBrush(DataGridTableStyle.AlternatingBackColor);
                }
                else
                {
                    b = new SolidBrush(DataGridTableStyle.BackColor);
                }

                g.FillRectangle(b, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            }
            // b is assigned on both branches, so this one Dispose covers either brush.
            b.Dispose();
        }
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum)
        {
            DrawArrow(g, Bounds, Source, RowNum);
        }
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, bool AlignToRight)
        {
            DrawArrow(g, Bounds, Source, RowNum);
        }
        protected override void Paint(Graphics g, Rectangle Bounds, CurrencyManager Source, int RowNum, Brush BackBrush, Brush ForeBrush, bool AlignToRight)
        {
            DrawArrow(g, Bounds, Source, RowNum);
        }
        private void CheckWidth(object sender, EventArgs e)
        {
            // Assigning the width raises WidthChanged again only if it differs, so the second pass
            // changes nothing.
            Width = 20;
        }
    }
}
