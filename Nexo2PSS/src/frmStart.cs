/*
 * Edits connection settings for a DatabaseHelper stored with BinaryFormatter. The constructor
 * fills the fields from config.tcf in the user data folder when that file exists. OK tests a
 * freshly built DatabaseHelper, and only after it connects does it overwrite the file and close
 * with OK.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Nexo2PSS.Helpers;

namespace Nexo2PSS
{
	/// <summary>
	/// Okno ustawień połączenia z bazą firmy. OK sprawdza połączenie i zapisuje je do config.tcf,
	/// który frmMain odczytuje po zamknięciu okna.
	/// </summary>
	public class frmStart : Form
	{
		private System.ComponentModel.IContainer components;
		private Label lSerwer;
		private Label lUzytkownik;
		private Label lHaslo;
		private Label lBaza;
		private TextBox txtSerwer;
		private CheckBox chkWindows;
		private TextBox txtUzytkownik;
		private TextBox txtHaslo;
		private TextBox txtBaza;
		private Button cmdOK;
		private Button cmdAnuluj;
		
		private string _configFile = Path.Combine(CommonHelper.GetUserDataPath(), "config.tcf");
		
		public frmStart()
		{
			InitializeComponent();
			
			if (File.Exists(_configFile))
			{
				using (FileStream FS = File.Open(_configFile, FileMode.Open, FileAccess.Read))
				{
					DatabaseHelper Config = (DatabaseHelper)new BinaryFormatter().Deserialize(FS);
					txtSerwer.Text = Config.DataSource;
					chkWindows.Checked = Config.IntegratedSecurity;
					txtUzytkownik.Text = Config.User;
					txtHaslo.Text = Config.Password;
					txtBaza.Text = Config.Database;
				}
			}
			// CheckedChanged does not fire when the loaded value equals the default false, so the
			// handler is called directly to set the enabled state of the user and password fields.
			ChkWindowsCheckedChanged(null, null);
		}
		
		void ChkWindowsCheckedChanged(object sender, EventArgs e)
		{
			txtUzytkownik.Enabled = txtHaslo.Enabled = !chkWindows.Checked;
		}
		
		void CmdOKClick(object sender, EventArgs e)
		{
			DatabaseHelper Config = new DatabaseHelper();
			Config.DataSource = txtSerwer.Text.Trim();
			Config.IntegratedSecurity = chkWindows.Checked;
			Config.User = txtUzytkownik.Text.Trim();
			// Unlike the other fields, the password is not trimmed, so surrounding spaces stay
			// part of it.
			Config.Password = txtHaslo.Text;
			Config.Database = txtBaza.Text.Trim();
			
			Cursor = Cursors.WaitCursor;
			bool bConnected = Config.ConnectionTest();
			Cursor = Cursors.Default;
			
			// On failure the window stays open, the entries are kept and the file is left
			// untouched.
			if (!bConnected)
			{
				MessageBox.Show(this, "Nie można połączyć się z bazą danych. Sprawdź ustawienia połączenia.",
				                "Błąd połączenia", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// FileMode.Create truncates an existing config.tcf, so the previous settings are
			// replaced.
			using (FileStream FS = File.Open(_configFile, FileMode.Create, FileAccess.Write))
			{
				new BinaryFormatter().Serialize(FS, Config);
			}
			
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

		private void InitializeComponent()
		{
			this.lSerwer = new System.Windows.Forms.Label ();
			this.lUzytkownik = new System.Windows.Forms.Label ();
			this.lHaslo = new System.Windows.Forms.Label ();
			this.lBaza = new System.Windows.Forms.Label ();
			this.txtSerwer = new System.Windows.Forms.TextBox ();
			this.chkWindows = new System.Windows.Forms.CheckBox ();
			this.txtUzytkownik = new System.Windows.Forms.TextBox ();
			this.txtHaslo = new System.Windows.Forms.TextBox ();
			this.txtBaza = new System.Windows.Forms.TextBox ();
			this.cmdOK = new System.Windows.Forms.Button ();
			this.cmdAnuluj = new System.Windows.Forms.Button ();
			this.SuspendLayout ();
			this.lSerwer.Text = "Serwer:";
			this.lSerwer.Location = new System.Drawing.Point (12, 15);
			this.lSerwer.Size = new System.Drawing.Size (100, 20);
			this.txtSerwer.Location = new System.Drawing.Point (118, 12);
			this.txtSerwer.Size = new System.Drawing.Size (200, 20);
			this.txtSerwer.Name = "txtSerwer";
			this.txtSerwer.TabIndex = 0;
			this.chkWindows.Text = "Uwierzytelnianie systemu Windows";
			this.chkWindows.Location = new System.Drawing.Point (118, 38);
			this.chkWindows.Size = new System.Drawing.Size (200, 20);
			this.chkWindows.Name = "chkWindows";
			this.chkWindows.TabIndex = 1;
			this.chkWindows.CheckedChanged += new System.EventHandler (this.ChkWindowsCheckedChanged);
			this.lUzytkownik.Text = "Użytkownik:";
			this.lUzytkownik.Location = new System.Drawing.Point (12, 67);
			this.lUzytkownik.Size = new System.Drawing.Size (100, 20);
			this.txtUzytkownik.Location = new System.Drawing.Point (118, 64);
			this.txtUzytkownik.Size = new System.Drawing.Size (200, 20);
			this.txtUzytkownik.Name = "txtUzytkownik";
			this.txtUzytkownik.TabIndex = 2;
			this.lHaslo.Text = "Hasło:";
			this.lHaslo.Location = new System.Drawing.Point (12, 93);
			this.lHaslo.Size = new System.Drawing.Size (100, 20);
			this.txtHaslo.Location = new System.Drawing.Point (118, 90);
			this.txtHaslo.Size = new System.Drawing.Size (200, 20);
			this.txtHaslo.Name = "txtHaslo";
			this.txtHaslo.PasswordChar = '*';
			this.txtHaslo.TabIndex = 3;
			this.lBaza.Text = "Baza danych:";
			this.lBaza.Location = new System.Drawing.Point (12, 119);
			this.lBaza.Size = new System.Drawing.Size (100, 20);
			this.txtBaza.Location = new System.Drawing.Point (118, 116);
			this.txtBaza.Size = new System.Drawing.Size (200, 20);
			this.txtBaza.Name = "txtBaza";
			this.txtBaza.TabIndex = 4;
			this.cmdOK.Text = "OK";
			this.cmdOK.Location = new System.Drawing.Point (162, 150);
			this.cmdOK.Size = new System.Drawing.Size (75, 25);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.TabIndex = 5;
			this.cmdOK.Click += new System.EventHandler (this.CmdOKClick);
			this.cmdAnuluj.Text = "Anuluj";
			this.cmdAnuluj.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdAnuluj.Location = new System.Drawing.Point (243, 150);
			this.cmdAnuluj.Size = new System.Drawing.Size (75, 25);
			this.cmdAnuluj.Name = "cmdAnuluj";
			this.cmdAnuluj.TabIndex = 6;
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdAnuluj;
			this.AutoScaleDimensions = new System.Drawing.SizeF (6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (330, 187);
			this.Controls.AddRange (new System.Windows.Forms.Control[] { this.lSerwer, this.txtSerwer, this.chkWindows, this.lUzytkownik,
			                        this.txtUzytkownik, this.lHaslo, this.txtHaslo, this.lBaza, this.txtBaza, this.cmdOK, this.cmdAnuluj });
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmStart";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Połączenie z bazą danych";
			this.ResumeLayout (false);
		}
	}
}
