/*
 * Holds a list item's selection state and raises property-change notifications so a bound cell
 * repaints. Setting IsSelected goes through SetIsSelected, which stores the flag, announces it,
 * then sets SelectedColor, which announces itself too. Subclasses override InitFromJson and ToJson
 * for their own data; the base versions do nothing and write an empty object.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// Base of the items shown in the app's selectable lists: a cell binds SelectedColor to show the choice.
    /// </summary>
    public class VFListViewItem : INotifyPropertyChanged
    {
        public static Color SelectionColor = Color.FromRgb(0, 150, 255);

        public event PropertyChangedEventHandler PropertyChanged;

        public VFListViewItem()
        {
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Color _SelectedColor = Color.Transparent;
        public Color SelectedColor
        {
            get
            {
                return _SelectedColor;
            }
            set
            {
                _SelectedColor = value;
                OnPropertyChanged("SelectedColor");
            }
        }

        private bool _IsSelected = false;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                SetIsSelected(value);
            }
        }

        public void SetIsSelected(bool selected)
        {
            // An unchanged value returns early, so selecting an already selected item raises no
            // notifications at all.
            if (_IsSelected == selected)
                return;
            _IsSelected = selected;
            OnPropertyChanged("IsSelected");
            SelectedColor = selected ? SelectionColor : Color.Transparent;
        }

        public virtual void InitFromJson(JsonObj json)
        {
        }

        public virtual string ToJson()
        {
            return "{}";
        }
    }
}
