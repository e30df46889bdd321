/*
 * Builds a page for one admin alert whose content is a full-size stack: the inherited nav stack
 * above an empty content stack.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class AdminAlertDetailPage : CustomContentDetailPage
	{
		AdminAlert Alert;

		public AdminAlertDetailPage (AdminAlert alert)
		{
			Alert = alert;

			StackLayout contentStack = new StackLayout ();

			StackLayout stack = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					GetNavStack (),
					contentStack
				}
			};

			Content = stack;

		}
	}
}
