namespace Gamelogic.Grids
{
	/// <summary>
	/// A grid that can make a grid of its edges.
	/// </summary>
	public interface ISupportsEdgeGrid<TPoint> where TPoint : IGridPoint<TPoint>
	{
		/// <summary>
		/// The new grid uses the same point type as this grid.
		/// </summary>
		IGrid<TNewCell, TPoint> MakeEdgeGrid<TNewCell>();
	}
}
