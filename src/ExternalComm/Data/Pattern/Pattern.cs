/*
 * Models the pattern records exchanged with the device: PatternBase holds the common fields, and
 * its subclasses validate a list of integers and pack their fields into bytes through GetRData.
 * GetPattern is the factory that maps a CommonValue.PatternID to the matching subclass and passes
 * the raw values on. Each subclass shown sets its PatternID and a DataSize in its constructor, and
 * that DataSize equals the byte length its GetRData produces. A null list gives an object with
 * default fields, while a list of the wrong length or with a value out of range throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    /// <summary>
    /// パターン情報
    /// </summary>
    public class PatternBase
    {
        /// <summary>
        /// パターンID
        /// </summary>
        public ushort PatternID { get; set; }

        /// <summary>
        /// データサイズ
        /// </summary>
        public int DataSize { get; set; }

        /// <summary>
        /// パターンのX座標
        /// </summary>
        public int XCoodinate { get; set; }

        /// <summary>
        /// パターンのY座標
        /// </summary>
        public int YCoodinate { get; set; }

        /// <summary>
        /// パターンの角度
        /// </summary>
        public ushort RotateAngle { get; set; }

        /// <summary>
        /// パターンマッチ度
        /// </summary>
        public ushort PatternMatchRate { get; set; }

        /// <summary>
        /// カメラIndex or ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 回転情報
        /// </summary>
        public ushort RotateInformation { get; set; }

        /// <summary>
        /// デコード結果
        /// </summary>
        public byte[] DecodeResult { get; set; }

        /// <summary>
        /// 高さの補正量
        /// </summary>
        public int HeightGap { get; set; }
        /// <summary>
        /// 輝度の変動量
        /// </summary>
        public int Intensity { get; set; }
        /// <summary>
        /// ユーザーが判定OrNG判定
        /// </summary>
        public ushort JudgedByUser { get; set; }
        /// <summary>
        /// パターン360°取得データ
        /// </summary>
        /// <returns>パターン360°取得データ</returns>
        public virtual byte[] GetRData()
        {
            // The base returns a new empty array rather than null, so a pattern with no payload
            // serializes to zero bytes.
            return new byte[0];
        }

        /// <summary>
        /// パターンデータの取得
        /// </summary>
        /// <param name="patternID">パターンID</param>
        /// <param name="data">パターンデータ</param>
        /// <returns>パターンオブジェクト</returns>
        public static PatternBase GetPattern(CommonValue.PatternID patternID, List<int> data = null)
        {
            PatternBase pattern = new PatternBase();
            // Every case, default included, assigns a subclass, so the caller always gets a
            // type-specific GetRData, and an ID without a case becomes a StillPattern.
            switch (patternID)
            {
                case CommonValue.PatternID.Still:
                    pattern = new StillPattern();
                    break;

                case CommonValue.PatternID.OutLowLeft:
                    pattern = new OutLowLeftPattern(data);
                    break;

                case CommonValue.PatternID.OutLowRight:
                    pattern = new OutLowRightPattern(data);
                    break;

                case CommonValue.PatternID.OutUpLeft:
                    pattern = new OutUpLeftPattern(data);
                    break;

                case CommonValue.PatternID.OutUpRight:
                    pattern = new OutUpRightPattern(data);
                    break;

                case CommonValue.PatternID.InLowLeft:
                    pattern = new InLowLeftPattern(data);
                    break;

                case CommonValue.PatternID.InLowRight:
                    pattern = new InLowRightPattern(data);
                    break;

                case CommonValue.PatternID.InUpLeft:
                    pattern = new InUpLeftPattern(data);
                    break;

                case CommonValue.PatternID.InUpRight:
                    pattern = new InUpRightPattern(data);
                    break;

                case CommonValue.PatternID.OutMiddle:
                    pattern = new OutMiddlePattern(data);
                    break;

                case CommonValue.PatternID.InMiddle:
                    pattern = new InMiddlePattern(data);
                    break;

                case CommonValue.PatternID.CircleTrimMarkBase:
                    pattern = new CircleTrimMarkBasePattern(data);
                    break;

                // All the circle trim mark size variants share one class, and they are the only
                // IDs whose value is passed to the constructor along with the data.
                case CommonValue.PatternID.CircleTrimMark:
                case CommonValue.PatternID.CircleTrimMark_Size3mm:
                case CommonValue.PatternID.CircleTrimMark_Size4mm:
                case CommonValue.PatternID.CircleTrimMark_Size5mm:
                case CommonValue.PatternID.CircleTrimMark_Size6mm:
                case CommonValue.PatternID.CircleTrimMark_Size7mm:
                case CommonValue.PatternID.CircleTrimMark_Size8mm:
                case CommonValue.PatternID.CircleTrimMark_Size9mm:
                case CommonValue.PatternID.CircleTrimMark_Size11mm:
                case CommonValue.PatternID.CircleTrimMark_Size12mm:
                    pattern = new CircleTrimMarkPattern(data, patternID);
                    break;
                case CommonValue.PatternID.SquareTrimMarkBase:
                    pattern = new SquareTrimMarkBasePattern(data);
                    break;

                case CommonValue.PatternID.SquareTrimMark:
                    pattern = new SquareTrimMarkPattern(data);
                    break;

                case CommonValue.PatternID.MarkChipBase:
                    pattern = new MarkChipBasePattern(data);
                    break;

                case CommonValue.PatternID.MarkChip:
                    pattern = new MarkChipPattern(data);
                    break;

                case CommonValue.PatternID.EdgeLowLeft:
                    pattern = new EdgeLowLeftPattern(data);
                    break;
                
                case CommonValue.PatternID.EdgeLowRight:
                    pattern = new EdgeLowRightPattern(data);
                    break;

                case CommonValue.PatternID.EdgeUpLeft:
                    pattern = new EdgeUpLeftPattern(data);
                    break;

                case CommonValue.PatternID.EdgeUpRight:
                    pattern = new EdgeUpRightPattern(data);
                    break;

                case CommonValue.PatternID.XEdge:
                    pattern = new EdgeXPattern(data);
                    break;

                case CommonValue.PatternID.YEdge:
                    pattern = new EdgeYPattern(data);
                    break;

                case CommonValue.PatternID.IDCode:
                    pattern = new IDCodePattern(data);
                    break;

                case CommonValue.PatternID.QRCode:
                    pattern = new QRCodePattern(data);
                    break;
                case CommonValue.PatternID.CalibrationPattern:
                    pattern = new CalibrationPattern(data);
                    break;
                default:
                    pattern = new StillPattern();
                    break;
            }

            return pattern;
        }
    }

    /// <summary>
    /// パターン情報のQRコード情報
    /// </summary>
    public class QRCodePattern : PatternBase
    {
        /// <summary>
        /// Each integer becomes 4 bytes, so DataSize is the count times 4: [1, 2] gives DataSize 8
        /// and, on a little-endian machine, DecodeResult 01 00 00 00 02 00 00 00. With null data,
        /// DecodeResult stays null and GetRData returns null.
        /// </summary>
        public QRCodePattern(List<int> data)
        {
            this.PatternID = (ushort)CommonValue.PatternID.QRCode;
            this.DataSize = data == null ? 0 : data.Count * 4;
            if (data == null)
            {
                return;
            }
            this.DecodeResult = data.ToArray().SelectMany(x => BitConverter.GetBytes(x)).ToArray();
        }
        /// <summary>
        /// パターン360°取得データ
        /// </summary>
        /// <returns>パターン360°取得データ</returns>
        public override byte[] GetRData()
        {
            return this.DecodeResult;
        }
    }

    /// <summary>
    /// 角トリムマークマッチングの検出基準値パターン
    /// </summary>
    public class SquareTrimMarkBasePattern : PatternBase
    {
        /// <summary>
        /// DataSize 12 is the packed length: 4 bytes of X, 4 bytes of Y, 2 bytes of angle and 2
        /// bytes of rate. The list must hold exactly four values in that order.
        /// </summary>
        public SquareTrimMarkBasePattern(List<int> data)
        {
            this.PatternID = (ushort)CommonValue.PatternID.SquareTrimMarkBase;
            this.DataSize = 12;
            // Without data, the object keeps zero coordinates, angle and rate, yet still reports
            // DataSize 12.
            if (data == null)
            {
                return;
            }
            if (data.Count != 4)
            {
                // A list of the wrong length throws before any field is set.
                throw new Exception("rData Invalid");
            }

            // X,YCoordinate
            this.XCoodinate = data[0];
            this.YCoodinate = data[1];

            // RotateAngle
            if (0 <= data[2] && data[2] <= 3599)
            {
                // The range check keeps the value within ushort, so the cast does not wrap.
                this.RotateAngle = (ushort)(data[2] & 0xFFFFFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }

            // PatternMatchRate
            if (1 <= data[3] && data[3] <= 100)
            {
                this.PatternMatchRate = (ushort)(data[3] & 0xFFFFFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }
        }

        /// <summary>
        /// パターン360°取得データ
        /// </summary>
        /// <returns>パターン360°取得データ</returns>
        public override byte[] GetRData()
        {
            // BitConverter writes in the machine's byte order; X=100, Y=200, angle=900 and rate=80
            // give 12 bytes, on a little-endian machine 64 00 00 00 C8 00 00 00 84 03 50 00.
            byte[] XBytes = BitConverter.GetBytes(this.XCoodinate);
            byte[] YBytes = BitConverter.GetBytes(this.YCoodinate);
            byte[] RotateBytes = BitConverter.GetBytes(this.RotateAngle);
            byte[] RateBytes = BitConverter.GetBytes(this.PatternMatchRate);

            return XBytes.Concat(YBytes)
                         .Concat(RotateBytes)
                         .Concat(RateBytes).ToArray();
        }
    }

    /// <summary>
    /// 角トリムマークマッチングの検出範囲パターン
    /// </summary>
    public class SquareTrimMarkPattern : PatternBase
    {
        /// <summary>
        /// Works like the base pattern without an angle: exactly three values, X, Y and rate,
        /// packed into 4 + 4 + 2 = 10 bytes.
        /// </summary>
        public SquareTrimMarkPattern(List<int> data)
        {
            this.PatternID = (ushort)CommonValue.PatternID.SquareTrimMark;
            this.DataSize = 10;
            // Null data leaves the fields at zero, but DataSize stays 10.
            if (data == null)
            {
                return;
            }
            if (data.Count != 3)
            {
                throw new Exception("rData Invalid");
            }

            // X,YCoordinate
            this.XCoodinate = data[0];
            this.YCoodinate = data[1];

            // PatternMatchRate
            if (1 <= data[2] && data[2] <= 100)
            {
                this.PatternMatchRate = (ushort)(data[2] & 0xFFFFFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }
        }

        /// <summary>
        /// パターン360°取得データ
        /// </summary>
        /// <returns>パターン360°取得データ</returns>
        public override byte[] GetRData()
        {
            byte[] XBytes = BitConverter.GetBytes(this.XCoodinate);
            byte[] YBytes = BitConverter.GetBytes(this.YCoodinate);
            byte[] RateBytes = BitConverter.GetBytes(this.PatternMatchRate);

            // Uses the same layout as SquareTrimMarkBasePattern.GetRData with the angle left out,
            // so X and Y fill bytes 0 to 7 and the rate fills bytes 8 and 9.
            return XBytes.Concat(YBytes)
                         .Concat(RateBytes).ToArray();
        }
    }

    /// <summary>
    /// 安定指令パターン
    /// </summary>
    public class StillPattern : PatternBase
    {
        /// <summary>
        /// It carries no fields to send: DataSize is 0 and GetRData yields the base's empty array.
        /// It is also what GetPattern returns for IDs it does not list.
        /// </summary>
        public StillPattern()
        {
            this.PatternID = (ushort)CommonValue.PatternID.Still;
            this.DataSize = 0;
        }

        /// <summary>
        /// パターン360°取得データ
        /// </summary>
        /// <returns>パターン360°取得データ</returns>
        public override byte[] GetRData()
        {
            return base.GetRData();
        }
    }
}
