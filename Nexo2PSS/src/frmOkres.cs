/*
 * Returns a period either as one whole calendar month or as two free dates. The constructor's
 * monthMode decides which controls are visible, and both getters read only that mode's controls.
 */
using System;
using System.Windows.Forms;

namespace Nexo2PSS
{
	/// <summary>
	/// Wybór okresu zestawienia: dowolny miesiąc (miesiąc i rok) albo dowolny okres (dwie daty).
	/// </summary>
	public class frmOkres : Form
	{
		private System.ComponentModel.IContainer components;
		private Label lOd;
		private Label lDo;
		private ComboBox cmbMiesiac;
		private NumericUpDown numRok;
		private DateTimePicker dtpOd;
		private DateTimePicker dtpDo;
		private Button cmdOK;
		private Button cmdAnuluj;
		
		private bool _monthMode;
		
		public frmOkres(bool monthMode, DateTime dateFrom, DateTime dateTo)
		{
			InitializeComponent();
			
			_monthMode = monthMode;
			cmbMiesiac.Visible = numRok.Visible = monthMode;
			dtpOd.Visible = dtpDo.Visible = lDo.Visible = !monthMode;
			lOd.Text = monthMode ? "Miesiąc:" : "Od:";
			// Both modes are prefilled from the arguments. The month list starts with styczeń at
			// index 0, so the index is Month minus 1.
			cmbMiesiac.SelectedIndex = dateFrom.Month - 1;
			numRok.Value = dateFrom.Year;
			dtpOd.Value = dateFrom;
			dtpDo.Value = dateTo;
		}
		
		public DateTime GetDateFrom()
		{
			if (_monthMode)
			{
				return new DateTime((int)numRok.Value, cmbMiesiac.SelectedIndex + 1, 1);
			}
			
			return dtpOd.Value.Date;
		}
		
		public DateTime GetDateTo()
		{
			if (_monthMode)
			{
				// This gives the last day of the month: for February 2024 the start is 2024-02-01,
				// one month on is 2024-03-01, and minus a day gives 2024-02-29. The year cap of
				// 9998 keeps AddMonths for December in range.
				return GetDateFrom().AddMonths(1).AddDays(-1);
			}
			
			return dtpDo.Value.Date;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lOd = new System.Windows.Forms.Label ();
			this.lDo = new System.Windows.Forms.Label ();
			this.cmbMiesiac = new System.Windows.Forms.ComboBox ();
			this.numRok = new System.Windows.Forms.NumericUpDown ();
			this.dtpOd = new System.Windows.Forms.DateTimePicker ();
			this.dtpDo = new System.Windows.Forms.DateTimePicker ();
			this.cmdOK = new System.Windows.Forms.Button ();
			this.cmdAnuluj = new System.Windows.Forms.Button ();
			this.SuspendLayout ();
			this.lOd.Location = new System.Drawing.Point (12, 15);
			this.lOd.Size = new System.Drawing.Size (60, 20);
			this.lDo.Text = "Do:";
			this.lDo.Location = new System.Drawing.Point (12, 41);
			this.lDo.Size = new System.Drawing.Size (60, 20);
			this.cmbMiesiac.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMiesiac.Items.AddRange (new object[] { "styczeń", "luty", "marzec", "kwiecień", "maj", "czerwiec",
			                                "lipiec", "sierpień", "wrzesień", "październik", "listopad", "grudzień" });
			this.cmbMiesiac.Location = new System.Drawing.Point (78, 12);
			this.cmbMiesiac.Size = new System.Drawing.Size (110, 21);
			this.cmbMiesiac.Name = "cmbMiesiac";
			this.cmbMiesiac.TabIndex = 0;
			this.numRok.Minimum = 1900;
			this.numRok.Maximum = 9998;
			this.numRok.Location = new System.Drawing.Point (194, 12);
			this.numRok.Size = new System.Drawing.Size (60, 20);
			this.numRok.Name = "numRok";
			this.numRok.TabIndex = 1;
			this.dtpOd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpOd.Location = new System.Drawing.Point (78, 12);
			this.dtpOd.Size = new System.Drawing.Size (110, 20);
			this.dtpOd.Name = "dtpOd";
			this.dtpOd.TabIndex = 2;
			this.dtpDo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpDo.Location = new System.Drawing.Point (78, 38);
			this.dtpDo.Size = new System.Drawing.Size (110, 20);
			this.dtpDo.Name = "dtpDo";
			this.dtpDo.TabIndex = 3;
			this.cmdOK.Text = "OK";
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point (98, 72);
			this.cmdOK.Size = new System.Drawing.Size (75, 25);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 4;
			this.cmdAnuluj.Text = "Anuluj";
			this.cmdAnuluj.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdAnuluj.Location = new System.Drawing.Point (179, 72);
			this.cmdAnuluj.Size = new System.Drawing.Size (75, 25);
			this.cmdAnuluj.Name = "cmdAnuluj";
			this.cmdAnuluj.TabIndex = 5;
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdAnuluj;
			this.AutoScaleDimensions = new System.Drawing.SizeF (6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (266, 109);
			this.Controls.AddRange (new System.Windows.Forms.Control[] { this.lOd, this.lDo, this.cmbMiesiac, this.numRok,
			                        this.dtpOd, this.dtpDo, this.cmdOK, this.cmdAnuluj });
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmOkres";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Okres zestawienia";
			this.ResumeLayout (false);
		}
	}
}
