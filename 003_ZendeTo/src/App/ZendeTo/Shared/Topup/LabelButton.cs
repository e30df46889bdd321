using System.Windows.Input;
using Xamarin.Forms;

namespace ZendeTo
{
    /// <summary>
    /// A label that acts as a button: a tap runs its Command while it is enabled.
    /// </summary>
    public class LabelButton : Label
    {
        public ICommand Command { get; set; }

        public LabelButton()
        {
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalTextAlignment = TextAlignment.Center;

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
