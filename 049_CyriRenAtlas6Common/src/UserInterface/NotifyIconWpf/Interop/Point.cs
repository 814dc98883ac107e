namespace CyriRen.Atlas6.Common.UserInterface.NotifyIconWpf.Interop
{
	/// <summary>
	/// Screen coordinates.
	/// </summary>
	public struct Point
	{
		/// <summary>
		/// Mouse x-coordinate.
		/// </summary>
		public int X;

		/// <summary>
		/// Mouse y-coordinate.
		/// </summary>
		public int Y;
	}
}
