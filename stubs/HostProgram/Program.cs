// Stand-in for the host program: `track` and `timeline`, as the usage line says.
using System;
using System.Globalization;
using System.Linq;
using HostProgram;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var host = new PluginHost();

if (args.Length == 1 && args[0] == "track")
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var fields = line.Split('\t');
        var application = new ApplicationInfo
        {
            ProcessName = fields[0],
            ProcessId = fields.Length > 1 && int.TryParse(fields[1], out var id) ? id : null,
            WindowTitle = fields.Length > 2 ? fields[2] : ""
        };
        foreach (var answer in host.Track(application))
            Console.WriteLine(answer);
    }
    return 0;
}

if (args.Length >= 4 && args[0] == "timeline" && host.Registry.SourceTypes.ContainsKey(args[1]))
{
    var timeline = host.CreateTimeline(args[1], args.Skip(4));
    foreach (var line in host.RunTimeline(timeline, ParseDay(args[2]), ParseDay(args[3])))
        Console.WriteLine(line);
    return 0;
}

Console.Error.WriteLine("usage: HostProgram track | timeline <source type> <first day> <last day> [name=value ...]   (days as yyyy-MM-dd)");
Console.Error.WriteLine("source types: " + string.Join(", ", host.Registry.SourceTypes.Keys));
return 2;

static DateTime ParseDay(string text) => DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
