/*
 * Declares a contract for showing a text badge, with background and text colors, on a page's
 * toolbar item.
 */
namespace soldeRo
{
	public interface IToolbarItemBadgeService
	{
		void SetBadge(Xamarin.Forms.Page page, Xamarin.Forms.ToolbarItem item, string value, Xamarin.Forms.Color backgroundColor, Xamarin.Forms.Color textColor);
	}

}
