using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A grid of spliced vector points.
	/// </summary>
	public interface IVectorGrid<TCell, TPoint, TBasePoint> : IGrid<TCell, TPoint>
		where TPoint : ISplicedVectorPoint<TPoint, TBasePoint>, IGridPoint<TPoint>
		where TBasePoint : IVectorPoint<TBasePoint>, IGridPoint<TBasePoint>
	{
		/// <summary>
		/// Directions are looked up per cell index, so different indices can return different sets.
		/// </summary>
		IEnumerable<TPoint> GetNeighborDirections(int cellIndex);
	}
}
