/*
 * Shared grid declarations: list modes, a contract for controls exchanging a typed value with
 * editable and visible flags, and two event delegate shapes.
 */
using System;
using System.Windows.Forms;

namespace Dalrilin {
	public enum ListStateEnum {
		View, Choose, Add, Edit
	}

	// data expose
	public interface DataExpose	{
		object GetValue(Type ValueType);
		void SetValue(object data, Type ValueType);
		bool Editable { get;set; }
		bool Visible { get;set; }
	}

	public delegate void OpFunction(object sender, EventArgs e);
	public delegate void DataGridDisableCellHandler(object sender, DataGridDisableCellEventArgs e);
}
