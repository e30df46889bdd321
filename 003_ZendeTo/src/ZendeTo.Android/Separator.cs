/*
 * A white BoxView with a requested height and width of one unit and no margin.
 */
using Xamarin.Forms;
namespace ZendeTo
{
	class Separator : BoxView
	{		
		public Separator() { 
			HeightRequest = 1;
			WidthRequest = 1;
			BackgroundColor = Color.White;
			Color = Color.White;
			Margin = new Thickness(0);
		}
	}
}
