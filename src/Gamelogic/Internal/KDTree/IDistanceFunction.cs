/*
 * Contract for 2D point-to-point and point-to-rectangle distances using Unity's Vector2.
 */
using UnityEngine;

namespace Gamelogic.Internal.KDTree
{
	public interface IDistanceFunction
	{
		float Distance(Vector2 p1, Vector2 p2);
		float DistanceToRectangle(Vector2 point, Vector2 min, Vector2 max);
	}
}
