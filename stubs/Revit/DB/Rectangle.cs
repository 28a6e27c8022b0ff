// Stand-in for the Revit API (Autodesk.Revit.DB): a rectangle of pixels.
namespace Autodesk.Revit.DB
{
    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public Rectangle(Rectangle source) : this(source.Left, source.Top, source.Right, source.Bottom) { }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}
