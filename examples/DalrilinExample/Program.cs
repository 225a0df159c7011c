// Przykład biblioteki Dalrilin: jeden Grid nad tablicą towary w MariaDB (Source), formularz
// szczegółów z BindColumn/AutoBindColumn i Instynktem, operacje w menu kontekstowym z uprawnieniami,
// FilterForm, synchronizacja z innymi klientami i ustawienia w rejestrze.
// Baza: mariadb < examples/DalrilinExample/example.sql (jako root; login dalrilin/dalrilin). Start:
// dotnet build examples/DalrilinExample/DalrilinExample.csproj && mono examples/DalrilinExample/bin/Debug/net48/DalrilinExample.exe [host] [port]
// (domyślnie 127.0.0.1 3306).
using System;
using System.Drawing;
using System.Windows.Forms;
using Dalrilin;

static class Program {
	/// <summary>
	/// Places each caption and control on its own 30-pixel row, derived from how many controls the
	/// form already has. Every call adds two, so the first row sits at y 10, the second at 40 and
	/// the third at 70. The control is returned with its own type, so callers keep it typed.
	/// </summary>
	static T Field<T>(Form f, string caption, T c) where T : Control {
		int y = f.Controls.Count * 15 + 10;	// etykieta i kontrolka na wiersz
		f.Controls.Add(new Label { Text = caption, Location = new Point(10, y + 3), Width = 80 });
		c.Location = new Point(95, y);
		c.Width = 250;
		f.Controls.Add(c);
		return c;
	}

	[STAThread]
	static void Main(string[] args) {
		// The host comes from the first argument and the port from the second, and each falls back
		// to its local default on its own.
		Source db = new Source("Server=" + (args.Length > 0 ? args[0] : "127.0.0.1") + ";Port=" + (args.Length > 1 ? args[1] : "3306")
			+ ";Database=DalrilinDemo;User ID=dalrilin;Password=dalrilin");
		db.CurrentUser = new UserDescription { Id = 1, GroupId = 2, Name = "demo" };
		// The privilege table and column names are set on the Source before the grid and the
		// Instynkt are given it.
		db.PrivilegeTableName = "uprawnienia"; db.PrivilegeTable_Code = "kod"; db.PrivilegeTable_Access = "dostep";
		db.PrivilegeTable_Id = "uzytkownik"; db.PrivilegeTable_Type = "typ";

		Form main = new Form { Text = "Dalrilin - towary", ClientSize = new Size(760, 360) };
		Grid grid = new Grid { Dock = DockStyle.Fill, RegisterPrefsPath = @"Software\Dalrilin\DalrilinExample" };
		main.Controls.Add(grid);

		// formularz szczegółów wiersza
		Form details = new Form { Text = "Towar", ClientSize = new Size(360, 270), FormBorderStyle = FormBorderStyle.FixedDialog };
		TextBox nazwa = Field(details, "Nazwa", new TextBox());
		TextBox cena = Field(details, "Cena", new TextBox());
		TextBox ilosc = Field(details, "Ilość", new TextBox());
		DateTimePicker dostawa = Field(details, "Dostawa", new DateTimePicker { Format = DateTimePickerFormat.Short });
		ComboBox rodzaj = Field(details, "Rodzaj", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
		TextBox producentBox = Field(details, "Producent", new TextBox());
		Label miasto = Field(details, "Miasto", new Label());
		// One array feeds both the details combo and the grid column's Posibilities, so both offer
		// the same choices in the same order.
		string[] rodzaje = { "meble", "chemia", "narzędzia" };
		rodzaj.Items.AddRange(rodzaje);
		Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(95, 230) };
		Button cancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Location = new Point(195, 230) };
		details.Controls.AddRange(new Control[] { ok, cancel });
		details.AcceptButton = ok; details.CancelButton = cancel;

		// Instynkt: podpowiedzi z tablicy producenci, nowa nazwa dopisywana gdy jest uprawnienie
		Instynkt producent = new Instynkt { Insertable = true };
		producent.SetupConnection("producenci", "id", "zmiana", "stan", db);
		producent.Connection.SetPrivileges("producenci_dodaj", null, null);
		producent.SetInstynkt("producent", producentBox);
		producent.AddColumn("miasto", false, miasto);
		// Create comes after the connection, the bound box and the extra column are set.
		producent.Create();

		grid.SetConnection(db);
		grid.SetTable("towary", "id", "stamp", "status");
		grid.Connection.SetPrivileges("towary_dodaj", "towary_zmien", "towary_usun");
		grid.SetSort("towary.id");
		grid.AddColumn("nazwa", "towary", typeof(string));
		grid.AddColumn("cena", "towary", typeof(decimal));
		grid.AddColumn("ilosc", "towary", typeof(int));
		grid.AddColumn("dostawa", "towary", typeof(DateTime));
		grid.AddColumn("rodzaj", "towary", typeof(short));
		grid.AddColumn("producent", "producenci", typeof(string));
		grid.ShowColumn("nazwa", "Nazwa", 180, true, null);
		grid.ShowColumn("cena", "Cena", 80, true, null);
		grid.ShowColumn("ilosc", "Ilość", 60, true, null);
		grid.ShowColumn("dostawa", "Dostawa", 90, true, null);
		grid.ShowColumn("rodzaj", "Rodzaj", 90, true, null);
		grid.ShowColumn("producent", "Producent", 180, true, null);
		grid.SetPattern("cena", "{0:0.00}");
		grid.Connection.Columns["rodzaj"].Posibilities = rodzaje;
		grid.AutoBindColumn("nazwa", nazwa);
		grid.BindColumn("cena", cena);
		grid.BindColumn("ilosc", ilosc);
		grid.BindColumn("dostawa", dostawa);
		grid.BindColumn("rodzaj", rodzaj);
		grid.BindColumn("producent", producent, "producent_id", "id");
		grid.DetailsForm = details;
		grid.SetTableName("towary");
		// Create follows every column, binding and the details form, and sync starts only
		// afterwards.
		grid.Create();
		grid.SetSyncInterval(2000);

		// One Filter is shared by the Filtruj and Usuń filtr operations, so the form edits, and
		// the clear resets, the same filter.
		Filter filter = grid.Filters.Add();
		Source s = grid.Connection;
		// The window menu looks operations up in grid.Operations by these same captions, so
		// renaming Dodaj, Filtruj or Usuń filtr here needs the same change there. Add and modify
		// check the privilege inside the handler, while Pokaż has no check.
		grid.AddOperation("Dodaj", (o, e) => { if (s.GetPrivilege(s.PrivilegeAdd)) grid.AddRow(); });
		grid.AddOperation("Zmień", (o, e) => { if (s.GetPrivilege(s.PrivilegeModify)) grid.ModifyRow(); });
		grid.AddOperation("Pokaż", (o, e) => grid.ViewRow());
		// The cast unboxes, so it succeeds only when the first value from SelectedData is boxed as
		// a long.
		grid.AddOperation("Usuń", (o, e) => { if (s.CanDelete()) grid.DeleteRow((long)grid.SelectedData()[0]); });
		grid.AddOperationSeparator();
		// Each click opens a new FilterForm over the connection's columns, tied to the shared
		// filter.
		grid.AddOperation("Filtruj", (o, e) => new FilterForm(s.Columns) { filter = filter }.OpenFilter());
		grid.AddOperation("Usuń filtr", (o, e) => filter.FilterString = "");
		// menu kontekstowe działa tylko na wierszach, więc dodawanie i filtr są też w menu okna
		main.Menu = new MainMenu(new[] { new MenuItem("Tabela", Array.ConvertAll(new[] { "Dodaj", "Filtruj", "Usuń filtr" },
			n => new MenuItem(n, (o, e) => grid.Operations[n](grid, e)))) });

		// DisposeAll on s runs when the main window closes, and Application.Run returns only then.
		main.FormClosed += (o, e) => s.DisposeAll();
		Application.Run(main);
	}
}
