namespace Gamelogic.Grids
{
	/// <summary>
	/// A grid builder whose presentation can be updated.
	/// </summary>
	public interface ITileGrid<TPoint> : IGridBuilderBase
	{
		/// <summary>
		/// Implementers must match this exact name, including the leading underscores.
		/// </summary>
		void __UpdatePresentation(bool forceUpdate);
	}
}
