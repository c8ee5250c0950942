// Compile-only placeholder for OBSCURAS.Mark.DetectKeyMark (issue 3). Dropped at merge.
using OpenCvSharp;

namespace OBSCURAS.Mark
{
    public class DetectKeyMark : DetectMark
    {
        public DetectKeyMark(ushort patternId) { }
        public Mat Template { get; set; }
        public void SelectTemplate() { }
    }
}
