using System;
using System.Windows.Forms;
using System.Globalization;
using System.Data;
using MySqlConnector;

namespace Dalrilin {
	/// <summary>
	/// Przechowuje aktualny stan wierszy w tablicy zródłowej.
	/// 0 - wiersz niezmieniony;
	/// 1 - wiersz dodany;
	/// 2 - wiersz zmieniony;
	/// 3 - wiersz zablokowany
	/// 4 - wiersz zmieniony przez kogos
	/// </summary>
	public enum RowState {
		Unchanged, Added, Modified, Blocked, Updated
	}
	public class UserDescription {
		/// <summary>
		/// id , group, (zakladid)
		/// </summary>
		public long Id, GroupId;
		public String Name="", GroupName="";
		public String ZakladKod="", ZakladName="";
		public UserDescription() {}
	}
	public class Source {
		/// <summary>
		/// treść połączenia
		/// </summary>
		public string ConnectionString;
		/// <summary>
		/// zródłowa tablica
		/// </summary>
		public string TableName;
		/// <summary>
		/// klucz porzadkujacy
		/// </summary>
		public string IDFieldName;
		/// <summary>
		/// nazwa kolumny do daty modyfikacji wiersza
		/// </summary>
		public string DateStampField;
		/// <summary>
		/// nazwa kolumny ze stanem wiersza
		/// </summary>
		public string RowStatusName;
		/// <summary>
		/// pola do usuniecia
		/// </summary>
		public string Fields;
		/// <summary>
		/// wyrażenie filtrujące
		/// </summary>
		public String FiltrString;
		/// <summary>
		/// wyrażenie grupujące
		/// </summary>
		public String GroupString;
		/// <summary>
		/// wyrażenie sortujące
		/// </summary>
		public String SortString;

		// nazwy tablic i kolumn w tablicy uprawnien zaleznej od aplikacji
		/// <summary>
		/// aktualny user
		/// </summary>
		public UserDescription CurrentUser;
		/// <summary>
		/// nazwa tablicy w której słownie są dostepy dla jest tagów
		/// </summary>
		public string PrivilegeTableName;	// nazwa tablicy lookup
		/// <summary>
		/// pole w PrivilegeTableName w którym są kody tagów
		/// </summary>
		public string PrivilegeTable_Code;	// pole lookup
		/// <summary>
		/// kolumna w PrivilegeTableName w której jest informacja o dostepie dla tego taga
		/// </summary>
		public string PrivilegeTable_Access;	// pole lookup
		/// <summary>
		/// id uzytkownika
		/// </summary>
		public string PrivilegeTable_Id=null;		// pole lookup
		/// <summary>
		/// typ autoryzacji
		/// </summary>
		public string PrivilegeTable_Type;	// pole lookup
		/// <summary>
		/// nazwa do sprawdzania uprawnien do dodawnia
		/// </summary>
		public string PrivilegeAdd;
		/// <summary>
		/// nazwa do sprawdzania uprawnien do modyfikowania
		/// </summary>
		public string PrivilegeModify;
		/// <summary>
		/// nazwa do sprawdzania uprawnien do usuwania
		/// </summary>
		public string PrivilegeDelete;
		/// <summary>
		/// nazwa do sprawdzania uprawnien do drukowania
		/// </summary>
		public string PrivilegePrint = null;

		/// <summary>
		/// stan tabeli
		/// </summary>
		public bool Initialized;
		/// <summary>
		/// kolumny
		/// </summary>
		public ColumnColection Columns;
		/// <summary>
		/// do zasygnalizowania zmniennosci
		/// </summary>
		public EventHandler SourceChange;
		/// <summary>
		/// do zaktualizowania widoku
		/// </summary>
		public System.EventHandler UpdateBase;
		/// <summary>
		/// zegar automatycznej synchronizacji
		/// </summary>
		private Timer SyncBase;
		/// <summary>
		/// czas ostatniej synchronizacji
		/// </summary>
		private DateTime UpdateTime;
		/// <summary>
		/// zapytanie o date modyfikacji tablicy
		/// </summary>
		private string UpdateString;
		/// <summary>
		/// źródła potomne
		/// </summary>
		private Source[] Childs;
		/// <summary>
		/// połączenie z bazą i bieżąca transakcja
		/// </summary>
		private MySqlConnection Conn;
		private MySqlTransaction Trans;
		/// <summary>
		/// czy automatyczna synchronizacja widoku
		/// </summary>
		public bool DisableAutoSynchronization {
			set {
				if(SyncBase==null)
					return;
				if(value)
					SyncBase.Stop();
				else
					SyncBase.Start();
			}
		}
		void Init() {
			Initialized=true;
			TableName="";
			IDFieldName="id";
			Fields="*";
			FiltrString=null;
			Columns=new ColumnColection();
		}
		/// <summary>
		/// posprzatanie po sobie
		/// </summary>
		public void DisposeAll() {
			if(SyncBase!=null) {
				SyncBase.Stop();
				SyncBase.Dispose();
			}
		}
		private void ConnectionBroken(object sender, StateChangeEventArgs e) {
			// tutaj połączenie z bazą jest tracone takie rzeczy itp
			if(e.CurrentState==ConnectionState.Broken) {
				throw new DalrilinException(true,"Polączenie z serwerem bazy danych zostało utracone");
			}
		}

		private bool WithoutDeleted=true;

		/// <param name="ConnectionString">con string</param>
		public Source(string ConnectionString) {
			Init();
			Childs=new Source[4];
			this.ConnectionString=ConnectionString;
		}

		/// <summary>
		/// Konstruktor klonujący.
		/// </summary>
		/// <param name="mother">rodzinne źródło</param>
		public Source(Source mother) {
			int i;
			int m_size = mother.Childs.Length;
			for(i=0; i<m_size; i++) {
				if(mother.Childs[i]==null)
					break;
			}
			if (i>=m_size) {
			   Source[] NewChilds=new Source[mother.Childs.Length+4];
			   for(int j=0; j<m_size; j++)
				   NewChilds[j]=mother.Childs[j];
			   mother.Childs=NewChilds;
			}
			mother.Childs[i]=this;
			Init();
			Childs=new Source[4];
			ConnectionString=mother.ConnectionString;
			CurrentUser=mother.CurrentUser;
			PrivilegeTableName=mother.PrivilegeTableName;
			PrivilegeTable_Code=mother.PrivilegeTable_Code;
			PrivilegeTable_Access=mother.PrivilegeTable_Access;
			PrivilegeTable_Id=mother.PrivilegeTable_Id;
			PrivilegeTable_Type=mother.PrivilegeTable_Type;
		}

		/// <summary>
		/// ustawienie głównej tablicy
		/// </summary>
		public void SetTable(string TableName, string IDFieldName,
			string DateStampField, string RowStatusName) {
				this.TableName=TableName;
				Columns.MainTableName=TableName;
				this.IDFieldName=IDFieldName;
				this.DateStampField=DateStampField;
				this.RowStatusName=RowStatusName;
		}

		/// <summary>
		/// ustawienie nazw do sprawdzania praw dostępu
		/// </summary>
		public void SetPrivileges(string PrivilegeAdd, string PrivilegeModify,
				string PrivilegeDelete) {
			this.PrivilegeAdd=PrivilegeAdd;
			this.PrivilegeModify=PrivilegeModify;
			this.PrivilegeDelete=PrivilegeDelete;
		}

		/// <summary>
		/// ustawienie nazw do sprawdzania praw dostępu (z drukowaniem)
		/// </summary>
		public void SetPrivileges(string PrivilegeAdd, string PrivilegeModify,
				string PrivilegeDelete, string PrivilegePrint) {
			this.PrivilegeAdd=PrivilegeAdd;
			this.PrivilegeModify=PrivilegeModify;
			this.PrivilegeDelete=PrivilegeDelete;
			this.PrivilegePrint=PrivilegePrint;
		}

		/// <summary>
		/// narzucenie warunku znanego z bloków akcji 
		/// </summary>
		public string FiltrBlocked(string filtr) {
			string m_filtr;
			if (WithoutDeleted) {
				m_filtr=" WHERE (("+RowStatusName+" IS NULL) OR ("+
					RowStatusName+"="+(int)SQLRowStatus.free+") OR ("+
					RowStatusName+">="+(int)SQLRowStatus.edited+"))";
			}
			else {
				m_filtr=" WHERE ("+
					RowStatusName+"="+(int)SQLRowStatus.deleted+")";
			}
			if(filtr!=null && filtr!="")
				m_filtr+=" AND "+filtr;
			return m_filtr;
		}

		// SELECT kolumna1, ... FROM tabela WHERE warunki
		//		SELECT id,id, nazwa FROM kc_dzial WHERE (is_deleted IS NULL) 
		//			AND (id=1) AND (nazwa LIKE '%s%')
		/// <summary>
		/// generuje dataview na podstawie tego co jest wpisane w tym obiekcie
		/// </summary>
		public DataView GetDataView() {
			
			DataSet ds = null;
			try {
				String sql = FiltrBlocked("");
				if (FiltrString!=null && FiltrString!="") {
					sql+=" AND ("+FiltrString+")";
				}
				if (GroupString!=null && GroupString!="") {
				   sql+=" GROUP BY "+GroupString;
				}
				if (SortString!=null && SortString!="") {
				   sql+=" ORDER BY "+SortString;
				}
				sql = "SELECT "+Fields+" FROM "+Columns.Relations.GetRelationsString(TableName)+
					sql;
				ds = new DataSet();
				new MySqlDataAdapter(Command(sql)).Fill(ds, TableName);
			}
			catch (Exception e) {
				throw new DalrilinException("Source:GetDAtaVew:\n\r"+e.Message+"\n\t"+e.StackTrace);
			}
			return new DataView(ds.Tables[TableName]);
		}
		/// <summary>
		/// ustawienia - są dane w pamięci należy je zrefreshnąc
		/// </summary>
		public void RefreshData(Grid grid) 
		{
			try 
			{
				string sql = FiltrBlocked("");
				if (FiltrString!=null && FiltrString!="") {
					sql+=" AND ("+FiltrString+")";
				}
				if (GroupString!=null && GroupString!="") {
					sql+=" GROUP BY "+GroupString;
				}
				if (SortString!=null && SortString!="") {
					sql+=" ORDER BY "+SortString;
				}
				sql = "SELECT "+Fields+" FROM "+Columns.Relations.GetRelationsString(TableName)+
					sql;
				DataTable t = new DataTable();
				new MySqlDataAdapter(Command(sql)).Fill(t);
				grid.dataView.Table.Rows.Clear();
				foreach(DataRow r in t.Rows)
					grid.dataView.Table.Rows.Add(r.ItemArray);
				grid.dataView.Table.AcceptChanges();
				grid.Rows=new GridRows(t.Rows.Count);
			}
			catch (Exception e) {
					throw new DalrilinException("Source:GetDataVew:\n\r"+e.Message+
						"\n\t"+e.StackTrace);
			}
			
		}

		/// <summary>
		/// wybranie wierszy zmienionych liczone od ostatniego przaej synchronizacji
		/// </summary>
		public DataView GetChanges() {
			string save_filtr=FiltrString;
			if(FiltrString!=null && FiltrString!="")
				FiltrString+=" AND ";
			FiltrString+=(DateStampField+">="+MyString(UpdateTime));
			DataView result;
			try { result=GetDataView(); }
			finally { FiltrString=save_filtr; }
			return result;
		}

		/// <summary>
		/// wybranie wierszy usunietych liczone od ostatniego przaej synchronizacji
		/// </summary>
		public DataView GetDeleted() {
			string save_filtr=FiltrString;
			if(FiltrString!=null && FiltrString!="")
				FiltrString+=" AND ";
			FiltrString+=(DateStampField+">="+MyString(UpdateTime));
			WithoutDeleted=false;	// separate deleted and not deleted rows
			DataView result;
			try { result=GetDataView(); }
			finally {
				FiltrString=save_filtr;
				WithoutDeleted=true;	// separate deleted and not deleted rows
			}
			return result;
		}

		/// <summary>
		/// transakcja
		/// </summary>
		public void BeginTransaction() { Trans=Open().BeginTransaction(); }
		/// <summary>
		/// akceptacja transakcji
		/// </summary>
		public void CommitTransaction() { if(Trans!=null) Trans.Commit(); Trans=null; }
		/// <summary>
		/// anulacja transakcji
		/// </summary>
		public void RollbackTransaction() { if(Trans!=null) Trans.Rollback(); Trans=null; }

		/// <summary>
		/// połączenie źródła, otwierane przy pierwszym użyciu
		/// </summary>
		private MySqlConnection Open() {
			if(Conn==null) {
				Conn=new MySqlConnection(ConnectionString);
				Conn.StateChange+=new StateChangeEventHandler(ConnectionBroken);
				Conn.Open();
			}
			return Conn;
		}

		private MySqlCommand Command(string query) {
			return new MySqlCommand(query, Open(), Trans);
		}

		public object GetObject(string name, string query) {
			object o=Command(query).ExecuteScalar();
			return o==DBNull.Value ? null : o;
		}

		/// <summary>
		/// modyfikuje date modyfikacji tablicy głównej
		/// </summary>
		public void TouchBase() {
			string query = "UPDATE changedate SET ChangeDate=NOW() ";
			query+="WHERE TableName='"+TableName+"'";
			GetObject("touch",query);
		}

		/// <summary>
		/// sprawdza czy dany uzytkownik ma prawo do dostepu o nazwie drugiego parametru
		/// </summary>
		public bool GetPrivilege(string PrivilegeName) {
			if (PrivilegeTableName==null) {
				MessageBox.Show("Niezdefiniowana tablica z uprawnieniami");
				return false;
			}
			if (PrivilegeName==null || PrivilegeName=="") {
				MessageBox.Show("Niezdefiniowana nazwa uprawnienia");
				return false;
			}
			
			string query_base = "SELECT "+PrivilegeTable_Access;
			query_base+=" FROM "+PrivilegeTableName;
			query_base+=" WHERE "+PrivilegeTable_Code;
			query_base+="='"+PrivilegeName+"' AND ";
			query_base+=PrivilegeTable_Id+"=";
			string query=query_base+CurrentUser.Id.ToString()+" AND ";
			query+=PrivilegeTable_Type+"=0";
			Object privilege = GetObject("GetPrivilege",query);
			if (privilege==null) {
				query=query_base+CurrentUser.GroupId.ToString()+" AND ";
				query+=PrivilegeTable_Type+"<>0";
				privilege = GetObject("GetPrivilege",query);
				if (privilege==null || Convert.ToInt16(privilege)==0) {
					if(CurrentUser.GroupId==1)				// admin has privilege
						return true;
					else
						return false;
				}
			}
			else {
			   if (Convert.ToInt16(privilege)==0) {
					if(CurrentUser.GroupId==1)				// admin has privilege
						return true;
					else
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// potrzebne do autonumerowania - wstawia pusty wiersz ze stanem allocated i zwraca jego id
		/// </summary>
		public long AllocateNewRow() 
		{
			MySqlCommand c=Command("INSERT INTO "+TableName+" ("+RowStatusName+") VALUES (@status)");
			c.Parameters.AddWithValue("@status", (short)SQLRowStatus.allocated);
			c.ExecuteNonQuery();
			return c.LastInsertedId;
		}
		/// <summary>
		/// potrzebne jeszez do nowego wiersza a raczej autonumberingu zeby anulowac
		/// </summary>
		public void CancelAllocateRow(long id) {
			string sql = "DELETE FROM "+TableName+" WHERE ";
			sql+=IDFieldName+"="+id;
			GetObject("CancelAllocateRow", sql);
		}

		public bool AllocateView(long id) {
			string query1 = "SELECT "+RowStatusName+" FROM "+TableName+" WHERE "+
				IDFieldName+"="+id.ToString(),
				query2 = "UPDATE "+TableName+" SET "+RowStatusName+"=";
			short status = Convert.ToInt16(GetObject("Get status for alloc",query1));
			if(status==(short)SQLRowStatus.free || status>=(short)SQLRowStatus.viewed) {
				if(status==(short)SQLRowStatus.free)
					status=(short)SQLRowStatus.viewed;
				else			
				   status++;
				query2+=status.ToString()+" WHERE "+IDFieldName+"="+id.ToString();
				GetObject("Set status for alloc",query2);
				return true;
			}
			else {
				return false;
			}
		}

		public void FreeView(long id) {
			string query1 = "SELECT "+RowStatusName+" FROM "+TableName+" WHERE "+
				IDFieldName+"="+id.ToString(),
				query2 = "UPDATE "+TableName+" SET "+RowStatusName+"=";
			int status = Convert.ToInt16(GetObject("Get status for free",query1));
			if(status>=(int)SQLRowStatus.viewed) {
				
				if(status==(short)SQLRowStatus.viewed)
					status=(short)SQLRowStatus.free;
				else			
					status--;
				query2+=status.ToString()+" WHERE "+IDFieldName+"="+id.ToString();
				GetObject("Set status for free",query2);
			} 
			else {
				MessageBox.Show("Connection:FreeView:error - row already fried");
			}
		}

		public void FreeRow(long id) {
			string query = "UPDATE "+TableName+" SET "+RowStatusName+"=";
			query+=((short)SQLRowStatus.free).ToString()+" WHERE "+IDFieldName+"="+id.ToString();
			GetObject("Set free status",query);
		}

		public bool AllocModify(long id) {
			string query1 = "SELECT "+RowStatusName+" FROM "+TableName+" WHERE "+
				IDFieldName+"="+id.ToString(),
				query2 = "UPDATE "+TableName+" SET "+RowStatusName+"=";
			short status = Convert.ToInt16(GetObject("Get status for modify",query1));
			if(status==(short)SQLRowStatus.free) {
				query2+=((short)SQLRowStatus.edited).ToString()+" WHERE "+IDFieldName+"="+id.ToString();
				GetObject("Set status for modify",query2);
				return true;
			}
			else {
				return false;
			}
		}

		private string MyString(object ob) {
			string dat;

			switch(ob.GetType().ToString()) {
				case "System.Decimal": dat=((decimal)ob).ToString(new CultureInfo("en-US")); break;
				case "System.Double": dat=((double)ob).ToString(new CultureInfo("en-US")); break;
				case "System.Single": dat=((float)ob).ToString(new CultureInfo("en-US")); break;
				case "float": dat=((float)ob).ToString(new CultureInfo("en-US")); break;
				case "System.DateTime": dat=((DateTime)ob).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
				default: dat=ob.ToString();	break;
			}
			string result = "'";
			//чистка от возможных кавычек
			for(int i=0; i<dat.Length; i++) {
				if(dat[i]=='\\' || dat[i]=='\'' || dat[i]=='"')
					result+="\\";
				result+=dat[i];
			}
			return result+"'";
		}

		public void InsertRow(object[] data) {
			string sql="INSERT INTO "+TableName;
			sql+=" ("+RowStatusName;

			// fill
			string fill="";
			for(int j=0; j<Columns.Count; j++) {
				if(data[j]!=null && Columns[j].Table==TableName) {
					string column = Columns[j].Name;
					if(column==IDFieldName || column==TableName+"."+IDFieldName ||
						column==DateStampField || column==RowStatusName)
						continue;
					sql+=", "+column;
					fill+=", "+MyString(data[j]);
				  }
			}

			sql+=") VALUES ("+((int)SQLRowStatus.free).ToString()+fill+")";

			GetObject("insert",sql);
		}

		public void UpdateRow(object[] data) {
			string sql="UPDATE "+TableName;
			sql+=" SET "+RowStatusName+"="+((int)SQLRowStatus.free).ToString();

			for(int j=0; j<Columns.Count; j++) {
				if(Columns[j].Table==TableName) {
					string column = Columns[j].Name;
					if(column==IDFieldName || column==TableName+"."+IDFieldName ||
						column==DateStampField || column==RowStatusName)
						continue;
					sql+=", "+column+"=";
					if(data[j]!=null)
						sql+=MyString(data[j]);
					else
						sql+="null";
				}
			}
			sql+=" WHERE "+IDFieldName+"="+data[0];
			GetObject("update",sql);
		}
		public bool CanDelete() {
			return GetPrivilege(PrivilegeDelete);
		}
		public void DeleteRow(long id) {
			string query = "UPDATE "+TableName+" SET "+RowStatusName+"=";
			query+=((int)SQLRowStatus.deleted).ToString()+" WHERE "+IDFieldName+"="+id.ToString();
			GetObject("Set status to deleted",query);
		}

		public void Synchronize(object sender, EventArgs arg) {
			if(SyncBase!=null)
				SyncBase.Stop();
			if(UpdateString==null)
				UpdateString="SELECT ChangeDate FROM changedate WHERE TableName='"+TableName+"'";
			DateTime DBlastupdate;
			Object lu = GetObject("CheckForUpdate",UpdateString);
			if(lu!=null && lu.GetType().ToString()=="System.DateTime")
				DBlastupdate=(DateTime)lu;
			else {
				if(SyncBase!=null)
					SyncBase.Start();
				return;
			}
			
			if(UpdateTime<=DBlastupdate) {
				SourceChange(this,new EventArgs());
				 UpdateTime=Convert.ToDateTime(GetObject("GetNow", "SELECT NOW()"));
					
			}
			if(UpdateBase!=null)
				UpdateBase(this,new EventArgs());
			if(SyncBase!=null)
				SyncBase.Start();
		}

		public void SetSyncTimer(int Interval) {
			if(Convert.ToInt32(GetObject("Look for TableStamp",
					"SELECT COUNT(*) FROM changedate WHERE TableName='"+TableName+"'"))==0
			) {
				GetObject("Create ChangeDate",
					"INSERT INTO changedate (TableName, ChangeDate) "+
						"VALUES ('"+TableName+"', NOW())");
			}

			UpdateString="SELECT ChangeDate FROM changedate WHERE TableName='"+TableName+"'";
			DisposeAll();
			SyncBase=new Timer();
			SyncBase.Interval=Interval;
			SyncBase.Tick+=new EventHandler(Synchronize);
			SyncBase.Enabled=true;
			SyncBase.Start();
		}

		public enum SQLRowStatus {
			history=-1, free=0, allocated=1, deleted=2, edited=3,viewed=4
		};
	}
}
