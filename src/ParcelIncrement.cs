/*
 * Holds one shared parcel counter, zero until code assigns it.
 */
namespace PlaceBubbleNote
	{
	public static class ParcelIncrement
		{
		public static int ParcelNum;
		}
	}
