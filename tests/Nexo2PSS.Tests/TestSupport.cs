using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Nexo2PSS.Helpers;

namespace Nexo2PSS.Tests
{
	/// <summary>
	/// Demo connection (the SQL Server stand-in in stubs/ in front of MariaDB's Nexo_Demo), private
	/// member access, and a timer that answers the dialogs a test opens.
	/// </summary>
	static class TestSupport
	{
		public static DatabaseHelper Demo(string password = "demo") =>
			new DatabaseHelper { DataSource = "127.0.0.1", User = "demo", Password = password, Database = "Demo" };

		public static SqlConnection Open()
		{
			var connection = new SqlConnection(Demo().CreateConnectionString());
			connection.Open();
			return connection;
		}

		public static void Execute(string sql)
		{
			using (var connection = Open())
			using (var command = new SqlCommand(sql, connection))
				command.ExecuteNonQuery();
		}

		public static T Get<T>(object target, string field) =>
			(T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);

		public static object Call(object target, string method, params object[] args) =>
			target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);

		/// <summary>
		/// Every 100 ms while run() goes on, closes any message box (keeping its caption) and posts
		/// answer(form) for each other visible form, one at a time, so a dialog that answer opens
		/// is answered in turn. Returns the captions of the message boxes it closed.
		/// </summary>
		public static System.Collections.Generic.List<string> Answer(Action<Form> answer, Action run)
		{
			var closed = new System.Collections.Generic.List<string>();
			var busy = false;
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var forms = Application.OpenForms.Cast<Form>().ToList();
				foreach (Form form in forms.Where(f => f.GetType().Name.Contains("MessageBox")))
				{
					closed.Add(form.Text);
					form.Close();
				}
				var others = forms.Where(f => !f.GetType().Name.Contains("MessageBox") && f.Visible && f.IsHandleCreated).ToList();
				if (!busy && others.Count > 0)
				{
					busy = true;
					others[0].BeginInvoke(new Action(() => { try { others.ForEach(answer); } finally { busy = false; } }));
				}
			};
			timer.Start();
			try { run(); }
			finally { timer.Stop(); timer.Dispose(); }
			return closed;
		}
	}
}
