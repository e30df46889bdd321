using System.Windows.Input;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// An image that acts as a button: a tap runs its Command while it is enabled.
    /// </summary>
    public class VFImageButton : Image
    {
        private string _Image = "";

        public ICommand Command { get; set; }

        /// <summary>File name of the image shown.</summary>
        public string Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
                Source = value;
            }
        }

        public VFImageButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                if (IsEnabled && Command != null && Command.CanExecute(null))
                {
                    Command.Execute(null);
                }
            };
            GestureRecognizers.Add(tap);
        }
    }
}
