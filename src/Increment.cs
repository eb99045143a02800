/*
 * Holds two public static integer counters, CodeValue and TempGG, both starting at zero.
 */
namespace PlaceBubbleNote
{
    public static class Increment
    {
        public static int CodeValue = 0, TempGG = 0;
    }
}
