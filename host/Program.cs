// Runs CMSMobile on the stand-in phone from a terminal: the phone's part and no more. Each alert
// is printed and answered from standard input (y presses the accept button, anything else
// cancels); the program ends when the app closes itself, or when the input ends.
// Usage: dotnet run --project host [data folder]
using System;
using System.IO;
using System.Threading.Tasks;
using CMSMobile;
using CMSMobile.Helpers.Tools;
using StandIn;
using Xamarin.Forms;

var dataFolder = args.Length > 0
    ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CMSMobile");

using var phone = new Phone(dataFolder);

// What the platform hands in.
Globals.Instance.Tools = phone.Tools;
DependencyService.RegisterSingleton<IPermissionHelper>(phone.Permissions);

var inputEnded = new TaskCompletionSource();
phone.Answerer = alert =>
{
    Console.WriteLine($"[{alert.Title}] {alert.Message}");
    Console.Write(alert.Accept == null ? $"({alert.Cancel}) " : $"({alert.Accept}: y, {alert.Cancel}: n) ");
    var line = Console.ReadLine();
    if (line == null) inputEnded.TrySetResult();
    if (Console.IsInputRedirected) Console.WriteLine(line);
    return line != null && line.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
};
phone.MainThread.UnhandledException += e => Console.Error.WriteLine(e);

phone.Start(() => new App());

Task.WaitAny(phone.Tools.Closed, inputEnded.Task);
