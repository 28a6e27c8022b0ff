// Stand-in for the Revit API (Autodesk.Revit.DB): an RGB colour; a colour that was never given is
// not valid.
namespace Autodesk.Revit.DB
{
    public class Color
    {
        internal Color() { }
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; IsValid = true; }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid { get; }

        public override bool Equals(object obj) => obj is Color c && c.IsValid == IsValid && c.Red == Red && c.Green == Green && c.Blue == Blue;
        public override int GetHashCode() => (Red << 16) | (Green << 8) | Blue;
        public static bool operator ==(Color a, Color b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Color a, Color b) => !(a == b);
    }
}
