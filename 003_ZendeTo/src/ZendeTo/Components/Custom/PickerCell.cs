/*
 * A table cell that shows a label and, to its right, a picker view that can be replaced. Setting
 * Picker removes the previous view before adding the new one, so the row holds at most one. The
 * new view is stretched to fill the remaining width.
 */
using Xamarin.Forms;

namespace ZendeTo
{
	class PickerCell : ViewCell
	{
		Label _label { get; set; }

		View _picker { get; set; }

		StackLayout _layout { get; set; }

		internal string Label
		{
			get { return _label.Text; }
			set { _label.Text = value; }
		}

		internal View Picker
		{
			set 
			{ 
				// Without this removal, each assignment would add another picker to the row.
				if (_picker != null) _layout.Children.Remove (_picker);
				_picker = value; 
				_picker.HorizontalOptions = LayoutOptions.FillAndExpand;
				_layout.Children.Add (_picker);
			}
		}

		internal PickerCell ()
		{
			_label = new Label {
				VerticalOptions = LayoutOptions.Center,
				FontSize = 15,
			};

			_layout = new StackLayout { 
				Orientation = StackOrientation.Horizontal, 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (20, 5),
				Children = { _label }
			};

			View = _layout;
		}
	}
}
