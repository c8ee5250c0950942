// Compile-only placeholder for issue 3's OBSCURAS.Mark.DetectKeyMark (dropped at merge).
using OpenCvSharp;

namespace OBSCURAS.Mark
{
    public class DetectKeyMark : DetectMark
    {
        public DetectKeyMark(ushort patternId) { }
        public Mat Template { get; }
        public void SelectTemplate() { }
    }
}
