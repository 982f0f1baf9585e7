// Does what Android does for the app: starts the [Application] class, then the launcher activity,
// and feeds it one step a line from standard input, printing the screen text after each.
// Steps: screen | tap ID | type ID TEXT | item ID N | menu ID | back | wait SECONDS | pick FILE |
// button positive|negative.  Usage: dotnet run --project example/Host -- --data DIR
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Host;

var at = Array.IndexOf(args, "--data");
var data = at >= 0 && at + 1 < args.Length ? args[at + 1] : Path.Combine(Path.GetTempPath(), "conference-data");
var types = Assembly.Load("Conference").GetTypes();
var application = types.SingleOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
if (application == null)
{
    Console.WriteLine("(the app has no [Application] class in the build yet)");
    return 1;
}
var launcher = types.SingleOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
if (launcher == null)
    Console.WriteLine("(the app has no [Activity(MainLauncher = true)] activity yet)");

Device.Start(application, launcher, data);
Device.Settle();
Console.Write(Device.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
        continue;
    Console.WriteLine("> " + line.Trim());
    var error = Device.Step(line);
    if (error != null)
        Console.WriteLine("! " + error);
    Device.Settle();
    Console.Write(Device.Screen());
}
return 0;
