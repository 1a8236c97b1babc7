using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// A vertex point that can yield the faces around it.
	/// </summary>
	public interface IVertex<TPoint>
	{
		/// <summary>
		/// Returns the faces that meet at this vertex, as TPoint values.
		/// </summary>
		IEnumerable<TPoint> GetVertexFaces();
	}
}
