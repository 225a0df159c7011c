/*
 * Main runs this window; the constructor shows a start dialog and loads database settings from a
 * binary file, and Load compares a hashed NIP and the newest document date against a hardcoded
 * list and cutoff, closing on failure. Both buttons open a SQL connection and pass it to a modal
 * form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Nexo2PSS.Helpers;

namespace Nexo2PSS
{
	public class frmMain : Form
	{
		private System.ComponentModel.IContainer components;
		private Button cmdSprzedaz;
		private Button cmdParametry;
		
		private Nexo2PSS.Helpers.DatabaseHelper _dbConfig;
		
		/// <summary>
		/// Set when the start dialog is cancelled; the constructor then skips loading settings, and
		/// FrmMainLoad reads this flag to close the form.
		/// </summary>
		private bool _loadError = false;
		
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new frmMain());
		}
		
		public frmMain()	{
			InitializeComponent();
			
			using (frmStart Frm = new frmStart())
			{
				if (Frm.ShowDialog(this) == DialogResult.OK)
				{
					//| OK
				}
				else
				{
					_loadError = true;
					return;
				}
			}
			
			// If the file is missing, _dbConfig stays null, so the CreateConnectionString call in
			// Load throws and the catch closes the form.
			string sConfigFile = Path.Combine(Helpers.CommonHelper.GetUserDataPath(), "config.tcf");
			if (File.Exists(sConfigFile))
			{
				using (FileStream FS = File.Open(sConfigFile, FileMode.Open, FileAccess.Read))
				{
					BinaryFormatter Formatter = new BinaryFormatter();
					_dbConfig = (Nexo2PSS.Helpers.DatabaseHelper)Formatter.Deserialize(FS);
				}
			}
		}
		
		// >>> widoki
		
		void CmdParametryClick(object sender, EventArgs e)
		{
			// The connection stays open for the whole modal dialog and is disposed when it closes.
			using (SqlConnection Con = new SqlConnection(_dbConfig.CreateConnectionString()))
			{
				Con.Open();
				
				using (frmParametry Frm = new frmParametry(Con))
				{
					Frm.ShowDialog(this);
				}
			}
		}
		
		void FrmMainLoad(object sender, EventArgs e)
		{
			if (_loadError)
			{
				this.Close();
				return;
			}
			
			try
			{
				String NIP = string.Empty;
				String NIPMD5 = string.Empty;
				
				DateTime DTLastDate = System.DateTime.Today;
				DateTime DTDemoDateTime = new DateTime(2021, 10, 10);
				
				List<string> NIPList = new List<string>();
				NIPList.Add("e11170b8cbd2d74102651cb967fa28e5");
				
				using (SqlConnection Con = new SqlConnection(_dbConfig.CreateConnectionString()))
				{		
					Con.Open();

					using (SqlCommand Cmd = Con.CreateCommand())
					{	
						Cmd.CommandText = "SELECT [NIP] FROM [ModelDanychContainer].[Podmioty] WHERE [Podtyp] = 11";
						object oData = Cmd.ExecuteScalar();
						// No row or a NULL value gives an empty NIP, which is still hashed.
						NIP = (oData == null || System.Convert.IsDBNull(oData)) ? string.Empty : oData.ToString();
						
						NIPMD5 = (NIP.RawNIP()).MD5();
						
						// ISNULL falls back to the server's current time when no documents exist,
						// so the cast below always gets a date.
						Cmd.CommandText = "SELECT ISNULL(MAX(DataWprowadzenia), GETDATE()) FROM [ModelDanychContainer].[Dokumenty]";
						oData = Cmd.ExecuteScalar();
						
						DTLastDate = (System.DateTime)oData;
					}	
				}
				
				// A listed hash skips the date test; otherwise the form closes when the cutoff is
				// later than today or than the newest document date.
				if (!NIPList.Contains(NIPMD5))
				{
					if (DTDemoDateTime > DateTime.Today || DTDemoDateTime > DTLastDate)
					{
						MessageBox.Show(this, "Program nie jest przeznaczony do pracy z podmiotem o numerze NIP '" + NIP + "'.",
						                "Niepoprawny numer NIP", MessageBoxButtons.OK, MessageBoxIcon.Error);
						
						this.Close();
					}
				}
				
			} 
			catch (Exception Ex)
			{
				// Any failure, including missing settings or a failed connection, shows this
				// message and closes the form.
				MessageBox.Show(this, "Wystąpił błąd." + System.Environment.NewLine + Ex.Message,
				                "Błąd krytyczny", MessageBoxButtons.OK, MessageBoxIcon.Error);
				
				this.Close();
			}
		}
		
		void CmdSprzedazClick(object sender, EventArgs e)
		{
			using (SqlConnection Con = new SqlConnection(_dbConfig.CreateConnectionString()))
			{
				Con.Open();
				
				using (frmSprzedaz Frm = new frmSprzedaz(Con))
				{
					Frm.ShowDialog(this);
				}
			}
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
		/// Builds both buttons, wires their Click handlers and the Load handler, and reads images
		/// and the icon from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager Res = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.cmdSprzedaz = new System.Windows.Forms.Button ();
			this.cmdParametry = new System.Windows.Forms.Button ();
			this.SuspendLayout ();
			this.cmdSprzedaz.Text = "Eksport sprzedaży";
			this.cmdSprzedaz.Image = ((System.Drawing.Image)(Res.GetObject ("cmdSprzedaz.Image")));
			this.cmdSprzedaz.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cmdSprzedaz.UseVisualStyleBackColor = true;
			this.cmdSprzedaz.Size = new System.Drawing.Size (279, 44);
			this.cmdSprzedaz.Font = new System.Drawing.Font ("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.cmdSprzedaz.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.cmdSprzedaz.Location = new System.Drawing.Point (12, 12);
			this.cmdSprzedaz.Name = "cmdSprzedaz";
			this.cmdSprzedaz.TabIndex = 0;
			this.cmdSprzedaz.Click += new System.EventHandler (this.CmdSprzedazClick);
			this.cmdParametry.Text = "Parametry";
			this.cmdParametry.Image = ((System.Drawing.Image)(Res.GetObject ("cmdParametry.Image")));
			this.cmdParametry.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cmdParametry.UseVisualStyleBackColor = true;
			this.cmdParametry.Size = new System.Drawing.Size (279, 44);
			this.cmdParametry.Font = new System.Drawing.Font ("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.cmdParametry.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.cmdParametry.Location = new System.Drawing.Point (12, 84);
			this.cmdParametry.Name = "cmdParametry";
			this.cmdParametry.TabIndex = 2;
			this.cmdParametry.Click += new System.EventHandler (this.CmdParametryClick);
			this.AutoScaleDimensions = new System.Drawing.SizeF (6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (303, 135);
			this.Controls.Add (this.cmdParametry);
			this.Controls.Add (this.cmdSprzedaz);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Eksport sprzedaży do programu SKLEP";
			this.Icon = ((System.Drawing.Icon)(Res.GetObject ("$this.Icon")));
			this.Load += new System.EventHandler (this.FrmMainLoad);
			this.ResumeLayout (false);
		}
	}
}
