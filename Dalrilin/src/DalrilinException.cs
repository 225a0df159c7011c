/*
 * An exception that, as soon as it is created, appends a diagnostic report to ListaBledow.txt in
 * the current directory and then shows the internal message and stack trace in a message box. Both
 * constructors hand the message to the base class before calling Write, so Message is already set
 * when the report is written.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Dalrilin {
	public class DalrilinException :ApplicationException {
		/// <summary>
		/// standardowe przerwanie programu
		/// </summary>
		/// <param name="FunMsg">wewnętrzny opis błędu</param>
		public DalrilinException(string FunMsg) :base(FunMsg) {
			Write(FunMsg);
		}

		/// <summary>
		/// przerwanie programu z zapisem na dysk
		/// </summary>
		/// <param name="end">flaga wyłączenia programu</param>
		/// <param name="FunMsg">wew opis błędu</param>
		public DalrilinException(bool end, string FunMsg) :base(FunMsg) {
			Write(FunMsg);
			if(end) {
				// Exit runs inside the constructor after the report and dialog, so with end set
				// the exception never reaches a throw or catch and the process ends with code 20.
				Environment.Exit(20);
			}
		}
		private void Write(string FunMsg) {
			//wejsciowe dane
			long timetick = Environment.TickCount/1000;
			long hour = timetick/3600;
			timetick-=hour*3600;
			long min = timetick/60;
			timetick-=min*60;

			using(StreamWriter SW=File.AppendText(Environment.CurrentDirectory+"\\ListaBledow.txt")) {
				SW.BaseStream.Seek(0,SeekOrigin.End);
			
				SW.WriteLine("=======================================================================================");
				SW.WriteLine("");
				SW.WriteLine("Moment wystąpienia: "+DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToLongTimeString());
				SW.WriteLine("Wywołanie programu: "+Environment.CommandLine);
				SW.WriteLine("Ilość pamięci zajętej przez program: "+(Environment.WorkingSet/1024).ToString()+"kb");
				// Environment.Version is the version of the common language runtime, not of this
				// assembly.
				SW.WriteLine("Wersja programu: "+Environment.Version.ToString());
				// A null path makes GetFileVersion look in the current directory.
				SW.WriteLine("Wersja biblioteki: "+GetFileVersion(null,"DalrilinGrid.dll"));
				SW.WriteLine("Na systemie: "+Environment.OSVersion.ToString());
				SW.WriteLine("Pracującym: "+hour.ToString()+":"+min.ToString()+":"+timetick.ToString());
				SW.WriteLine("Dla użytkownika: "+Environment.MachineName+"\\\\"+Environment.UserName);
			
				SW.WriteLine("");
				SW.WriteLine("Opis błędu systemowego: "+this.Message);
				SW.WriteLine("Wewnętrzny opis błędu:");
				SW.WriteLine("\t"+FunMsg);
				SW.WriteLine("Stos wywołań funkcji:");
				SW.WriteLine(Environment.StackTrace);

				SW.WriteLine("");
				SW.WriteLine("W sprawie błędu proszę skontaktować się z firmą Dalrilin Systems");
				SW.WriteLine("=======================================================================================");
				SW.WriteLine("");
				SW.WriteLine("");
			}

			MessageBox.Show("Wewnętrzny opis błędu:\n\r\t"+FunMsg+"\n\r"+
				"Stos wywołań funkcji:\n\r"+Environment.StackTrace);
		}
		/// <summary>
		/// Returns a text message instead of throwing when the file is missing, so a failure here
		/// cannot break the report.
		/// </summary>
		string GetFileVersion(string path, string file) {
			string path_file;
			if(path!=null)
				path_file=path+"\\"+file;
			else
				path_file=Environment.CurrentDirectory+"\\"+file;
			if(File.Exists(path_file)) {
				System.Diagnostics.FileVersionInfo FileVersionInfo=
					System.Diagnostics.FileVersionInfo.GetVersionInfo(path_file);
				if(FileVersionInfo!=null)
					return FileVersionInfo.FileVersion.ToString();
				else
					return "Cannot get version of file "+path_file;
			}
			else
				return "Cannot find file: "+path_file;
		}
	}
}
