/*
 * Extends a menu item with a read-only string Id, set once at construction alongside its display
 * text.
 */
using System.Windows.Forms;


namespace Branelix.Pelvono.GUI.Container.Viewers
{
	internal class MenuItemWid : MenuItem
	{
		/// <summary>
		/// Идентификатор пункта меню.
		/// </summary>
		public readonly string Id;

		#region Конструктор

		public MenuItemWid(string text, string id) : base(text)
		{
			Id = id;
		}
		#endregion
	}
}
