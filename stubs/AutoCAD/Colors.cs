// A stand-in of the host's API (Autodesk.AutoCAD.Colors): a colour keeps its method and index.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByBlock,
        ByAci
    }

    public class Color
    {
        public ColorMethod ColorMethod { get; private set; }

        // 256 is ByLayer, 0 is ByBlock, 1-255 are colour indices.
        public short ColorIndex { get; private set; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color { ColorMethod = colorMethod, ColorIndex = colorIndex };
        }
    }
}
