using UnityEngine;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A map between grid points and 3D world positions.
	/// </summary>
	public interface IMap3D<TPoint> where TPoint : IGridPoint<TPoint>
	{
		Vector3 this[TPoint point] { get; }
		/// <summary>
		/// Reverse lookup that maps a world position back to a grid point.
		/// </summary>
		TPoint this[Vector3 point] { get; }

		IMap<TPoint> To2D();
	}
}
