using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A grid that can yield cells.
	/// </summary>
	public interface IGrid<TCell, TPoint> : IGrid<TPoint> where TPoint : IGridPoint<TPoint>
	{
		/// <summary>
		/// Indexer reads and writes the cell stored at a grid point.
		/// </summary>
		TCell this[TPoint point] { get; set; }
		IEnumerable<TCell> Values { get; }
	}
}
