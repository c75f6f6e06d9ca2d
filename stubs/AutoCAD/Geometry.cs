// A stand-in of the host's API (Autodesk.AutoCAD.Geometry): only the point a block reference is placed at.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public static Point3d Origin => new Point3d();
    }
}
