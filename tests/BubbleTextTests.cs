/*
 * Checks how LegendCache.EditCellText rewrites the texts of a bubble cell from a note row and a
 * bubble row, then reads the cell's components back in order and compares them. The rows come from
 * the shared placement tables that the PlacementTables base class sets up and clears for each
 * test.
 */
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;
using Xunit;

namespace PlaceBubbleNote.Tests
{
    public class BubbleTextTests : PlacementTables
    {
        /// <summary>
        /// Walks the cell with MoveToNextElement(true) and copies each current element until no
        /// next element remains, so the list keeps the cell's order.
        /// </summary>
        private static List<Element> Components(CellElement cell)
        {
            var components = new List<Element>();
            while (cell.MoveToNextElement(true))
                components.Add(cell.CopyCurrentElement());
            return components;
        }

        [Fact]
        public void Bubble_texts_take_the_top_line_and_the_bottom_line_up_to_its_first_caret_and_the_text_node_goes()
        {
            var cell = new CellElement("cir", new TextElement("@1"), new TextNodeElement("@T"), new TextElement("@2"), new TextElement("ROW"));

            cell = new LegendCache().EditCellText(AddNote("Signals", "CIR", "Pole", "12", "A^B^C"), AddBubble("Signals", "CIR"), cell);

            List<Element> components = Components(cell);
            // Four components go in and three come out: the text node is dropped, "@1" becomes the
            // top line "12", "@2" becomes "A" (the part of "A^B^C" before its first caret), and
            // "ROW" is left as it was.
            Assert.Equal(3, components.Count);
            Assert.Equal("12", components[0].AsTextElement().Text);
            Assert.Equal("A", components[1].AsTextElement().Text);
            Assert.Equal("ROW", components[2].AsTextElement().Text);
        }

        [Fact]
        public void A_heading_bubble_writes_the_note_and_legend_colour_into_its_text_node()
        {
            var cell = new CellElement("hdg", new TextNodeElement("@N", "second"), new TextElement("@2"));

            cell = new LegendCache().EditCellText(AddNote("Signals", "HDG", "POLES", "1", "B"), AddBubble("Signals", "HDG", "7"), cell);

            List<Element> components = Components(cell);
            Assert.Equal(2, components.Count);
            TextNodeElement node = components[0].AsTextNodeElement();
            // Text node lines are indexed from 1; the first line "@N" takes the note and the
            // second line is kept, while the colour comes from the bubble's LGNDCL "7".
            Assert.Equal("POLES", node.get_TextLine(1));
            Assert.Equal("second", node.get_TextLine(2));
            Assert.Equal(7, node.Color);
            Assert.Equal("B", components[1].AsTextElement().Text);
        }
    }
}
