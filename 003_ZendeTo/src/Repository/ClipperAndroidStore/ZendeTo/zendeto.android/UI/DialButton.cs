/*
 * Builds a bordered, bold, rounded button whose height and font size scale through
 * DeviceDependent, then colours it from the shared CustomStyle.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	public class DialButton : Button
	{
		public static DialButtonStyle CustomStyle = DialButtonStyle.Custom;
		public DialButton()
		{
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			BorderWidth = 1;
			HeightRequest = DeviceDependent.proportionalHeight(80);
			FontSize = DeviceDependent.FontSize(30);
            FontAttributes = FontAttributes.Bold;
			CornerRadius = 10;
			BackgroundColor = Color.Transparent;

			// CustomStyle is read only here, so changing it affects only buttons created later;
			// only Custom keeps a transparent background, while ClipperHeader and any other value
			// get a white fill.
			switch (CustomStyle)
			{
				case DialButtonStyle.Custom:
					TextColor = Color.Black;
					BorderColor = Color.Black;
					BackgroundColor = Color.Transparent;
					break;
				
				case DialButtonStyle.ClipperHeader:
				default:
					TextColor = Color.Black;
					BorderColor = Color.White;
					BackgroundColor = Color.White;
					break;
			}
		}
	}
}
