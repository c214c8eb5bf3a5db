// Stand-in for the host's shared library: plug-in start, logging, settings, caches and small helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Finkit.ManicTime.Shared.Time;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
        void RegisterInstance<T>();
    }

    public class PluginContext(string spec, string contentDir)
    {
        public string Spec { get; } = spec;
        public string ContentDir { get; } = contentDir;
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception ex) => Console.Error.WriteLine($"error: {Describe(ex)}");

        public static string Describe(Exception ex) => $"{ex.GetType().Name}: {ex.Message.Split('\n')[0].Trim()}";
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static JsonSerializerSettings Default { get; } = new JsonSerializerSettings();
    }
}

namespace Finkit.ManicTime.Shared
{
    public class LruCache<TKey, TValue>(int? capacity, TimeSpan? lifetime)
    {
        readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Added)>> entries = new();
        readonly LinkedList<(TKey Key, TValue Value, DateTime Added)> order = new();

        public TValue this[TKey key]
        {
            set
            {
                lock (entries)
                {
                    Remove(key);
                    entries[key] = order.AddFirst((key, value, DateTime.UtcNow));
                    if (capacity != null && order.Count > capacity)
                        Remove(order.Last!.Value.Key);
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null)
                return default;
            lock (entries)
            {
                if (!entries.TryGetValue(key, out var node))
                    return default;
                if (lifetime != null && DateTime.UtcNow - node.Value.Added > lifetime)
                {
                    Remove(key);
                    return default;
                }
                order.Remove(node);
                order.AddFirst(node);
                return node.Value.Value;
            }
        }

        void Remove(TKey key)
        {
            if (entries.Remove(key, out var node))
                order.Remove(node);
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }

    public static class UrlHelper
    {
        public static Uri ExtractUrl(string text)
        {
            var match = Regex.Match(text ?? "", @"[a-zA-Z][a-zA-Z0-9+.-]*://\S+");
            return match.Success && Uri.TryCreate(match.Value, UriKind.Absolute, out var uri) ? uri : null;
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;
    }

    public static class RandomColorGenerator
    {
        public static int GetRandomColor(string text)
        {
            var hash = 17;
            foreach (var character in text ?? "")
                hash = hash * 31 + character;
            var random = new Random(hash);
            return ColorHelper.RgbValuesToColor(random.Next(256), random.Next(256), random.Next(256));
        }
    }

    public static class DateTimeHelper
    {
        public const string OutlookFilteringDateFormat = "MM/dd/yyyy hh:mm tt";
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset value) => value.ToString("o");
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    public readonly struct DayStartShift(TimeSpan timeOfDay)
    {
        public readonly TimeSpan timeOfDay = timeOfDay;

        public static implicit operator TimeSpan(DayStartShift shift) => shift.timeOfDay;
    }

    public static class TimeHelper
    {
        public static DateTime ConvertLocalToDb(DateTime localTime) => localTime;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    // Days are counted from 0001-01-01; a shifted day starts at its date plus the day start shift.
    public static class DayStartShiftExtensions
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) => DateTime.MinValue.AddDays(day) + dayStartShift;

        public static int AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).FromUnshiftedDateTime();

        public static int FromUnshiftedDateTime(this DateTime time) => (int)(time.Date - DateTime.MinValue).TotalDays;

        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        public DayStartShift DayStartShift { get; set; }

        public bool IsPluginDebuggingEnabled { get; set; }

        public GlobalAppSettings GetSnapshot(string name = null, bool refresh = false) => this;

        public DayStartShift GetDayStartShift() => DayStartShift;
    }
}
