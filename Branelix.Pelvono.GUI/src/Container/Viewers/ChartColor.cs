/*
 * Holds a chart color with its index and display name; the color is built fully opaque from the
 * given red, green and blue bytes.
 */
#region Using directives.
using System.Drawing;
using System.Windows.Forms;
#endregion


namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Цвет графика
	/// </summary>
	public class ChartColor
	{
		public string  MName;
		public Color   MColor;
		public int     MIndex;

		public ChartColor(int index, byte r, byte g, byte b, string name)
		{
			MIndex = index;
			MColor = Color.FromArgb(r, g, b);
			MName = name;
		}
	}
}
