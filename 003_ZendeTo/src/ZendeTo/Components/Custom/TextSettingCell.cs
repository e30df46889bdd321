/*
 * A table cell that shows a caption on the left and a value on the right. The caption label
 * expands to fill the row, which pushes the value label to the right end. Label and Value read and
 * write the two labels' text directly.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	class TextSettingCell : ViewCell
	{
		Label _label { get; set; }

		Label _valueLabel { get; set; }

		StackLayout _layout { get; set; }

		internal string Label
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		internal string Value
		{
			get { return _valueLabel.Text; }
			set { _valueLabel.Text = value; }
		}

		internal TextSettingCell ()
		{
			_label = new Label {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 15,
			};

			_valueLabel = new Label {
				VerticalOptions = LayoutOptions.Center,
				FontSize = 15,
			};

			_layout = new StackLayout { 
				Orientation = StackOrientation.Horizontal, 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (15, 15),
				Children = { _label, _valueLabel }
			};

			View = _layout;
		}
	}
}
