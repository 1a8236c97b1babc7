namespace Gamelogic.Grids
{
	/// <summary>
	/// A grid that can make a grid of its vertices.
	/// </summary>
	public interface ISupportsVertexGrid<TPoint> where TPoint : IGridPoint<TPoint>
	{
		/// <summary>
		/// The caller chooses TNewCell, and the points keep this grid's type.
		/// </summary>
		IGrid<TNewCell, TPoint> MakeVertexGrid<TNewCell>();
	}
}
