/*
 * Registers this class with the Xamarin.Forms dependency service as the Android implementation of
 * IKeyboardNotifications, which exposes a KeyboardShowing event plus start and stop listening
 * calls.
 */
#region Using Directives

using System;

using Xamarin.Forms;

#endregion


[assembly: Xamarin.Forms.Dependency(typeof(ZendeTo.Droid.KeyboardNotifications))]

namespace ZendeTo.Droid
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
