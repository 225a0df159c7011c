/*
 * Lays out a fixed dialog of public criteria controls: two date pickers, each with a checkbox and
 * starting unchecked, a number range, a contractor text, and a comparison operator with an amount.
 * OK and Anuluj only set the dialog result, and the caller reads the controls afterwards.
 */
using System;
using System.Windows.Forms;

namespace Nexo2PSS
{
	/// <summary>
	/// Kryteria filtra listy dokumentów. Okno nic nie filtruje samo: frmSprzedaz.DoFilter czyta jego
	/// kontrolki. Niezaznaczona data oznacza brak ograniczenia.
	/// </summary>
	public class frmFilter : Form
	{
		private System.ComponentModel.IContainer components;
		private Label lDataOd;
		private Label lDataDo;
		private Label lNumerOd;
		private Label lNumerDo;
		private Label lKontrahent;
		private Label lWartosc;
		public DateTimePicker dtpDataOd;
		public DateTimePicker dtpDataDo;
		public TextBox txtNumerOd;
		public TextBox txtNumerDo;
		public TextBox txtKontrahent;
		public ComboBox cmbWartosc;
		public TextBox txtWartosc;
		private Button cmdOK;
		private Button cmdAnuluj;
		
		public frmFilter()
		{
			InitializeComponent();
			
			// This must follow InitializeComponent, which adds the operator items. Index 0 is "=",
			// so without this line the DropDownList would open with no operator selected.
			cmbWartosc.SelectedIndex = 0;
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
		/// The 3-pixel shift lines the label text up with the 20-pixel input at the same y; for
		/// example, row 12 puts the label at 15.
		/// </summary>
		private Label AddLabel(string text, int y)
		{
			Label Lbl = new System.Windows.Forms.Label ();
			Lbl.Text = text;
			Lbl.Location = new System.Drawing.Point (12, y + 3);
			Lbl.Size = new System.Drawing.Size (80, 20);
			this.Controls.Add (Lbl);
			return Lbl;
		}

		private void InitializeComponent()
		{
			this.dtpDataOd = new System.Windows.Forms.DateTimePicker ();
			this.dtpDataDo = new System.Windows.Forms.DateTimePicker ();
			this.txtNumerOd = new System.Windows.Forms.TextBox ();
			this.txtNumerDo = new System.Windows.Forms.TextBox ();
			this.txtKontrahent = new System.Windows.Forms.TextBox ();
			this.cmbWartosc = new System.Windows.Forms.ComboBox ();
			this.txtWartosc = new System.Windows.Forms.TextBox ();
			this.cmdOK = new System.Windows.Forms.Button ();
			this.cmdAnuluj = new System.Windows.Forms.Button ();
			this.SuspendLayout ();
			this.lDataOd = AddLabel ("Data od:", 12);
			this.lDataDo = AddLabel ("Data do:", 38);
			this.lNumerOd = AddLabel ("Numer od:", 64);
			this.lNumerDo = AddLabel ("Numer do:", 90);
			this.lKontrahent = AddLabel ("Kontrahent:", 116);
			this.lWartosc = AddLabel ("Wartość:", 142);
			this.dtpDataOd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpDataOd.ShowCheckBox = true;
			this.dtpDataOd.Checked = false;
			this.dtpDataOd.Location = new System.Drawing.Point (98, 12);
			this.dtpDataOd.Size = new System.Drawing.Size (120, 20);
			this.dtpDataOd.Name = "dtpDataOd";
			this.dtpDataOd.TabIndex = 0;
			this.dtpDataDo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpDataDo.ShowCheckBox = true;
			this.dtpDataDo.Checked = false;
			this.dtpDataDo.Location = new System.Drawing.Point (98, 38);
			this.dtpDataDo.Size = new System.Drawing.Size (120, 20);
			this.dtpDataDo.Name = "dtpDataDo";
			this.dtpDataDo.TabIndex = 1;
			this.txtNumerOd.Location = new System.Drawing.Point (98, 64);
			this.txtNumerOd.Size = new System.Drawing.Size (120, 20);
			this.txtNumerOd.Name = "txtNumerOd";
			this.txtNumerOd.TabIndex = 2;
			this.txtNumerOd.Enter += new System.EventHandler (ControlTools.TextBox_Enter);
			this.txtNumerOd.KeyPress += new System.Windows.Forms.KeyPressEventHandler (ControlTools.Long_KeyPress);
			this.txtNumerOd.Leave += new System.EventHandler (ControlTools.Long_Leave);
			this.txtNumerDo.Location = new System.Drawing.Point (98, 90);
			this.txtNumerDo.Size = new System.Drawing.Size (120, 20);
			this.txtNumerDo.Name = "txtNumerDo";
			this.txtNumerDo.TabIndex = 3;
			this.txtNumerDo.Enter += new System.EventHandler (ControlTools.TextBox_Enter);
			this.txtNumerDo.KeyPress += new System.Windows.Forms.KeyPressEventHandler (ControlTools.Long_KeyPress);
			this.txtNumerDo.Leave += new System.EventHandler (ControlTools.Long_Leave);
			this.txtKontrahent.Location = new System.Drawing.Point (98, 116);
			this.txtKontrahent.Size = new System.Drawing.Size (200, 20);
			this.txtKontrahent.Name = "txtKontrahent";
			this.txtKontrahent.TabIndex = 4;
			this.txtKontrahent.Enter += new System.EventHandler (ControlTools.TextBox_Enter);
			this.txtKontrahent.KeyPress += new System.Windows.Forms.KeyPressEventHandler (ControlTools.TextBox_KeyPress);
			this.cmbWartosc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbWartosc.Items.AddRange (new object[] { "=", "<>", "<", "<=", ">", ">=" });
			this.cmbWartosc.Location = new System.Drawing.Point (98, 142);
			this.cmbWartosc.Size = new System.Drawing.Size (50, 21);
			this.cmbWartosc.Name = "cmbWartosc";
			this.cmbWartosc.TabIndex = 5;
			this.txtWartosc.Location = new System.Drawing.Point (154, 142);
			this.txtWartosc.Size = new System.Drawing.Size (100, 20);
			this.txtWartosc.Name = "txtWartosc";
			this.txtWartosc.TabIndex = 6;
			this.txtWartosc.Enter += new System.EventHandler (ControlTools.TextBox_Enter);
			this.txtWartosc.KeyPress += new System.Windows.Forms.KeyPressEventHandler (ControlTools.Double_KeyPress);
			this.txtWartosc.Leave += new System.EventHandler (ControlTools.Double_Leave);
			this.cmdOK.Text = "OK";
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point (142, 178);
			this.cmdOK.Size = new System.Drawing.Size (75, 25);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 7;
			this.cmdAnuluj.Text = "Anuluj";
			this.cmdAnuluj.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdAnuluj.Location = new System.Drawing.Point (223, 178);
			this.cmdAnuluj.Size = new System.Drawing.Size (75, 25);
			this.cmdAnuluj.Name = "cmdAnuluj";
			this.cmdAnuluj.TabIndex = 8;
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdAnuluj;
			this.AutoScaleDimensions = new System.Drawing.SizeF (6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (310, 215);
			this.Controls.AddRange (new System.Windows.Forms.Control[] { this.dtpDataOd, this.dtpDataDo, this.txtNumerOd, this.txtNumerDo,
			                        this.txtKontrahent, this.cmbWartosc, this.txtWartosc, this.cmdOK, this.cmdAnuluj });
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmFilter";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filtr";
			this.ResumeLayout (false);
		}
	}
}
