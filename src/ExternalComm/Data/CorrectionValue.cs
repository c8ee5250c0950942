/*
 * Holds one group's three integer correction values. The constructor sets all three together, and
 * their setters can change them afterwards.
 */
namespace OBSCURAS.ExternalComm.Data
{
    /// <summary>
    /// 協調補正用の補正値（グループごと）
    /// </summary>
    public class CorrectionValue
    {
        /// <summary>水平方向回転角度</summary>
        public int HorizontalRotation { get; set; }

        /// <summary>水平方向遠近補正</summary>
        public int HorizontalPerspective { get; set; }

        /// <summary>垂直方向遠近補正</summary>
        public int VerticalPerspective { get; set; }

        public CorrectionValue(int horizontalRotation, int horizontalPerspective, int verticalPerspective)
        {
            HorizontalRotation = horizontalRotation;
            HorizontalPerspective = horizontalPerspective;
            VerticalPerspective = verticalPerspective;
        }
    }
}
