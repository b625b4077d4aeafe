// Stand-in for SHTRIH-M's JavaPOS driver: appends one line per driver call, with its arguments,
// to the file named by the environment variable STUB_JOURNAL when that is set.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace com.shtrih.fiscalprinter
{
    internal static class StubJournal
    {
        public static void Write(string call, object[] args, string outcome)
        {
            string path = Environment.GetEnvironmentVariable("STUB_JOURNAL");
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string line = call + "(" + string.Join(", ", args.Select(Format)) + ")" + outcome;
            File.AppendAllText(path, line + Environment.NewLine, new UTF8Encoding(false));
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case string s:
                    return "\"" + s + "\"";
                case byte[] bytes:
                    return BitConverter.ToString(bytes);
                case int[] ints:
                    return "[" + string.Join(" ", ints) + "]";
                case bool b:
                    return b ? "true" : "false";
                default:
                    return value.ToString();
            }
        }

        /// <summary>Runs a call, then journals it with its result or with the error it answered.</summary>
        public static T Run<T>(string call, Func<T> body, params object[] args)
        {
            try
            {
                T result = body();
                Write(call, args, typeof(T) == typeof(object) ? "" : " = " + Format(result));
                return result;
            }
            catch (jpos.JposException e)
            {
                Write(call, args, " -> JposException " + e.getErrorCode() + "/" + e.getErrorCodeExtended());
                throw;
            }
        }

        public static void Run(string call, Action body, params object[] args)
        {
            Run<object>(call, () => { body(); return null; }, args);
        }
    }
}
