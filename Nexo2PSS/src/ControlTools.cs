/*
 * Static handlers for TextBox Enter, KeyPress and Leave events that filter keystrokes and clear
 * unparsable text, plus a separator-stripping helper; each handler casts sender to TextBox.
 */
using System;
using System.Windows.Forms;

namespace Nexo2PSS
{
	public class ControlTools
	{
		public static void TextBox_Enter(object sender, EventArgs e)
		{
			((TextBox)sender).Select(0, ((TextBox)sender).Text.Length);
		}
		
		/// <summary>
		/// Blocks only the four listed characters and lets every other key through.
		/// </summary>
		public static void TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			switch (e.KeyChar)
			{
				case '[':
				case '%':
				case '\'':
				case ';':
					e.Handled = true;
					break;
				default:
					e.Handled = false;
					break;
			}
		}
		
		public static void Long_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Backspace passes so digits can be deleted; every other non-digit key, including
			// minus, is blocked.
			if (e.KeyChar == (char)Keys.Back)
			{
				e.Handled = false;
			}
			else
			{
				if ((e.KeyChar < '0') || (e.KeyChar > '9'))
				{
					e.Handled = true;
				}
				else
				{
					e.Handled = false;
				}
			}
		}

		public static void Long_Leave(object sender, EventArgs e)
		{
			string sValue = ((TextBox)sender).Text;
			int iNr = 0;

			sValue = sValue.Trim();
			
			// Blank text stays empty; text int.TryParse rejects, such as "12a" or a value beyond
			// int range, is cleared.
			if ((sValue.Length > 0) && (!int.TryParse(sValue, out iNr)))
			{
				sValue = "";
			}
			
			((TextBox)sender).Text = sValue;
		}
		
		public static void Double_Leave(object sender, EventArgs e)
		{
			string sValue = ((TextBox)sender).Text;
			double dNr = 0;

			sValue = sValue.Trim();
			
			if ((sValue.Length > 0) && (!double.TryParse(sValue, out dNr)))
			{
				sValue = "";
			}
			
			((TextBox)sender).Text = sValue;
		}

		public static void Double_KeyPress(object sender, KeyPressEventArgs e)
		{
			string sValue = ((TextBox)sender).Text.Trim();
			double dNr = 0;			

			switch (e.KeyChar)
			{
				// Either separator key becomes a comma, accepted only while the text has no comma
				// and is empty or parses as a double; with "12" typed, '.' is replaced by ','.
				case '.':
				case ',':
					if (sValue.IndexOf(',') < 0)
					{
						if ((sValue.Length  > 0) && (!Double.TryParse(sValue, out dNr)))
						{
							e.Handled = true;
						}
						else
						{
							e.KeyChar = ',';
							e.Handled = false;
						}
					}
					else
					{
						e.Handled = true;
					}
					break;
				default:
					if (e.KeyChar == (char)Keys.Back)
					{
						e.Handled = false;
					}
					else
					{
						if ((e.KeyChar < '0') || (e.KeyChar > '9'))
						{
							e.Handled = true;
						}
						else
						{
							e.Handled = false;
						}
					}
					break;
			}
		}
		
		public static string TrimAll(string tekst)
		{
			string wynik;
			wynik = "";
			for (int i = 0; i < tekst.Length; i++)
			{
				// Char.IsSeparator drops space, line and paragraph separators such as a
				// non-breaking space, but keeps tabs and newlines.
				if (!Char.IsSeparator(tekst, i))
				{
					wynik += tekst[i].ToString();
				}
			}
			return wynik;
		}
	}
}
