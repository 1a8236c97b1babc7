using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A point that can yield its vertices.
	/// </summary>
	public interface ISupportsVertices<TVertexPoint>
	{
		/// <summary>
		/// Returns this point's vertices as points of type TVertexPoint.
		/// </summary>
		IEnumerable<TVertexPoint> GetVertices();
	}
}
