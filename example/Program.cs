// Stand-in for MicroStation's part in running the add-in: it loads the add-in as the host does,
// constructs the class marked [AddIn] and calls its Run, then runs the key-in given on the command
// line through the add-in's embedded key-in table (commands.xml). The configuration variables
// come from the environment through the stand-in's ConfigurationManager.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.MstnPlatformNET;

namespace KeyinHost
{
    public static class Program
    {
        private static readonly XNamespace Ns = "http://www.bentley.com/schemas/1.0/MicroStation/AddIn/KeyinTree.xsd";

        public static int Main(string[] args)
        {
            Assembly addin = typeof(PlaceBubbleNote.AppAddin).Assembly;
            string[] typed = args.SelectMany(a => a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();

            // The key-in is the longest handler whose words begin the typed words; the rest of
            // the words are its argument.
            XDocument table;
            using (var stream = addin.GetManifestResourceStream("commands.xml"))
                table = XDocument.Load(stream);
            var keyin = table.Descendants(Ns + "KeyinHandler")
                .Select(h => new { Function = (string)h.Attribute("Function"), Words = ((string)h.Attribute("Keyin")).Split(' ') })
                .Where(h => h.Words.Length <= typed.Length && h.Words.Select((w, i) => string.Equals(w, typed[i], StringComparison.OrdinalIgnoreCase)).All(x => x))
                .OrderByDescending(h => h.Words.Length).FirstOrDefault();
            if (keyin == null)
            {
                Console.Error.WriteLine("Unknown command: " + string.Join(" ", typed));
                return 1;
            }
            string unparsed = string.Join(" ", typed.Skip(keyin.Words.Length));
            string function = keyin.Function;

            try
            {
                Type addinType = typeof(PlaceBubbleNote.AppAddin);
                Console.WriteLine("Loading " + addinType.GetCustomAttribute<AddInAttribute>().MdlTaskID);
                object instance = Activator.CreateInstance(addinType, IntPtr.Zero);
                addinType.GetMethod("Run", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, new object[] { new string[0] });

                Console.WriteLine("Running " + function);
                int dot = function.LastIndexOf('.');
                addin.GetType(function.Substring(0, dot), true)
                    .GetMethod(function.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public)
                    .Invoke(null, new object[] { unparsed });
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine("The add-in stopped: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
                Console.Error.WriteLine(ex.InnerException.StackTrace.Split('\n')[0]);
                return 2;
            }
        }
    }
}
