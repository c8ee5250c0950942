/*
 * Flags on which edges of a rectangle the M3 point lies, within a 10-pixel margin.
 */
using OpenCvSharp;

namespace OBSCURAS.Mark
{
    public class M3Position
    {
        public M3Position(Point m3 , Rect rect)
        {
            // The flags are independent, so a point near a corner sets two of them, e.g. IsTop and
            // IsLeft.
            IsTop = m3.Y < rect.Top + 10;
            IsLeft = m3.X < rect.Left + 10;
            IsBottom = m3.Y > rect.Bottom - 10;
            IsRight = m3.X > rect.Right - 10;
        }

        public bool IsLeft { get; set; }
        public bool IsRight { get; set; }
        public bool IsTop { get; set; }
        public bool IsBottom { get; set; }
    }
}
