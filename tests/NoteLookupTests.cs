/*
 * Checks the lookups of Def_Par_Xml_Processor over the note and bubble tables that the base class
 * fills. The discipline name "O'Neil Drainage", which contains an apostrophe, is used as a lookup
 * key throughout.
 */
using System.Linq;
using Xunit;

namespace PlaceBubbleNote.Tests
{
    public class NoteLookupTests : PlacementTables
    {
        private readonly Def_Par_Xml_Processor processor = new Def_Par_Xml_Processor();

        [Fact]
        public void Distinct_disciplines_keep_the_order_they_were_first_read_in_without_repeats()
        {
            AddNote("Signals", "CIR", "Pole");
            AddNote("Bridge", "CIR", "Deck");
            AddNote("Signals", "HEX", "Head");
            AddNote("O'Neil Drainage", "CIR", "Pipe");

            // "Signals" appears again in the third row but is listed once, in the place where it
            // was first read.
            Assert.Equal(new[] { "Signals", "Bridge", "O'Neil Drainage" }, processor.GetDistinctDiscipline());
        }

        [Fact]
        public void Note_records_are_the_rows_of_the_named_discipline_even_when_its_name_has_an_apostrophe()
        {
            AddNote("O'Neil Drainage", "CIR", "Pipe");
            AddNote("Bridge", "CIR", "Deck");
            AddNote("O'Neil Drainage", "HEX", "Inlet");

            Assert.Equal(new[] { "Pipe", "Inlet" }, processor.GetNoteRecords("O'Neil Drainage").Select(r => r["NOTE"].ToString()));
            // The name must match whole: "O'Neil" finds no rows even though it begins a stored
            // name.
            Assert.Empty(processor.GetNoteRecords("O'Neil"));
        }

        [Fact]
        public void Bubble_record_matches_discipline_and_bubble_code_and_is_null_for_a_missing_bubble()
        {
            AddBubble("Bridge", "CIR", "1");
            AddBubble("O'Neil Drainage", "CIR", "2");
            AddBubble("O'Neil Drainage", "HEX", "3");

            Assert.Equal("2", processor.GetBubbleRecord("O'Neil Drainage", "CIR")["LGNDCL"]);
            Assert.Equal("3", processor.GetBubbleRecord("O'Neil Drainage", "HEX")["LGNDCL"]);
            // Bridge has only a CIR bubble, so the missing HEX bubble gives null instead of an
            // exception.
            Assert.Null(processor.GetBubbleRecord("Bridge", "HEX"));
        }
    }
}
