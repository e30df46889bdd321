#region Using Directives

using System;

using Xamarin.Forms;

#endregion


namespace ZendeTo.Android
{
    public class KeyboardNotifications : IKeyboardNotifications
    {
        public KeyboardNotifications()
        {
        }


        public event EventHandler KeyboardShowing;





        public void StartListening()
        {
        }



        public void StopListening()
        {
        }
    }
}
