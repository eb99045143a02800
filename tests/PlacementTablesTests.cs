/*
 * Checks that the four Create_*_TabColumns methods and their Remove_* counterparts leave the
 * shared static tables with no columns. The pair runs twice, so the second create must work on
 * tables the first pass emptied.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlaceBubbleNote.Tests
{
    public class PlacementTablesTests
    {
        [Fact]
        public void Remove_methods_drop_every_column_that_create_added_so_the_next_run_can_create_them_again()
        {
            // The second pass repeats the create on the same tables and would meet any column that
            // the first remove left behind.
            for (int run = 0; run < 2; run++)
            {
                NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
                NORVERIO_PLACEMENT.Create_BBL_TabColumns();
                NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
                NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();
                NORVERIO_PLACEMENT.Remove_NORVERIO_TabColumns();
                NORVERIO_PLACEMENT.Remove_BBL_TabColumns();
                NORVERIO_PLACEMENT.Remove_CALLOUT_TabColumns();
                NORVERIO_PLACEMENT.Remove_DISC_NTYPE_TabColumns();

                Assert.Empty(NORVERIO_PLACEMENT.NORVERIO_DATA.Columns);
                Assert.Empty(NORVERIO_PLACEMENT.BBL_DATA.Columns);
                Assert.Empty(NORVERIO_PLACEMENT.CALLOUT_DATA.Columns);
                Assert.Empty(NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Columns);
            }
        }
    }
}
