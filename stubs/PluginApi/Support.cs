/*
 * Stand-in for the host SDK's helpers that the plugin calls: tracing to standard error, the thread
 * pool invoker, event and string helpers, case-insensitive dictionaries, embedded resources of the
 * plugin assembly, and the host's "[host] ..." output line.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public static class Tracer
    {
        public static void Trace(String message) => Write("trace", message);

        public static void Verbose(String message) => Write("verbose", message);

        public static void Warning(String message) => Write("warning", message);

        public static void Error(Exception ex, String message = null) => Write("error", $"{message} {ex}");

        public static void ThrowIfNull(Object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
        }

        public static void ThrowIf(Boolean condition)
        {
            if (condition)
            {
                throw new InvalidOperationException("Condition failed");
            }
        }

        private static void Write(String level, String message) => Console.Error.WriteLine($"{level}: {message}");
    }

    public static class Helpers
    {
        private static Int32 pending;
        private static Int64 finished;

        /// <summary>
        /// Host side: handlers queued by BeginInvoke and not finished yet, and all ever finished.
        /// </summary>
        public static Int32 Pending => Volatile.Read(ref pending);

        public static Int64 Finished => Interlocked.Read(ref finished);

        public static void Sleep(Int32 milliseconds) => Thread.Sleep(milliseconds);

        public static Int32 MinMax(Int32 value, Int32 min, Int32 max) => Math.Max(min, Math.Min(max, value));

        public static void BeginInvoke<T>(EventHandler<T> handler, Object sender, T e)
        {
            Interlocked.Increment(ref pending);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    handler(sender, e);
                }
                catch (Exception ex)
                {
                    Tracer.Error(ex, "BeginInvoke handler failed");
                }
                finally
                {
                    Interlocked.Increment(ref finished);
                    Interlocked.Decrement(ref pending);
                }
            });
        }

        /// <summary>
        /// Hands the URI or file to explorer.exe, as Windows' shell would.
        /// </summary>
        public static void StartProcess(String fileName)
        {
            try
            {
                Process.Start("explorer.exe", fileName)?.WaitForExit();
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"StartProcess({fileName}) failed");
            }
        }
    }

    public static class EventHelpers
    {
        public static void AddWithLock<T>(ref EventHandler<T> field, EventHandler<T> value)
        {
            lock (typeof(EventHelpers))
            {
                field += value;
            }
        }

        public static void RemoveWithLock<T>(ref EventHandler<T> field, EventHandler<T> value)
        {
            lock (typeof(EventHelpers))
            {
                field -= value;
            }
        }
    }

    public static class StringExtensions
    {
        public static readonly StringComparer StringComparerNoCase = StringComparer.OrdinalIgnoreCase;

        public static Boolean IsNullOrEmpty(this String value) => String.IsNullOrEmpty(value);

        public static Boolean EqualsNoCase(this String value, String other) => String.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Splits one CSV line; a field in double quotes may hold the separator, and "" is a quote.
        /// </summary>
        public static String[] SplitCsv(this String line, Char separator)
        {
            var fields = new List<String>();
            var field = new System.Text.StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append(c);
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == separator && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }

            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }

    public class DictionaryNoCase<T> : Dictionary<String, T>
    {
        public DictionaryNoCase() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public class ConcurrentDictionaryNoCase<T> : ConcurrentDictionary<String, T>
    {
        public ConcurrentDictionaryNoCase() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Like TryGetValue, but a null key finds nothing instead of throwing.
        /// </summary>
        public static Boolean TryGetValueSafe<T>(this IDictionary<String, T> dictionary, String key, out T value)
        {
            value = default;
            return key != null && dictionary.TryGetValue(key, out value);
        }

        public static void Swap<T>(this IList<T> list, Int32 index1, Int32 index2) => (list[index1], list[index2]) = (list[index2], list[index1]);

        public static BitmapImage ToImage(this Byte[] data) => BitmapImage.FromArray(data);
    }

    /// <summary>
    /// Reads the manifest resources of the assembly that calls it (the plugin's). A name is found
    /// whole, or as the last part of a resource name, with or without its extension.
    /// </summary>
    public static class EmbeddedResources
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String FindFile(String fileName) => Find(Assembly.GetCallingAssembly(), fileName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ReadTextFile(String fileName)
        {
            using var reader = new StreamReader(Open(Assembly.GetCallingAssembly(), fileName));
            return reader.ReadToEnd();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] ReadBinaryFile(String fileName) => Read(Assembly.GetCallingAssembly(), fileName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage ReadImage(String fileName) => BitmapImage.FromArray(Read(Assembly.GetCallingAssembly(), fileName));

        private static String Find(Assembly assembly, String fileName) => assembly.GetManifestResourceNames().FirstOrDefault(name =>
            name == fileName || name.EndsWith("." + fileName) || Path.GetFileNameWithoutExtension(name).EndsWith("." + fileName));

        private static Stream Open(Assembly assembly, String fileName)
            => assembly.GetManifestResourceStream(Find(assembly, fileName) ?? throw new FileNotFoundException(fileName));

        private static Byte[] Read(Assembly assembly, String fileName)
        {
            using var stream = new MemoryStream();
            Open(assembly, fileName).CopyTo(stream);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Host side: the line the host shows when an action tells it something changed.
    /// </summary>
    public static class HostOutput
    {
        public static void Print(String line) => Console.WriteLine("[host] " + line);

        public static String Join(IEnumerable<String> names) => names == null ? "(none)" : String.Join(", ", names.Select(n => n ?? "-"));
    }
}
