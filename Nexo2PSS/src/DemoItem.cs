/*
 * Read-only pairing of a NIP string with a date, both fixed by the constructor.
 */
using System;

namespace Nexo2PSS
{
	public class DemoItem
	{
		private String m_strNIP;
		private DateTime m_dtDemoDate;
		
		public DemoItem(String A_strNIP, DateTime A_dtDemoDate)
		{
			m_strNIP = A_strNIP;
			m_dtDemoDate = A_dtDemoDate;
		}
		
		public String NIP
		{
			get { return m_strNIP; }
		}
		
		public DateTime DemoDate
		{
			get { return m_dtDemoDate; }
		}
	}
}
