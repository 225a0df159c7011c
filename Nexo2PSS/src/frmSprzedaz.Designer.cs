using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Dalrilin;

namespace Nexo2PSS
{
    public partial class frmSprzedaz
    {
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem mnOdznaczWszystkie;
        private ToolStripMenuItem mnZaznaczWszystkie;
        private ToolStripMenuItem mnEdycja;
        private ToolStripButton tbDeleteFilter;
        private ToolStripButton tbFilter;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem mnDeleteFilter;
        private ToolStripMenuItem mnFilter;
        private ToolStripProgressBar myProgressBar;
        private ToolStripLabel lOkres;
        private DataGridTableStyle dataGridTableStyle1;
        private GridView myResultGrid;
        private Label lWait;
        private ToolStripButton tbtnEksport;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripComboBox tcmbOkres;
        private ToolStripLabel toolStripLabel1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnZestawienie;
        private ToolStripMenuItem mnWidok;
        private ToolStripMenuItem mnEksport;
        private ToolStripMenuItem mnZakoncz;
        private ToolStripMenuItem mnUporzadkuj;
        private ToolStripMenuItem mnData;
        private ToolStripMenuItem mnNumer;
        private ToolStripMenuItem mnRosnaco;
        private ToolStripMenuItem mnMalejaco;
        private ToolStripMenuItem mnOdswiez;
        private ToolStripMenuItem mnWartosc;
        private ToolStripMenuItem mnKontrahent;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripSeparator toolStripMenuItem1;
        private ImageList myImageList;
        private ToolStrip myToolStrip;
        private MenuStrip myMainMenu;

        #region Dispose
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">is disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Init components
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSprzedaz));
            myMainMenu = new MenuStrip();
            mnZestawienie = new ToolStripMenuItem();
            mnEksport = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            mnZakoncz = new ToolStripMenuItem();
            mnEdycja = new ToolStripMenuItem();
            mnZaznaczWszystkie = new ToolStripMenuItem();
            mnOdznaczWszystkie = new ToolStripMenuItem();
            mnWidok = new ToolStripMenuItem();
            mnUporzadkuj = new ToolStripMenuItem();
            mnData = new ToolStripMenuItem();
            mnNumer = new ToolStripMenuItem();
            mnKontrahent = new ToolStripMenuItem();
            mnWartosc = new ToolStripMenuItem();
            mnRosnaco = new ToolStripMenuItem();
            mnMalejaco = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripSeparator();
            mnFilter = new ToolStripMenuItem();
            mnDeleteFilter = new ToolStripMenuItem();
            toolStripMenuItem3 = new ToolStripSeparator();
            mnOdswiez = new ToolStripMenuItem();
            myToolStrip = new ToolStrip();
            tbtnEksport = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            tbFilter = new ToolStripButton();
            tbDeleteFilter = new ToolStripButton();
            toolStripSeparator4 = new ToolStripSeparator();
            toolStripLabel1 = new ToolStripLabel();
            tcmbOkres = new ToolStripComboBox();
            lOkres = new ToolStripLabel();
            toolStripSeparator3 = new ToolStripSeparator();
            myProgressBar = new ToolStripProgressBar();
            toolStripSeparator2 = new ToolStripSeparator();
            myImageList = new ImageList(components);
            lWait = new Label();
            myResultGrid = new GridView();
            dataGridTableStyle1 = new DataGridTableStyle();
            myMainMenu.SuspendLayout();
            myToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)myResultGrid).BeginInit();
            SuspendLayout();
            // 
            // myMainMenu
            // 
            myMainMenu.Items.AddRange(new ToolStripItem[] {
            mnZestawienie,
            mnEdycja,
            mnWidok});
            myMainMenu.Location = new Point(0, 0);
            myMainMenu.Name = "myMainMenu";
            myMainMenu.Size = new Size(552, 24);
            myMainMenu.TabIndex = 0;
            myMainMenu.Text = "menuStrip1";
            // 
            // mnZestawienie
            // 
            mnZestawienie.DropDownItems.AddRange(new ToolStripItem[] {
            mnEksport,
            toolStripMenuItem1,
            mnZakoncz});
            mnZestawienie.Name = "mnZestawienie";
            mnZestawienie.Size = new Size(81, 20);
            mnZestawienie.Text = "&Zestawienie";
            // 
            // mnEksport
            // 
            mnEksport.Image = (Image)resources.GetObject("mnEksport.Image");
            mnEksport.Name = "mnEksport";
            mnEksport.Size = new Size(160, 22);
            mnEksport.Text = "&Ekportuj";
            mnEksport.Click += MnEksportClick;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(157, 6);
            // 
            // mnZakoncz
            // 
            mnZakoncz.Name = "mnZakoncz";
            mnZakoncz.ShortcutKeys = Keys.Alt | Keys.F4;
            mnZakoncz.Size = new Size(160, 22);
            mnZakoncz.Text = "&Zakończ";
            mnZakoncz.Click += MnZakonczClick;
            // 
            // mnEdycja
            // 
            mnEdycja.DropDownItems.AddRange(new ToolStripItem[] {
            mnZaznaczWszystkie,
            mnOdznaczWszystkie});
            mnEdycja.Name = "mnEdycja";
            mnEdycja.Size = new Size(53, 20);
            mnEdycja.Text = "&Edycja";
            // 
            // mnZaznaczWszystkie
            // 
            mnZaznaczWszystkie.Name = "mnZaznaczWszystkie";
            mnZaznaczWszystkie.ShortcutKeys = Keys.Control | Keys.A;
            mnZaznaczWszystkie.Size = new Size(212, 22);
            mnZaznaczWszystkie.Text = "&Zaznacz wszystkie";
            mnZaznaczWszystkie.Click += MnZaznaczWszystkieClick;
            // 
            // mnOdznaczWszystkie
            // 
            mnOdznaczWszystkie.Name = "mnOdznaczWszystkie";
            mnOdznaczWszystkie.ShortcutKeys = Keys.Control | Keys.Z;
            mnOdznaczWszystkie.Size = new Size(212, 22);
            mnOdznaczWszystkie.Text = "&Odznacz wszystkie";
            mnOdznaczWszystkie.Click += MnOdznaczWszystkieClick;
            // 
            // mnWidok
            // 
            mnWidok.DropDownItems.AddRange(new ToolStripItem[] {
            mnUporzadkuj,
            mnRosnaco,
            mnMalejaco,
            toolStripMenuItem2,
            mnFilter,
            mnDeleteFilter,
            toolStripMenuItem3,
            mnOdswiez});
            mnWidok.Name = "mnWidok";
            mnWidok.Size = new Size(53, 20);
            mnWidok.Text = "&Widok";
            // 
            // mnUporzadkuj
            // 
            mnUporzadkuj.DropDownItems.AddRange(new ToolStripItem[] {
            mnData,
            mnNumer,
            mnKontrahent,
            mnWartosc});
            mnUporzadkuj.Name = "mnUporzadkuj";
            mnUporzadkuj.Size = new Size(153, 22);
            mnUporzadkuj.Text = "&Uporządkuj wg";
            // 
            // mnData
            // 
            mnData.Checked = true;
            mnData.CheckState = CheckState.Checked;
            mnData.Name = "mnData";
            mnData.Size = new Size(142, 22);
            mnData.Tag = "w_DataWyst";
            mnData.Text = "&1 Data";
            mnData.Click += SortList;
            // 
            // mnNumer
            // 
            mnNumer.Name = "mnNumer";
            mnNumer.Size = new Size(142, 22);
            mnNumer.Tag = "w_NrPelny";
            mnNumer.Text = "&2 Numer";
            mnNumer.Click += SortList;
            // 
            // mnKontrahent
            // 
            mnKontrahent.Name = "mnKontrahent";
            mnKontrahent.Size = new Size(142, 22);
            mnKontrahent.Tag = "w_Kontrahent";
            mnKontrahent.Text = "&3 Kontrahent";
            mnKontrahent.Click += SortList;
            // 
            // mnWartosc
            // 
            mnWartosc.Name = "mnWartosc";
            mnWartosc.Size = new Size(142, 22);
            mnWartosc.Tag = "w_WartBrutto";
            mnWartosc.Text = "&4 Wartość";
            mnWartosc.Click += SortList;
            // 
            // mnRosnaco
            // 
            mnRosnaco.Checked = true;
            mnRosnaco.CheckState = CheckState.Checked;
            mnRosnaco.Name = "mnRosnaco";
            mnRosnaco.Size = new Size(153, 22);
            mnRosnaco.Text = "&Rosnąco";
            mnRosnaco.Click += SortList;
            // 
            // mnMalejaco
            // 
            mnMalejaco.Name = "mnMalejaco";
            mnMalejaco.Size = new Size(153, 22);
            mnMalejaco.Text = "&Malejąco";
            mnMalejaco.Click += SortList;
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(150, 6);
            // 
            // mnFilter
            // 
            mnFilter.Name = "mnFilter";
            mnFilter.Size = new Size(153, 22);
            mnFilter.Text = "&Filtruj...";
            mnFilter.Click += MnFilterClick;
            // 
            // mnDeleteFilter
            // 
            mnDeleteFilter.Checked = true;
            mnDeleteFilter.CheckState = CheckState.Checked;
            mnDeleteFilter.Name = "mnDeleteFilter";
            mnDeleteFilter.Size = new Size(153, 22);
            mnDeleteFilter.Text = "Usuń filtr";
            mnDeleteFilter.Click += MnDeleteFilterClick;
            // 
            // toolStripMenuItem3
            // 
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new Size(150, 6);
            // 
            // mnOdswiez
            // 
            mnOdswiez.Name = "mnOdswiez";
            mnOdswiez.ShortcutKeys = Keys.F5;
            mnOdswiez.Size = new Size(153, 22);
            mnOdswiez.Text = "&Odśwież";
            mnOdswiez.Click += MnOdswiezClick;
            // 
            // myToolStrip
            // 
            myToolStrip.CanOverflow = false;
            myToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            myToolStrip.Items.AddRange(new ToolStripItem[] {
            tbtnEksport,
            toolStripSeparator1,
            tbFilter,
            tbDeleteFilter,
            toolStripSeparator4,
            toolStripLabel1,
            tcmbOkres,
            lOkres,
            toolStripSeparator3,
            myProgressBar,
            toolStripSeparator2});
            myToolStrip.Location = new Point(0, 24);
            myToolStrip.Name = "myToolStrip";
            myToolStrip.Size = new Size(552, 25);
            myToolStrip.TabIndex = 1;
            // 
            // tbtnEksport
            // 
            tbtnEksport.Image = (Image)resources.GetObject("tbtnEksport.Image");
            tbtnEksport.ImageTransparentColor = Color.Magenta;
            tbtnEksport.Name = "tbtnEksport";
            tbtnEksport.Size = new Size(76, 22);
            tbtnEksport.Text = "Eksportuj";
            tbtnEksport.ToolTipText = "Eksportuj wybrane dokumenty do pliku";
            tbtnEksport.Click += MnEksportClick;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(6, 25);
            // 
            // tbFilter
            // 
            tbFilter.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbFilter.Image = (Image)resources.GetObject("tbFilter.Image");
            tbFilter.ImageTransparentColor = Color.Magenta;
            tbFilter.Name = "tbFilter";
            tbFilter.Size = new Size(23, 22);
            tbFilter.Text = "toolStripButton2";
            tbFilter.ToolTipText = "Włączenie filtrowania";
            tbFilter.Click += MnFilterClick;
            // 
            // tbDeleteFilter
            // 
            tbDeleteFilter.Checked = true;
            tbDeleteFilter.CheckState = CheckState.Checked;
            tbDeleteFilter.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tbDeleteFilter.Image = (Image)resources.GetObject("tbDeleteFilter.Image");
            tbDeleteFilter.ImageTransparentColor = Color.Magenta;
            tbDeleteFilter.Name = "tbDeleteFilter";
            tbDeleteFilter.Size = new Size(23, 22);
            tbDeleteFilter.Text = "toolStripButton1";
            tbDeleteFilter.ToolTipText = "Usunięcie filtrowania";
            tbDeleteFilter.Click += MnDeleteFilterClick;
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new Size(6, 25);
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new Size(118, 22);
            toolStripLabel1.Text = "Dokumenty z okresu:";
            // 
            // tcmbOkres
            // 
            tcmbOkres.DropDownStyle = ComboBoxStyle.DropDownList;
            tcmbOkres.FlatStyle = FlatStyle.Standard;
            tcmbOkres.Items.AddRange(new object[] {
            "bieżący dzień",
            "bieżący tydzień",
            "bieżący miesiąc",
            "bieżący kwartał",
            "bieżący rok",
            "ostatnie 7 dni",
            "ostatnie 30 dni",
            "dowolny miesiąc",
            "dowolny okres",
            "(nieokreślony)"});
            tcmbOkres.Name = "tcmbOkres";
            tcmbOkres.Size = new Size(121, 25);
            tcmbOkres.ToolTipText = "Wybierz okres";
            tcmbOkres.SelectedIndexChanged += TcmbOkresSelectedIndexChanged;
            // 
            // lOkres
            // 
            lOkres.Name = "lOkres";
            lOkres.Size = new Size(0, 22);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(6, 25);
            toolStripSeparator3.Visible = false;
            // 
            // myProgressBar
            // 
            myProgressBar.Name = "myProgressBar";
            myProgressBar.Size = new Size(100, 22);
            myProgressBar.Step = 1;
            myProgressBar.Visible = false;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(6, 25);
            // 
            // myImageList
            // 
            myImageList.ColorDepth = ColorDepth.Depth8Bit;
            myImageList.ImageSize = new Size(16, 16);
            myImageList.TransparentColor = Color.Transparent;
            // 
            // lWait
            // 
            lWait.BorderStyle = BorderStyle.FixedSingle;
            lWait.FlatStyle = FlatStyle.Popup;
            lWait.Font = new Font("Tahoma", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            lWait.Location = new Point(198, 142);
            lWait.Name = "lWait";
            lWait.Size = new Size(166, 33);
            lWait.TabIndex = 0;
            lWait.Text = "Proszę czekać ...";
            lWait.TextAlign = ContentAlignment.MiddleCenter;
            lWait.Visible = false;
            // 
            // myResultGrid
            // 
            myResultGrid.AllowSorting = false;
            myResultGrid.AlternatingBackColor = Color.FromArgb(247, 247, 248);
            myResultGrid.BackColor = Color.White;
            myResultGrid.BackgroundColor = SystemColors.Control;
            myResultGrid.BorderStyle = BorderStyle.None;
            myResultGrid.CaptionVisible = false;
            myResultGrid.DataMember = "";
            myResultGrid.Dock = DockStyle.Fill;
            myResultGrid.FlatMode = true;
            myResultGrid.ForeColor = Color.FromArgb(0, 0, 0);
            myResultGrid.GridLineColor = Color.FromArgb(231, 231, 234);
            myResultGrid.HeaderBackColor = Color.FromArgb(190, 190, 194);
            myResultGrid.HeaderFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            myResultGrid.HeaderForeColor = SystemColors.ControlText;
            myResultGrid.Location = new Point(0, 49);
            myResultGrid.Multiselect = false;
            myResultGrid.Name = "myResultGrid";
            myResultGrid.ReadOnly = true;
            myResultGrid.RowFilter = null;
            myResultGrid.RowHeadersVisible = false;
            myResultGrid.SelectedRowsId = (List<int>)resources.GetObject("myResultGrid.SelectedRowsId");
            myResultGrid.SelectionBackColor = Color.FromArgb(178, 180, 191);
            myResultGrid.SelectionForeColor = Color.FromArgb(0, 0, 0);
            myResultGrid.Size = new Size(552, 277);
            myResultGrid.SortByZeroColumn = false;
            myResultGrid.TabIndex = 2;
            // GridView adds its own unnamed style; Mono refuses a second style with the same (empty) name.
            myResultGrid.TableStyles.Clear();
            myResultGrid.TableStyles.AddRange(new DataGridTableStyle[] {
            dataGridTableStyle1});
            myResultGrid.TabStop = false;
            myResultGrid.KeyDown += MyResultGridKeyDown;
            myResultGrid.MouseClick += MyResultGridMouseClick;
            // 
            // dataGridTableStyle1
            // 
            dataGridTableStyle1.AllowSorting = false;
            dataGridTableStyle1.AlternatingBackColor = Color.FromArgb(240, 240, 240);
            dataGridTableStyle1.BackColor = Color.White;
            dataGridTableStyle1.DataGrid = myResultGrid;
            dataGridTableStyle1.GridLineColor = Color.FromArgb(231, 231, 234);
            dataGridTableStyle1.HeaderBackColor = Color.FromArgb(190, 190, 194);
            dataGridTableStyle1.HeaderForeColor = Color.FromArgb(0, 0, 0);
            dataGridTableStyle1.ReadOnly = true;
            dataGridTableStyle1.RowHeadersVisible = false;
            dataGridTableStyle1.RowHeaderWidth = 0;
            dataGridTableStyle1.SelectionBackColor = Color.MediumOrchid;
            dataGridTableStyle1.SelectionForeColor = Color.Yellow;
            // 
            // frmSprzedaz
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(552, 326);
            Controls.Add(lWait);
            Controls.Add(myResultGrid);
            Controls.Add(myToolStrip);
            Controls.Add(myMainMenu);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = myMainMenu;
            MinimumSize = new Size(_startWidth, _startHeight);
            Name = "frmSprzedaz";
            Text = @"Eksport sprzedaży do programu SKLEP - lista dokumentów";
            FormClosed += FrmSprzedazFormClosed;
            Load += FrmSprzedazLoad;
            ResizeEnd += FrmSprzedazResizeEnd;
            myMainMenu.ResumeLayout(false);
            myMainMenu.PerformLayout();
            myToolStrip.ResumeLayout(false);
            myToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)myResultGrid).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }
}
