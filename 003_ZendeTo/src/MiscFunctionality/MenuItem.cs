using System.Collections.Generic;
using Xamarin.Forms;

namespace ZendeTo
{
	/// <summary>
	/// This file adds functionality for all menu drop down items
	/// </summary>
	public class MenuItem
	{
		static List<MenuItem> All = new List<MenuItem>();
		View element;
		int group;

		public MenuItem(View v,	int ig)	{
			element = v;
			group = ig;
		}

		public static void AddItem(View visual, int ig) {
			All.Add(new MenuItem(visual,ig));
		}

		public static void ShowGroup(int ig)
		{
			foreach (MenuItem i in All) {
				if (i.group == ig) {
					i.element.IsVisible = true;
				} else {
					i.element.IsVisible = false;
				}
			}
		}
	}
}
