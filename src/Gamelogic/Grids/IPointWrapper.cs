namespace Gamelogic.Grids
{
	/// <summary>
	/// Wraps points onto another point.
	/// </summary>
	public interface IPointWrapper<TPoint> where TPoint : IGridPoint<TPoint>
	{
		/// <summary>
		/// Returns the point that the given point wraps onto.
		/// </summary>
		TPoint Wrap(TPoint point);
	}
}
