// The phone's part of the program: the device folder, the launch Intent with the chosen app,
// Android's lifecycle calls on the app's MainActivity, then the screen reading commands.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Platform.Phone.AppName = args.Length > 0 ? args[0] : "customer";
            Platform.MainThread.Install();
            Platform.Launcher.Launch(typeof(ZendeTo.Droid.MainActivity), Platform.Phone.AppName);
            Platform.Screen.Run(Console.In, Console.Out);
        }
    }
}
