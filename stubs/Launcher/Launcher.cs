// Stand-in for the phone's part at start: as Android's launcher does, it starts the app's launcher
// activity (the one marked MainLauncher), with the link it is given as the launch intent's data.
// What the phone shows is printed. It runs until its standard input closes.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

public static class Launcher
{
    public static int Main(string[] args)
    {
        Launch(args.FirstOrDefault());
        while (Console.In.ReadLine() != null)
        {
        }
        return 0;
    }

    public static Activity Launch(string link = null)
    {
        Type launcher = typeof(poll.Droid.MainActivity).Assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var intent = new Intent(null, launcher)
        {
            Action = link == null ? Intent.ActionMain : Intent.ActionView,
            Data = link == null ? null : Android.Net.Uri.Parse(link)
        };
        return new Instrumentation().StartActivitySync(intent);
    }
}
