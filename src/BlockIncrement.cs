using Bentley.DgnPlatformNET;

namespace PlaceBubbleNote
	{
	public static class BlockIncrement
		{
		/// <summary>
		/// This is shared static state, so every placement sees and changes the same counter.
		/// </summary>
		public static int BlockNum;   //Block number iterator for use with a placement method.
		public static int TempGG1;
		public static int LineEleFound;
		}
	}
