/*
 * Holds a single shared integer constant, the menu padding, for app code.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class Constants
	{
		public const int MenuPadding = 20;
	}
}
