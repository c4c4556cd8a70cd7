// Example host: plays the web front end's part. Reads lines "Method {json}" from standard input,
// calls that public method of LabelCreatorEdge.LabelCreatorEdge with the input a front end passes,
// and prints the result and every callback as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace ExampleHost
{
    /// <summary>
    /// Drives one shared bridge object from standard input. Each line's result and every callback
    /// are printed, and the next line is read only once output has gone quiet.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Load receives these names as callback functions; each one prints its name and argument
        /// when the bridge calls it.
        /// </summary>
        private static readonly string[] CallbackNames =
        {
            "textControlsCallBack", "updateItemsCallback", "addItemCallback", "deleteItemCallback",
            "updateItemCallback", "labelFileLoadedCallback", "labelFileUnLoadedCallback", "reloadLabelFileCallback",
            "setSelectedListBoxLabelCallback", "addLabelToolbarButtonCallback", "showUpdateFormCallback",
            "showExclamationIconTextCallback", "showExclamationIconLabelCallback", "showMessageCallback",
            "updateSaveButtonCallback", "messageCallBack"
        };

        /// <summary>
        /// One instance serves every line, so state that Load sets up remains for later calls.
        /// </summary>
        private static readonly LabelCreatorEdge.LabelCreatorEdge bridge = new LabelCreatorEdge.LabelCreatorEdge();
        /// <summary>
        /// Callbacks may print from other threads, so this lock guards Output and lastPrint
        /// together.
        /// </summary>
        private static readonly object printLock = new object();
        private static DateTime lastPrint = DateTime.UtcNow;

        /// <summary>Where the host prints; tests read it.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>How long nothing must be printed before the next line is read.</summary>
        public static int QuietMilliseconds { get; set; } = 500;

        public static void Main()
        {
            string line;
            // Runs until standard input ends. Each line finishes, including its quiet wait, before
            // the next one is read.
            while ((line = Console.In.ReadLine()) != null)
            {
                Execute(line);
            }
        }

        /// <summary>Runs one line "Method {json}" and waits until the output is quiet.</summary>
        public static void Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # print nothing and are not waited on.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }

            // The method name ends at the first space. For "Load {"a":1}", method is Load and json
            // is {"a":1}; a line without a space calls the method with null input.
            var space = line.IndexOf(' ');
            var method = space < 0 ? line : line.Substring(0, space);
            var json = space < 0 ? null : line.Substring(space + 1);
            object result;
            try
            {
                var input = json == null ? null : ToFrontEnd(new JavaScriptSerializer().DeserializeObject(json));
                if (method == "Load")
                {
                    // If there is no input, or the input is not a JSON object, it becomes an empty
                    // object. A callback replaces any input member of the same name.
                    var callbacks = (IDictionary<string, object>)(input as ExpandoObject ?? new ExpandoObject());
                    foreach (var name in CallbackNames)
                    {
                        callbacks[name] = Callback(name);
                    }

                    input = callbacks;
                }

                // Finds a public method of exactly this name; it is called with the converted
                // input as its single argument.
                var info = typeof(LabelCreatorEdge.LabelCreatorEdge).GetMethod(method);
                if (info == null)
                {
                    throw new MissingMethodException("LabelCreatorEdge", method);
                }

                // The method must return Task<object>, or the cast throws and its message is
                // printed. Result blocks until the task finishes.
                result = ((Task<object>)info.Invoke(bridge, new[] { input })).Result;
            }
            catch (Exception e)
            {
                // Invoke wraps whatever the called method throws in a TargetInvocationException,
                // so the inner message is shown; every failure still prints a result line.
                result = "host error: " + (e is TargetInvocationException ? e.InnerException : e).Message;
            }

            Print(method + " -> " + ToJson(result));
            // Waiting here lets callbacks that fire after the method returns appear before the
            // next line's output.
            WaitQuiet();
        }

        private static Func<object, Task<object>> Callback(string name)
        {
            // Matches the function shape the front end passes, and completes at once with null.
            return argument =>
            {
                Print(name + ": " + ToJson(argument));
                return Task.FromResult<object>(null);
            };
        }

        private static void Print(string text)
        {
            lock (printLock)
            {
                Output.WriteLine(text);
                // Every print, whether a result or a callback, resets the quiet clock that
                // WaitQuiet reads.
                lastPrint = DateTime.UtcNow;
            }
        }

        private static void WaitQuiet()
        {
            while (true)
            {
                // Checks every 100 ms. With the 500 ms default and a last print at 0 ms, the check
                // at about 500 ms returns; output that keeps coming keeps it waiting.
                Thread.Sleep(100);
                lock (printLock)
                {
                    if ((DateTime.UtcNow - lastPrint).TotalMilliseconds >= QuietMilliseconds)
                    {
                        return;
                    }
                }
            }
        }

        // JavaScriptSerializer gives dictionaries and object[]; the front end passes objects as
        // ExpandoObject and arrays as object[].
        private static object ToFrontEnd(object value)
        {
            // Objects turn into ExpandoObject recursively, so nested members are converted too.
            if (value is IDictionary<string, object> dictionary)
            {
                IDictionary<string, object> expando = new ExpandoObject();
                foreach (var pair in dictionary)
                {
                    expando[pair.Key] = ToFrontEnd(pair.Value);
                }

                return expando;
            }

            if (value is object[] array)
            {
                return array.Select(ToFrontEnd).ToArray();
            }

            // Strings, numbers, booleans and null pass through unchanged.
            return value;
        }

        public static string ToJson(object value)
        {
            var text = new StringBuilder();
            WriteJson(text, value);
            return text.ToString();
        }

        private static void WriteJson(StringBuilder text, object value)
        {
            // Case order matters. String and byte[] come before IEnumerable so they are not
            // written as arrays, and IDictionary comes before the key-value pairs case.
            switch (value)
            {
                case null:
                    text.Append("null");
                    return;
                case string s:
                    text.Append(new JavaScriptSerializer().Serialize(s));
                    return;
                case bool b:
                    text.Append(b ? "true" : "false");
                    return;
                case Enum e:
                    WriteJson(text, e.ToString());
                    return;
                case DateTime date:
                    WriteJson(text, date.ToString("o"));
                    return;
                case Delegate d:
                    WriteJson(text, "function " + d.Method.Name);
                    return;
                // Numbers use the invariant culture, so 1.5 is written 1.5 and never 1,5.
                case IFormattable f when value.GetType().IsPrimitive || value is decimal:
                    text.Append(f.ToString(null, System.Globalization.CultureInfo.InvariantCulture));
                    return;
                case byte[] bytes:
                    WriteJson(text, Convert.ToBase64String(bytes));
                    return;
                case IDictionary dictionary:
                    // For a non-generic dictionary, each key's ToString becomes the member name.
                    WriteObject(text, dictionary.Keys.Cast<object>().Select(k => new KeyValuePair<string, object>(k.ToString(), dictionary[k])));
                    return;
                // An ExpandoObject, as the front end passes, lands here and is written as an
                // object.
                case IEnumerable<KeyValuePair<string, object>> pairs:
                    WriteObject(text, pairs);
                    return;
                case IEnumerable items:
                    text.Append('[');
                    var first = true;
                    foreach (var item in items)
                    {
                        text.Append(first ? "" : ",");
                        first = false;
                        WriteJson(text, item);
                    }

                    text.Append(']');
                    return;
            }

            // Any other value is written as an object holding its public instance properties that
            // take no index parameters, followed by its public fields.
            var type = value.GetType();
            WriteObject(text, type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(value)))
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => new KeyValuePair<string, object>(f.Name, f.GetValue(value)))));
        }

        private static void WriteObject(StringBuilder text, IEnumerable<KeyValuePair<string, object>> pairs)
        {
            text.Append('{');
            var first = true;
            foreach (var pair in pairs)
            {
                text.Append(first ? "" : ",");
                first = false;
                // Keys go through WriteJson, so they are quoted and escaped like any other string.
                WriteJson(text, pair.Key);
                text.Append(':');
                WriteJson(text, pair.Value);
            }

            text.Append('}');
        }
    }
}
