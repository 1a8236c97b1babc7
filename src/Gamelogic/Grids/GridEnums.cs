/*
 * Declares three enums; MapPlane and UpdateType carry [Serializable] while RectNeighborType does
 * not.
 */
using System;

namespace Gamelogic.Grids
{
	[Serializable]
	public enum MapPlane
	{
		XY = 0,
		XZ = 1
	}

	public enum RectNeighborType
	{
		Main = 0,
		Diagonals = 1,
		MainAndDiagonals = 2
	}

	[Serializable]
	public enum UpdateType
	{
		EditorAuto = 0,
		EditorManual = 1,
		GameStart = 2
	}
}
