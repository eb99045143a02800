/*
 * Checks the discipline parameter files in the Parameters folder beside the test output. Each file
 * is validated against NORVERIO_DEF_PAR.xsd, then deserialized into NORVERIO_DEF. Every property
 * reached from the root must be non-null and every string non-empty. The second test removes
 * sections of a loaded file in memory to show which ones the schema requires.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Xunit;

namespace PlaceBubbleNote.Tests
{
    public class ParameterFileTests
    {
        /// <summary>
        /// The folder is found relative to the test's base directory, so the parameter files and
        /// the schema must be copied to the output.
        /// </summary>
        private static readonly string Folder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Parameters");

        /// <summary>The schema errors of a document, checked as Def_Par_Xml_Processor checks it.</summary>
        private static int SchemaErrors(XDocument doc)
        {
            var schema = new XmlSchemaSet();
            schema.Add("", Path.Combine(Folder, "NORVERIO_DEF_PAR.xsd"));
            int errors = 0;
            // Each validation error bumps the count instead of throwing, so the caller can assert
            // on the total; the schema is added with an empty target namespace.
            doc.Validate(schema, (sender, e) => errors++);
            return errors;
        }

        /// <summary>
        /// Recurses through the object: strings must be non-empty, each item of a collection is
        /// checked, and other objects have each public property checked. The path grows as it goes,
        /// for example NORVERIO_DEF.DISCIPLINES[].CODE.
        /// </summary>
        private static void AssertFilled(object value, string path)
        {
            Assert.True(value != null, path + " is missing");
            if (value is string)
                Assert.True((string)value != "", path + " is empty");
            else if (value is IEnumerable)
                foreach (object item in (IEnumerable)value)
                    AssertFilled(item, path + "[]");
            else
                foreach (PropertyInfo p in value.GetType().GetProperties())
                    AssertFilled(p.GetValue(value), path + "." + p.Name);
        }

        [Theory]
        [InlineData("SIGNALS", "SGL")]
        [InlineData("ITS", "ITS")]
        [InlineData("ILLUMINATION", "ILM")]
        [InlineData("BRIDGE", "BRD")]
        [InlineData("STRIPING", "STR")]
        [InlineData("SIGNING", "SGN")]
        [InlineData("FDPLANS", "FDP")]
        [InlineData("HYDRAULIC", "HDL")]
        public void Each_discipline_file_passes_the_schema_and_reads_with_every_member_filled(string discipline, string code)
        {
            string file = Path.Combine(Folder, discipline + ".XML");
            Assert.Equal(0, SchemaErrors(XDocument.Load(XmlReader.Create(file))));

            NORVERIO_DEF def;
            using (var reader = new StreamReader(file))
                def = (NORVERIO_DEF)new XmlSerializer(typeof(NORVERIO_DEF)).Deserialize(reader);

            AssertFilled(def, "NORVERIO_DEF");
            // Single fails unless the file holds exactly one discipline.
            NORVERIO_DEFDISCIPLINE disc = def.DISCIPLINES.Single();
            Assert.Equal(code, disc.CODE);
            // Only the upper-cased name must equal the file name, so a name such as "Signals"
            // passes for SIGNALS.
            Assert.Equal(discipline, disc.NAME.ToUpper());
            // These conversions throw on text that is not a number or is out of range, for example
            // a negative LEADWT for the unsigned 16-bit type.
            System.Convert.ToDouble(disc.BUBBLES[0].PROPERTIES.LGNDLNSPC);
            System.Convert.ToInt16(disc.BUBBLES[0].PROPERTIES.LGNDCL);
            System.Convert.ToUInt16(disc.BUBBLES[0].PROPERTIES.LEADWT);
        }

        [Fact]
        public void A_file_without_a_required_element_fails_the_schema_but_one_without_callouts_passes()
        {
            XDocument doc = XDocument.Load(Path.Combine(Folder, "SIGNALS.XML"));
            doc.Descendants("CALLOUTS").Remove();
            // Without CALLOUTS the document still validates, so callouts are optional.
            Assert.Equal(0, SchemaErrors(doc));

            doc.Descendants("LEGEND").Remove();
            // LEGEND is removed from the document that already lacks CALLOUTS, so the new errors
            // come from LEGEND alone.
            Assert.NotEqual(0, SchemaErrors(doc));
        }
    }
}
