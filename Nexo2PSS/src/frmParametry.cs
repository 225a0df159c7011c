/*
 * Shows the export parameters read through ParameterHelper in the constructor and, on OK, writes a
 * freshly built ParametersModel back before closing with OK. Anuluj closes with Cancel and writes
 * nothing. The document-type and placówka-symbol combos hold ComboItem objects whose Value is
 * saved, while the price-type combo holds plain strings saved as their text.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Nexo2PSS.Helpers;
using Nexo2PSS.Models;

namespace Nexo2PSS
{
	/// <summary>
	/// Parametry eksportu. Odczyt i zapis przez ParameterHelper; połączenie należy do wywołującego.
	/// </summary>
	public class frmParametry : Form
	{
		private System.ComponentModel.IContainer components;
		private TextBox txtKatalog;
		private Button cmdKatalog;
		private ComboBox cmbTypDokumentu;
		private TextBox txtSkrot;
		private CheckBox chkDlugiNumer;
		private ComboBox cmbTypCeny;
		private ComboBox cmbSymbolPlacowki;
		private CheckBox chkNieaktywne;
		private CheckBox chkBrakStanu;
		private Button cmdOK;
		private Button cmdAnuluj;
		
		private readonly SqlConnection _connection;
		
		public frmParametry(SqlConnection connection)
		{
			_connection = connection;
			// The controls must exist before the parameters below are copied into them.
			InitializeComponent();
			
			ParametersModel Parameters = ParameterHelper.Read(_connection);
			txtKatalog.Text = Parameters.ExportDirectory;
			CommonHelper.SelectItem(cmbTypDokumentu, Parameters.DocumentType);
			txtSkrot.Text = Parameters.AliasPSS;
			chkDlugiNumer.Checked = Parameters.LongDocumentNumber;
			CommonHelper.SelectItem(cmbTypCeny, Parameters.PriceType);
			CommonHelper.SelectItem(cmbSymbolPlacowki, Parameters.KlientSymbol);
			chkNieaktywne.Checked = Parameters.NotActiveProducts;
			chkBrakStanu.Checked = Parameters.NotInStockProducts;
		}
		
		void CmdKatalogClick(object sender, EventArgs e)
		{
			using (FolderBrowserDialog Dlg = new FolderBrowserDialog())
			{
				Dlg.SelectedPath = txtKatalog.Text;
				if (Dlg.ShowDialog(this) == DialogResult.OK)
				{
					txtKatalog.Text = Dlg.SelectedPath;
				}
			}
		}
		
		void CmdOKClick(object sender, EventArgs e)
		{
			ParametersModel Parameters = new ParametersModel();
			Parameters.ExportDirectory = txtKatalog.Text.Trim();
			// The as casts and ?. turn an empty selection into null instead of an exception.
			Parameters.DocumentType = (cmbTypDokumentu.SelectedItem as ComboItem)?.Value as string;
			Parameters.AliasPSS = txtSkrot.Text.Trim();
			Parameters.LongDocumentNumber = chkDlugiNumer.Checked;
			// The value is saved as the visible wording, for example "cena netto", so renaming an
			// item changes what is stored.
			Parameters.PriceType = cmbTypCeny.SelectedItem as string;
			Parameters.KlientSymbol = (cmbSymbolPlacowki.SelectedItem as ComboItem)?.Value as string;
			Parameters.NotActiveProducts = chkNieaktywne.Checked;
			Parameters.NotInStockProducts = chkBrakStanu.Checked;
			
			ParameterHelper.Write(_connection, Parameters);
			
			// cmdOK has no DialogResult of its own, so the OK result is set only here, after Write
			// has returned. If Write throws, the dialog stays open.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Rows at 90, 168 and 194 get no label because their checkboxes carry their own text.
		/// </summary>
		private void AddLabel(string text, int y)
		{
			Label Lbl = new System.Windows.Forms.Label ();
			Lbl.Text = text;
			Lbl.Location = new System.Drawing.Point (12, y + 3);
			Lbl.Size = new System.Drawing.Size (150, 20);
			this.Controls.Add (Lbl);
		}

		private void InitializeComponent()
		{
			this.txtKatalog = new System.Windows.Forms.TextBox ();
			this.cmdKatalog = new System.Windows.Forms.Button ();
			this.cmbTypDokumentu = new System.Windows.Forms.ComboBox ();
			this.txtSkrot = new System.Windows.Forms.TextBox ();
			this.chkDlugiNumer = new System.Windows.Forms.CheckBox ();
			this.cmbTypCeny = new System.Windows.Forms.ComboBox ();
			this.cmbSymbolPlacowki = new System.Windows.Forms.ComboBox ();
			this.chkNieaktywne = new System.Windows.Forms.CheckBox ();
			this.chkBrakStanu = new System.Windows.Forms.CheckBox ();
			this.cmdOK = new System.Windows.Forms.Button ();
			this.cmdAnuluj = new System.Windows.Forms.Button ();
			this.SuspendLayout ();
			AddLabel ("Katalog pliku DOWODY.TXT:", 12);
			AddLabel ("Typ dokumentu:", 38);
			AddLabel ("Skrót firmy:", 64);
			AddLabel ("Typ ceny:", 116);
			AddLabel ("Źródło symbolu placówki:", 142);
			this.txtKatalog.Location = new System.Drawing.Point (168, 12);
			this.txtKatalog.Size = new System.Drawing.Size (220, 20);
			this.txtKatalog.Name = "txtKatalog";
			this.txtKatalog.TabIndex = 0;
			this.txtKatalog.Enter += new System.EventHandler (ControlTools.TextBox_Enter);
			this.cmdKatalog.Text = "...";
			this.cmdKatalog.Location = new System.Drawing.Point (394, 11);
			this.cmdKatalog.Size = new System.Drawing.Size (30, 22);
			this.cmdKatalog.Name = "cmdKatalog";
			this.cmdKatalog.TabIndex = 1;
			this.cmdKatalog.Click += new System.EventHandler (this.CmdKatalogClick);
			this.cmbTypDokumentu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTypDokumentu.Items.AddRange (new object[] { new ComboItem ("Faktura sprzedaży (FS)", "FS"), new ComboItem ("Paragon (PA)", "PA") });
			this.cmbTypDokumentu.Location = new System.Drawing.Point (168, 38);
			this.cmbTypDokumentu.Size = new System.Drawing.Size (220, 21);
			this.cmbTypDokumentu.Name = "cmbTypDokumentu";
			this.cmbTypDokumentu.TabIndex = 2;
			this.txtSkrot.Location = new System.Drawing.Point (168, 64);
			this.txtSkrot.Size = new System.Drawing.Size (100, 20);
			this.txtSkrot.Name = "txtSkrot";
			this.txtSkrot.TabIndex = 3;
			this.txtSkrot.Enter += new System.EventHandler (ControlTools.TextBox_Enter);
			this.txtSkrot.KeyPress += new System.Windows.Forms.KeyPressEventHandler (ControlTools.TextBox_KeyPress);
			this.chkDlugiNumer.Text = "Długi numer dokumentu";
			this.chkDlugiNumer.Location = new System.Drawing.Point (168, 90);
			this.chkDlugiNumer.Size = new System.Drawing.Size (220, 20);
			this.chkDlugiNumer.Name = "chkDlugiNumer";
			this.chkDlugiNumer.TabIndex = 4;
			this.cmbTypCeny.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTypCeny.Items.AddRange (new object[] { "cena netto", "cena netto po rabacie", "cena brutto", "cena brutto po rabacie", "cena magazynowa" });
			this.cmbTypCeny.Location = new System.Drawing.Point (168, 116);
			this.cmbTypCeny.Size = new System.Drawing.Size (220, 21);
			this.cmbTypCeny.Name = "cmbTypCeny";
			this.cmbTypCeny.TabIndex = 5;
			this.cmbSymbolPlacowki.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSymbolPlacowki.Items.Add (new ComboItem ("Sygnatura kontrahenta", "Sygnatura_PelnaSygnatura"));
			for (int i = 1; i <= 8; i++)
			{
				this.cmbSymbolPlacowki.Items.Add (new ComboItem ("Pole własne " + i, "PoleWlasne" + i));
			}
			this.cmbSymbolPlacowki.Location = new System.Drawing.Point (168, 142);
			this.cmbSymbolPlacowki.Size = new System.Drawing.Size (220, 21);
			this.cmbSymbolPlacowki.Name = "cmbSymbolPlacowki";
			this.cmbSymbolPlacowki.TabIndex = 6;
			this.chkNieaktywne.Text = "Pomijaj towary nieaktywne";
			this.chkNieaktywne.Location = new System.Drawing.Point (168, 168);
			this.chkNieaktywne.Size = new System.Drawing.Size (220, 20);
			this.chkNieaktywne.Name = "chkNieaktywne";
			this.chkNieaktywne.TabIndex = 7;
			this.chkBrakStanu.Text = "Pomijaj towary bez stanu";
			this.chkBrakStanu.Location = new System.Drawing.Point (168, 194);
			this.chkBrakStanu.Size = new System.Drawing.Size (220, 20);
			this.chkBrakStanu.Name = "chkBrakStanu";
			this.chkBrakStanu.TabIndex = 8;
			this.cmdOK.Text = "OK";
			this.cmdOK.Location = new System.Drawing.Point (268, 228);
			this.cmdOK.Size = new System.Drawing.Size (75, 25);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 9;
			this.cmdOK.Click += new System.EventHandler (this.CmdOKClick);
			this.cmdAnuluj.Text = "Anuluj";
			this.cmdAnuluj.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdAnuluj.Location = new System.Drawing.Point (349, 228);
			this.cmdAnuluj.Size = new System.Drawing.Size (75, 25);
			this.cmdAnuluj.Name = "cmdAnuluj";
			this.cmdAnuluj.TabIndex = 10;
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdAnuluj;
			this.AutoScaleDimensions = new System.Drawing.SizeF (6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (436, 265);
			this.Controls.AddRange (new System.Windows.Forms.Control[] { this.txtKatalog, this.cmdKatalog, this.cmbTypDokumentu, this.txtSkrot,
			                        this.chkDlugiNumer, this.cmbTypCeny, this.cmbSymbolPlacowki, this.chkNieaktywne, this.chkBrakStanu,
			                        this.cmdOK, this.cmdAnuluj });
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmParametry";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Parametry eksportu";
			this.ResumeLayout (false);
		}
	}
}
