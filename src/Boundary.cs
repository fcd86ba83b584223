/*
 * Six region modes in excludes/inside pairs, implicitly numbered zero to five in declaration
 * order.
 */
namespace Dorvoza
{
    public enum Boundary
    {
        ExcludesRectangle,
        InsideOfRectangle,
        ExcludesEllipse,
        InsideOfEllipse,
        ExcludesPolygon,
        InsideOfPolygon,
    }
}
