using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A point that can yield its edges.
	/// </summary>
	public interface ISupportsEdges<TVertexPoint>
	{
		/// <summary>
		/// Edges are returned as points of the TVertexPoint type parameter.
		/// </summary>
		IEnumerable<TVertexPoint> GetEdges();
	}
}
