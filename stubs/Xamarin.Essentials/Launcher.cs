// Stand-in for Xamarin.Essentials.Launcher on a machine without a phone: nothing can be opened,
// so each address asked for is recorded in Opened for whoever drives the app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            lock (Opened) Opened.Add(uri);
            return Task.CompletedTask;
        }
    }
}
