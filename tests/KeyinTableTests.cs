/*
 * Cross-checks the key-in table embedded as "commands.xml" against the public static methods of
 * Keyins. Each KeyinHandler must name exactly one such method that takes a single string. Its
 * key-in words must lead from the "root" table, one keyword per word, to a keyword with no
 * subtable. The final comparison makes the two sides list the same names.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace PlaceBubbleNote.Tests
{
    public class KeyinTableTests
    {
        /// <summary>
        /// Elements are looked up in this namespace, while attributes such as Function, ID and
        /// CommandWord are read without one.
        /// </summary>
        private static readonly XNamespace Ns = "http://www.bentley.com/schemas/1.0/MicroStation/AddIn/KeyinTree.xsd";

        private static XDocument EmbeddedTable()
        {
            using (Stream stream = typeof(Keyins).Assembly.GetManifestResourceStream("commands.xml"))
                return XDocument.Load(stream);
        }

        [Fact]
        public void Every_key_in_runs_a_Keyins_method_and_every_Keyins_method_has_a_key_in_that_can_be_typed()
        {
            XDocument table = EmbeddedTable();
            var handlers = table.Descendants(Ns + "KeyinHandler").ToList();
            MethodInfo[] methods = typeof(Keyins).GetMethods(BindingFlags.Public | BindingFlags.Static);

            foreach (XElement handler in handlers)
            {
                string function = (string)handler.Attribute("Function");
                Assert.StartsWith("PlaceBubbleNote.Keyins.", function);
                // SingleOrDefault throws if Keyins has two public static overloads of one name, so
                // each handler name must map to one method.
                MethodInfo method = methods.SingleOrDefault(m => "PlaceBubbleNote.Keyins." + m.Name == function);
                Assert.True(method != null, function + " is not a public static method of Keyins");
                Assert.Equal(new[] { typeof(string) }, method.GetParameters().Select(p => p.ParameterType));

                // Each word must be a keyword of the table the words before it lead to.
                string tableId = "root";
                foreach (string word in ((string)handler.Attribute("Keyin")).Split(' '))
                {
                    // Tables are found by ID anywhere in the document, and a word that matches two
                    // keywords of the same table makes SingleOrDefault throw.
                    XElement keyword = table.Descendants().Where(t => (string)t.Attribute("ID") == tableId)
                        .Elements(Ns + "Keyword").SingleOrDefault(k => (string)k.Attribute("CommandWord") == word);
                    Assert.True(keyword != null, word + " is not a key-in word of table " + tableId);
                    tableId = (string)keyword.Attribute("SubtableRef");
                }
                // The last word must end the path; a keyword that still names a subtable leaves a
                // partial key-in.
                Assert.Null(tableId);
            }

            // Both lists are sorted and compared whole, so a method with no handler or two
            // handlers naming one method fails.
            Assert.Equal(methods.Select(m => "PlaceBubbleNote.Keyins." + m.Name).OrderBy(n => n),
                handlers.Select(h => (string)h.Attribute("Function")).OrderBy(n => n));
        }
    }
}
