// Stand-in for the Gamelogic Grids asset: declarations only, so that the vendored interfaces in
// src/Gamelogic compile. Nothing in the game implements or calls them.
namespace Gamelogic.Grids
{
    public interface IGridPoint<TPoint>
    {
    }

    public interface IGrid<TPoint> where TPoint : IGridPoint<TPoint>
    {
    }

    public interface IMap<TPoint> where TPoint : IGridPoint<TPoint>
    {
    }

    public interface IGridBuilderBase
    {
    }

    public interface IVectorPoint<TPoint>
    {
    }

    public interface ISplicedVectorPoint<TPoint, TBasePoint>
    {
    }
}
