namespace OBSCURAS.Mark
{
    /// <summary>
    /// Carries the result code, the crossing point of two edge lines in pixels and the angle in
    /// degrees; all three are fixed once constructed.
    /// </summary>
    public class ResultDetectionEdge
    {
        /// <summary>
        /// Result Code
        /// </summary>
        public PhotographicResult.ResultCode ResultCode { get; private set; }

        /// <summary>
        /// Cross point (x,y) in [px]
        /// </summary>
        public Vector2D Intersection { get; private set; }

        /// <summary>
        /// Angle [degree]
        /// </summary>
        public double Angle { get; private set; }

        /// <summary>
        /// Constructor for Simple adjustment.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="vec"></param>
        /// <param name="angle"></param>
        public ResultDetectionEdge(PhotographicResult.ResultCode result, Vector2D vec, double angle)
        {
            // The vector is stored as passed, so the caller must not mutate it afterwards if the
            // intersection is meant to stay put.
            ResultCode = result;
            Intersection = vec;
            Angle = angle;
        }
    }


    /// <summary>
    /// Using for detecting two Line.
    /// </summary>
    public class LineInfo
    {
        /// <summary>
        /// Hough line Rho
        /// </summary>
        public double HoughLineRho { get; set; }

        /// <summary>
        /// Hough line Theta
        /// </summary>
        public double HoughLineTheta { get; set; }

        /// <summary>
        /// Line Pivot point.
        /// </summary>
        public Vector2D PivotPoint { get; set; }
        
        /// <summary>
        /// Line Terminus point.
        /// </summary>
        public Vector2D TerminusPoint { get; set; }

        /// <summary>
        /// constractor
        /// </summary>
        /// <param name="rho"></param>
        /// <param name="theta"></param>
        /// <param name="pivot"></param>
        /// <param name="terminus"></param>
        public LineInfo(double rho, double theta, Vector2D pivot, Vector2D terminus)
        {
            // Rho and theta keep the Hough form of the line, while pivot and terminus keep two
            // points on it for segment maths.
            HoughLineRho = rho;
            HoughLineTheta = theta;
            PivotPoint = pivot;
            TerminusPoint = terminus;
        }
    }

}
