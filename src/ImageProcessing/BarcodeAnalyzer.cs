/*
 * Reads a 26-bit ID from a barcode of parallel lines that was photographed as several camera
 * shots. Analyze first has SynthesizeImage binarize the shots and lay them onto one canvas, placed
 * by the camera centre coordinates. It then turns the camera position and shot angle into a pixel
 * base point, rotates and re-binarizes the canvas, and inverts it so that line pixels read as 255.
 * SearchStartPos finds the start line near its expected offset. IsExistIDLine then probes one mask
 * per ID pitch and feeds each found line's positional error into the next mask.
 */
using log4net;
using OBSCURAS.Common;
using static OBSCURAS.ExternalComm.Data.InternalHoldingData;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.Mark;
using OBSCURAS.Utilities;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Point = OpenCvSharp.Point;

namespace OBSCURAS.ImageProcessing
{
    /// <summary>
    /// バーコード解析用クラス
    /// </summary>
    class BarcodeAnalyzer
    {
        /// <summary>
        /// スタートラインまでの距離[μm]
        /// </summary>
        private const double AMOUNT_START_LINE = 5000;

        /// <summary>
        /// ID線1本あたりの間隔[μm]
        /// </summary>
        private const double AMOUNT_ID_LINE = 2300;

        private const double AMOUNT_SHIFT = 5000;

        /// <summary>
        /// バーコード読み取り時に黒色と判断する画素の閾値(0-255)
        /// </summary>
        private const int BLACK_THRESHOLD = 100;

        /// <summary>
        /// 線の存在判断に用いる画素の割合
        /// </summary>
        private const double EXISTENCE_RATE = 0.4;

        /// <summary>
        /// Number of bit positions Analyze probes after the start line. Bits 0 to 25 of the
        /// returned ID are filled, so the value fits in an int.
        /// </summary>
        private const int ID_LINE_MAX = 26;
        /// <summary>
        /// Base length, in pixels, of the backward probe in IsExistIDLine. It grows by the number
        /// of bits since the last found line.
        /// </summary>
        private const int MARK_LENGTH = 10;
        /// <summary>
        /// Nominal line width in pixels. Half of it (8 with integer division) pulls each mask back
        /// before the line edge, and it is the denominator of the coverage ratio in JudgeLine.
        /// </summary>
        private const int LINE_WIDTH_PX = 16;

        /// <summary>
        /// 探索範囲上限
        /// </summary>
        private const int SEARCH_AREA_START = -25;

        /// <summary>
        /// 探索範囲下限
        /// </summary>
        private const int SEARCH_AREA_END = 30;

        // 出力画像かどうか
        private bool isOutputImage;

        /// <summary>
        /// 出力画像保存のpath
        /// </summary>
        private readonly string IMAGE_PATH = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.IMAGE_SAVE_FOLDER);

        /// <summary>
        /// スタートライン、ID線までの移動量[μm]
        /// </summary>
        private AmountOfMovement _amountOfMovement = new AmountOfMovement();

        /// <summary>
        /// 合成情報保存クラス
        /// </summary>
        public class SynthesisInfo
        {
            /// <summary>
            /// 合成した画像
            /// </summary>
            public Mat SynthesisImage { get; set; }

            /// <summary>
            /// 画像の各配置領域
            /// </summary>
            public List<Rectangle> Rects { get; set; }

            /// <summary>
            /// 画像の位置座標から算出した向き（左から右の順か？（左右方向の並び方が逆か））
            /// </summary>
            public SynthesisDirection SynthesisDirection { get; set; }

            /// <summary>
            /// ID線がどっち側の方向にあるか
            /// </summary>
            public IDLineDirection IDLineDirection { get; set; }

            /// <summary>
            /// 1枚あたりの幅
            /// </summary>
            public int OneImageWidth { get; set; }

            /// <summary>
            /// 1枚あたりの高さ
            /// </summary>
            public int OneImageHeight { get; set; }

            /// <summary>
            /// マーク画像取得時の角度[度]
            /// </summary>
            public float Angle { get; set; }
        }

        /// <summary>
        /// スタートライン、ID線までの移動量[μm]を保存するクラス
        /// </summary>
        public class AmountOfMovement
        {
            /// <summary>
            /// Signed offsets in µm from the base point: StartLine is the distance to the start
            /// line and IDLine is the pitch between successive ID lines. GetAmount fills only the
            /// axis that matches the line direction and leaves the other at zero.
            /// </summary>
            public double StartLineX { get; set; }
            public double StartLineY { get; set; }
            public double IDLineX { get; set; }
            public double IDLineY { get; set; }
        }

        /// <summary>
        /// 開始位置の種類
        /// 中心、端部のどちらか
        /// </summary>
        public enum BasePosition
        {
            MarkCenter = 0,
            OutLine
        };

        /// <summary>
        /// 座標系の向き(stage動きの向き)
        /// </summary>
        public enum CoodinateDirection
        {
            Unknown,
            TopLeft, TopRight, BottomLeft, BottomRight,
            Left, Right, Top, Bottom
        };

        /// <summary>
        /// ID線の方向
        /// </summary>
        public enum IDLineDirection
        {
            /// <summary>
            /// 状態=不明
            /// </summary>
            Unknown,
            /// <summary>
            /// 状態=上向き
            /// </summary>
            Up,
            /// <summary>
            /// 状態=下向き
            /// </summary>
            Down,
            /// <summary>
            /// 状態=左向き
            /// </summary>
            Left,
            /// <summary>
            /// 状態=右向き
            /// </summary>
            Right
        };

        /// <summary>
        /// Shift方向
        /// </summary>
        public enum ShiftPosition
        {
            In,
            Out,
            Center
        };

        /// <summary>
        /// 画像の全体像からの方向(見てる画像が、書き込みに用いた画像から見てどっち方向か？)
        /// </summary>
        public enum SynthesisDirection
        {
            /// <summary>
            /// GetDirection picks Reverse when the second shot lies at smaller X or larger Y than
            /// the first, and SynthesizeImage then reverses its image list before laying out tiles.
            /// </summary>
            Normal,
            Reverse
        };

        /// <summary>
        /// マーク画像取得時の画像の解析の実施
        /// </summary>
        /// <param name="imageList">マーク画像取得時取得した複数の画像データ、撮影時カメラ位置</param>
        /// <returns>解析結果</returns>
        public PhotographicResult.DetectIDResult Analyze(Dictionary<int, BarcodeShootingData> imageList)
        {
            // Any exception below ends in a CannotDetectPattern/Failed result with ID 0. That
            // includes the one raised when SynthesizeImage returns null for fewer than two shots.
            // The explicit early returns use Insufficient instead, so callers can tell an
            // exception apart from a search that ran out of image.
            try
            {
                Loggg.Info("*** Barcode Analyze Start ***");
                // The existence of the image folder alone switches on the debug annotations;
                // SaveImage makes its own settings check before writing.
                isOutputImage = Directory.Exists(IMAGE_PATH);
                // 一つの大きな画像にしたものを解析する
                SynthesisInfo synthesisInfoForAnalysis = SynthesizeImage(imageList);

                // The base point is built in three steps: the centre of one tile, plus the
                // camera-derived offset from GetBasePoint, plus the top-left of the last tile's
                // rectangle, which gives canvas pixel coordinates.
                Point baseCoodinatePoint = new Point();

                // 画像処理する際の起点とする座標に、1枚の画像の中心を設定する
                baseCoodinatePoint += new Point(synthesisInfoForAnalysis.OneImageWidth / 2,
                                                synthesisInfoForAnalysis.OneImageHeight / 2);

                // 画像処理に利用する画像領域取得
                System.Drawing.Rectangle analysisTargetImgRect = synthesisInfoForAnalysis.Rects.Last();

                // マーク取得時のカメラ座標取得
                List<BarcodeShootingData> cameraMovementInfo = imageList.OrderBy(x => x.Key).Select(x => x.Value).ToList();

                // マーク取得時のカメラ位置から、画像に合わせたカメラ位置を算出
                baseCoodinatePoint += GetBasePoint(synthesisInfoForAnalysis.Angle,
                                                   new Point(cameraMovementInfo.First().CenterXCoordinate * 100,
                                                   cameraMovementInfo.First().CenterYCoordinate * 100),
                                                   synthesisInfoForAnalysis.IDLineDirection);

                // 解析用画像のopencvでの座標を取得
                baseCoodinatePoint.X += analysisTargetImgRect.X;
                baseCoodinatePoint.Y += analysisTargetImgRect.Y;

                // 撮影位置から被写体の向きが反転しているかを判定
                bool isReverseData = IsReverseTarget(synthesisInfoForAnalysis.IDLineDirection, imageList);

                // 各方向に応じた移動量[μm]を取得
                AmountOfMovement amountOfMovement = GetAmount(synthesisInfoForAnalysis.IDLineDirection, isReverseData);

                // 移動量を画像上の座標に変換
                Point startLinePosLength = Coordinate.ConvertMicroMeterToCoordinate(new Point(amountOfMovement.StartLineX, amountOfMovement.StartLineY));
                Coordinate.ConvertMicroMeterToCoordinate(new Point(amountOfMovement.IDLineX, amountOfMovement.IDLineY));

                // デバッグ用画像保存
                SaveDebugImage(synthesisInfoForAnalysis.SynthesisImage, "before_Rotation");

                // 取得した画像を角度情報をもとに回転
                using Bitmap synthesisBitmap = synthesisInfoForAnalysis.SynthesisImage.ToBitmap();
                // The Mat is released as soon as the Bitmap copy exists, so SynthesisImage must
                // not be used after this point.
                synthesisInfoForAnalysis.SynthesisImage.Dispose();
                // The rotation result carries the rotated image together with its rotation centre
                // and translation. GetBasePointConsideringAngle needs those to carry the base
                // point onto the rotated image.
                RotationInfo rotationInfo = FormImageConverter.RotateBitmapFromCenter(synthesisBitmap,
                                                                                      synthesisInfoForAnalysis.Angle);

                // 回転前の画像と回転後の画像で、置かれている場所が異なるため補正を行う
                baseCoodinatePoint = GetBasePointConsideringAngle(rotationInfo, baseCoodinatePoint,
                                                                  synthesisInfoForAnalysis.Angle, synthesisInfoForAnalysis.IDLineDirection);

                // For vertical lines a base X more than 100 px away from the rotated image's
                // centre is snapped to that centre. For example, width 1000 gives centre 500, so X
                // 620 becomes 500 while X 580 is kept.
                if (synthesisInfoForAnalysis.IDLineDirection == IDLineDirection.Down ||
                    synthesisInfoForAnalysis.IDLineDirection == IDLineDirection.Up)
                {
                    int rotatedMarkCenterX = rotationInfo.Image.Width / 2;

                    // 画像の中心から大きく外れている場合は、画像の中心に合わせる
                    if (100 < Math.Abs(baseCoodinatePoint.X - rotatedMarkCenterX))
                    {
                        baseCoodinatePoint.X = rotatedMarkCenterX;
                    }
                }

                // 基準となる位置の確認デバッグ用
                Loggg.Info("---------------------------- Base Point -----------------------------------");
                Loggg.Info(string.Format("X : {0}", baseCoodinatePoint.X));
                Loggg.Info(string.Format("Y : {0}", baseCoodinatePoint.Y));
                Loggg.Info("---------------------------- Base Point -----------------------------------");

                // 回転した画像をMatにする
                using Mat srcMatRotated = rotationInfo.Image.ToMat();
                // Released once converted; only srcMatRotated and its binarized forms are used
                // from here on.
                rotationInfo.Image.Dispose();

                // 回転した画像に2値化を実施
                using Mat binaryAfterRotation = new Mat();

                // 白黒を反転しないと解析できないのでビット反転
                using Mat binarized = ConvertBinarization(srcMatRotated);
                // IsExistIDLine counts only bytes equal to 255, so this inverted image is the one
                // handed to SearchStartPos and the bit loop.
                Cv2.BitwiseNot(binarized, binaryAfterRotation);

                // デバッグ用画像保存
                SaveDebugImage(binaryAfterRotation, "binary");

                // 処理すると見た目がおかしくなるので複製して保存
                using Mat outputAnalyzed = srcMatRotated.Clone();

                // 線幅の半分だけ手前から探索する
                Point lineWidthPx = new Point(0, 0);
                // Masks start half a line width (8 px) before the expected line, on the axis the
                // bits advance along: Y for Up/Down, X otherwise, including Unknown.
                if (synthesisInfoForAnalysis.IDLineDirection == IDLineDirection.Up ||
                    synthesisInfoForAnalysis.IDLineDirection == IDLineDirection.Down)
                {
                    lineWidthPx.Y -= LINE_WIDTH_PX / 2;
                }
                else
                {
                    lineWidthPx.X -= LINE_WIDTH_PX / 2;
                }

                // スタートラインの位置を探索するためのマスク位置
                Point targetPoint = baseCoodinatePoint + startLinePosLength + lineWidthPx;

                // The three labels mark the band from SEARCH_AREA_START to SEARCH_AREA_END around
                // the start-line mask. They are drawn at a fixed X of 20 whatever the line
                // direction.
                if (isOutputImage)
                {
                    Cv2.PutText(outputAnalyzed, "++++++++++++++++++++++first area 1", new Point(20, targetPoint.Y + SEARCH_AREA_START), HersheyFonts.HersheyComplexSmall, 1.0, Scalar.White, 1, LineTypes.AntiAlias);
                    Cv2.PutText(outputAnalyzed, "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx", new Point(20, targetPoint.Y), HersheyFonts.HersheyComplexSmall, 1.0, Scalar.White, 1, LineTypes.AntiAlias);
                    Cv2.PutText(outputAnalyzed, "++++++++++++++++++++++first area 2", new Point(20, targetPoint.Y + SEARCH_AREA_END), HersheyFonts.HersheyComplexSmall, 1.0, Scalar.White, 1, LineTypes.AntiAlias);
                }

                // スタートラインの探索、見つからなかったら失敗
                var res_SearchStartPos = SearchStartPos(targetPoint, baseCoodinatePoint, startLinePosLength, lineWidthPx, synthesisInfoForAnalysis, amountOfMovement, binaryAfterRotation);
                // Item1 tells whether a start line was confirmed. Item2 is the offset along the
                // bit axis that put the mask onto it.
                if (res_SearchStartPos.Item1)
                {
                    // The offset moves only this first mask. The loop rebuilds every later mask
                    // from the base point and carries the offset on only if bit 0 finds a line,
                    // through adjustPoint.
                    targetPoint += res_SearchStartPos.Item2;
                }
                else
                {
                    Loggg.Error("Missing Start Line...");
                    SaveImage(outputAnalyzed);
                    return CreateResult(PhotographicResult.ResultCode.CannotDetectPattern, PhotographicResult.AnalysisStatus.Insufficient, 0);
                }

                // adjustPoint accumulates the drift corrections from every found line. before is
                // the last bit at which a line was found, so bit minus before measures how far the
                // masks have run without a correction.
                Point adjustPoint = new Point(0, 0);
                IDLineDirection idLineDirection = synthesisInfoForAnalysis.IDLineDirection;

                int adjustDiff = 0;
                int before = 0;
                int idResult = 0;
                bool isOutOfRange = false;

                // Each pass tests the current mask, records the bit, then rebuilds the next mask
                // from the base point. Errors therefore do not compound except through
                // adjustPoint, and the position computed after bit 25 is never tested.
                for (int bit = 0; bit < ID_LINE_MAX; bit++)
                {
                    Loggg.Debug(string.Format("x:{0}, y:{1}", targetPoint.X, targetPoint.Y));
                    if (isOutputImage)
                    {
                        Cv2.Circle(outputAnalyzed, targetPoint.X, targetPoint.Y, 3, Scalar.White, -1);
                        Cv2.PutText(outputAnalyzed, string.Format("bit{0}", bit), new Point(50, targetPoint.Y), HersheyFonts.HersheyComplexSmall, 1.0, Scalar.White, 1, LineTypes.AntiAlias);
                    }

                    // Leaving the binarized image ends the read as Insufficient rather than
                    // returning a partial ID.
                    if (binaryAfterRotation.Height < targetPoint.Y || binaryAfterRotation.Width < targetPoint.X)
                    {
                        Loggg.Error("Missing Images...");
                        SaveImage(outputAnalyzed);
                        return CreateResult(PhotographicResult.ResultCode.CannotDetectPattern, PhotographicResult.AnalysisStatus.Insufficient, 0);
                    }

                    if (targetPoint.Y < 0 || targetPoint.X < 0)
                    {
                        Loggg.Error("Missing Images...");
                        SaveImage(outputAnalyzed);
                        return CreateResult(PhotographicResult.ResultCode.CannotDetectPattern, PhotographicResult.AnalysisStatus.Insufficient, 0);
                    }
                    // loopCount widens both probe windows. For example, a line last found at bit 3
                    // and a probe at bit 6 gives 3, so the forward window becomes 33 px and the
                    // backward one 13 px. It is 0 at bit 0 and 1 on the bit right after a found
                    // line.
                    int loopCount = bit - before;

                    Loggg.Info(string.Format("bit : {0}", bit));
                    bool isExistIDLine = IsExistIDLine(binaryAfterRotation, targetPoint.Y, targetPoint.X, synthesisInfoForAnalysis.IDLineDirection, loopCount, ref isOutOfRange, ref adjustDiff);

                    // The bit is recorded before the out-of-range test, but an out-of-range probe
                    // discards the whole result in the next step anyway.
                    BitUtility.ChangeBit(ref idResult, bit, isExistIDLine);

                    // 画像外に探索が出て終了している
                    if (isOutOfRange)
                    {
                        Loggg.Error("Missing Images...");
                        SaveImage(outputAnalyzed);
                        return CreateResult(PhotographicResult.ResultCode.CannotDetectPattern, PhotographicResult.AnalysisStatus.Insufficient, 0);
                    }

                    // 線が見つかった場合は、見つかった位置のずれをマスクの位置に反映する
                    if (isExistIDLine)
                    {
                        // adjustDiff is only meaningful in this branch, because IsExistIDLine sets
                        // it to int.MinValue whenever it reports no line.
                        before = bit;
                        if (bit == 0)
                        {
                            // スタートラインの位置補正結果を用いる
                            adjustPoint = res_SearchStartPos.Item2;
                        }
                        else
                        {
                            // Later corrections add up, so each found line shifts all following
                            // masks by its offset from the mask start. For example, offsets 3 then
                            // -2 leave adjustPoint at 1 px along the bit axis.
                            if (idLineDirection == IDLineDirection.Up || idLineDirection == IDLineDirection.Down)
                            {
                                adjustPoint += new Point(0, adjustDiff);
                            }
                            else
                            {
                                adjustPoint += new Point(adjustDiff, 0);
                            }
                        }
                    }

                    // The next mask sits (bit + 1) ID pitches past the start line, then is shifted
                    // by adjustPoint. With the 2300 µm pitch, bit 0's successor is 2300 µm along
                    // and bit 4's is 11500 µm, each converted to pixels.
                    targetPoint = baseCoodinatePoint + startLinePosLength + lineWidthPx + adjustPoint + Coordinate.ConvertMicroMeterToCoordinate(
                        new Point(amountOfMovement.IDLineX * (bit + 1), amountOfMovement.IDLineY * (bit + 1))
                    );
                }

                SaveImage(outputAnalyzed);
                Loggg.Info("*** Barcode Analyze End ***");

                return CreateResult(PhotographicResult.ResultCode.NoProblem, PhotographicResult.AnalysisStatus.Success, idResult);
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("Failed Analyzing : ", ex);
                return CreateResult(PhotographicResult.ResultCode.CannotDetectPattern, PhotographicResult.AnalysisStatus.Failed, 0);
            }
        }

        /// <summary>
        /// Tries offsets from -25 to 30 px in 5 px steps along the bit axis, 12 candidates around
        /// the expected start line. It accepts the first candidate where a line is found and a
        /// second line also sits one ID pitch further on. The returned offset includes the drift
        /// IsExistIDLine reports for the first hit: candidate -10 with a reported drift of 4
        /// returns -6.
        /// </summary>
        private (bool, Point) SearchStartPos(Point targetPoint, Point analysisBasePoint, Point startLineAmountByPx, Point lineWidthAmount, SynthesisInfo synthesisInfoForAnalysis, AmountOfMovement amountOfMovement, Mat targetSource)
        {
            // スタートラインの位置を探索
            bool isFoundPos = false;
            bool isOutOfRange = false;
            int adjustDiff = int.MinValue;

            var idLineDirection = synthesisInfoForAnalysis.IDLineDirection;

            Point okIndex = new Point();
            for (int i = SEARCH_AREA_START; i <= SEARCH_AREA_END; i += 5)
            {
                // 線があるかどうかを探索する最初の場所を指定
                Point pos = new Point(targetPoint.X, targetPoint.Y);
                // okIndex is rebuilt for every candidate, so after a failed scan it holds whatever
                // the last candidate left; the caller reads it only when Item1 is true.
                okIndex = new Point(0, 0);

                // ID線の場所によって探索方向を切り替え
                if (idLineDirection == IDLineDirection.Up || idLineDirection == IDLineDirection.Down)
                {
                    okIndex += new Point(0, i);
                }
                else
                {
                    okIndex += new Point(i, 0);
                }

                pos += okIndex;

                if (IsExistIDLine(targetSource, pos.Y, pos.X, synthesisInfoForAnalysis.IDLineDirection, 0, ref isOutOfRange, ref adjustDiff))
                {
                    // ずれて認識してしまった分も探索の基準点に含める
                    if (idLineDirection == IDLineDirection.Up || idLineDirection == IDLineDirection.Down)
                    {
                        okIndex += new Point(0, adjustDiff);
                    }
                    else
                    {
                        okIndex += new Point(adjustDiff, 0);
                    }

                    // 次の線の位置にも線があればスタートラインとみなす
                    Point secondLinePos = analysisBasePoint + startLineAmountByPx + lineWidthAmount + okIndex + Coordinate.ConvertMicroMeterToCoordinate(new Point(amountOfMovement.IDLineX * 1, amountOfMovement.IDLineY * 1));
                    // The second line is located from the base point rather than from pos, so the
                    // drift just added to okIndex moves this check as well.
                    if (IsExistIDLine(targetSource, secondLinePos.Y, secondLinePos.X, synthesisInfoForAnalysis.IDLineDirection, 0, ref isOutOfRange, ref adjustDiff))
                    {
                        Loggg.Info(string.Format("Detect start line. ({0},{1}),pos={2}", pos.X, pos.Y, i));
                        isFoundPos = true;
                        break;
                    }
                }
            }

            return (isFoundPos, okIndex);

        }

        /// <summary>
        /// 認識結果を返り値用のクラスに変換
        /// </summary>
        /// <param name="resultCode">解析結果コード</param>
        /// <param name="status">解析ステータス</param>
        /// <param name="id">解析IDデータ</param>
        /// <returns></returns>
        private PhotographicResult.DetectIDResult CreateResult(PhotographicResult.ResultCode resultCode, PhotographicResult.AnalysisStatus status, int id)
        {
            return new PhotographicResult.DetectIDResult
            {
                ResultCode = resultCode,
                Status = status,
                IDData = id
            };
        }

        /// <summary>
        /// マーク撮影時に取得した画像から、解析用の一つの合成で用いる画像を作る。
        /// </summary>
        /// <param name="inputImageListCollection">マーク画像取得時取得した複数の画像データ</param>
        /// <returns>解析用の合成画像</returns>
        private SynthesisInfo SynthesizeImage(Dictionary<int, BarcodeShootingData> inputImageListCollection)
        {
            // Lays every shot on one canvas at offsets derived from the camera centre coordinates,
            // which are multiplied by 100 before the µm-to-pixel conversion. Along the direction
            // of travel each step adds the absolute distance, so tiles always advance. Across it
            // the signed difference is kept, and an initial shift absorbs a net drift.
            Loggg.Info("*** Synthesize Image Start ***");

            // Two shots are the minimum because the direction is taken from the first pair.
            if (inputImageListCollection.Count < 2)
            {
                Loggg.Info("Image Not Enough");
                return null;
            }

            List<BarcodeShootingData> imageList = inputImageListCollection.Select(x => x.Value).ToList();

            // Every tile rectangle uses the first shot's size. The canvas starts at that size and
            // grows by the step distances.
            int maxWidth = imageList[0].Image.Width;
            int maxHeight = imageList[0].Image.Height;

            // The stored angle is divided by 10 and truncated, so 905 becomes 90; all later
            // geometry treats the result as degrees.
            ushort deviceAngle = (ushort)(imageList[0].Angle / 10f);

            List<Bitmap> srcBmpList = new List<Bitmap>();
            List<Rectangle> rects = new List<Rectangle>();

            int synthSizeX = maxWidth;
            int synthSizeY = maxHeight;
            SynthesisDirection synthesisDirection = SynthesisDirection.Normal;
            IDLineDirection idLineDirection = IDLineDirection.Unknown;

            Point shiftPointForSynthesize = new Point(0, 0);
            Point diffPointForSynthesize = new Point(0, 0);
            Point preScannedPoint = new Point(0, 0);
            Point scannedPoint = new Point(0, 0);
            Point diffCalculationPointForSynthesize = new Point(0, 0);

            // Direction comes from the first two entries in the order the dictionary enumerates
            // them, not from sorted keys as in Analyze.
            Point point1 = new Point(imageList[0].CenterXCoordinate, imageList[0].CenterYCoordinate);
            Point point2 = new Point(imageList[1].CenterXCoordinate, imageList[1].CenterYCoordinate);
            (synthesisDirection, idLineDirection) = GetDirection(point1, point2);
            if (synthesisDirection == SynthesisDirection.Reverse)
            {
                // After reversal the perpendicular shift and the per-step differences below are
                // computed on the reversed order.
                imageList.Reverse();
            }

            int biasOfAssumedIDNumLineHorizontalWrittenByLaser = 0;
            // The perpendicular start shift is the positive part of first minus last on X for
            // vertical lines, or last minus first on Y otherwise. X centres running 3 to 1 give 2,
            // scaled to 200 and converted to pixels, while 1 to 3 gives 0.
            if (idLineDirection == IDLineDirection.Up || idLineDirection == IDLineDirection.Down)
            {
                biasOfAssumedIDNumLineHorizontalWrittenByLaser = imageList.First().CenterXCoordinate - imageList.Last().CenterXCoordinate;
                shiftPointForSynthesize.X = Coordinate.ConvertMicroMeterToCoordinate(new Point(GetShiftValue(biasOfAssumedIDNumLineHorizontalWrittenByLaser), 0) * 100).X;
            }
            else
            {
                biasOfAssumedIDNumLineHorizontalWrittenByLaser = imageList.Last().CenterYCoordinate - imageList.First().CenterYCoordinate;
                shiftPointForSynthesize.Y = Coordinate.ConvertMicroMeterToCoordinate(new Point(0, GetShiftValue(biasOfAssumedIDNumLineHorizontalWrittenByLaser)) * 100).Y;
            }

            int cnt = 0;
            foreach (BarcodeShootingData data in imageList)
            {
                scannedPoint.X = data.CenterXCoordinate;
                scannedPoint.Y = data.CenterYCoordinate;
                // The first shot contributes a zero step, so its tile sits at the initial shift;
                // each later step is measured from the previous shot.
                if (cnt != 0)
                {
                    diffCalculationPointForSynthesize = scannedPoint - preScannedPoint;
                }

                diffPointForSynthesize = Coordinate.ConvertMicroMeterToCoordinate(diffCalculationPointForSynthesize * 100);
                // The canvas grows by the absolute step on each axis, regardless of the signs kept
                // for placement.
                synthSizeX += Math.Abs(diffPointForSynthesize.X);
                synthSizeY += Math.Abs(diffPointForSynthesize.Y);

                // Only the along-travel component is forced positive here; the cross component
                // keeps its sign so tiles can drift sideways.
                diffPointForSynthesize = GetDifferencialPoint(idLineDirection, diffPointForSynthesize);

                shiftPointForSynthesize.X += diffPointForSynthesize.X;
                shiftPointForSynthesize.Y += diffPointForSynthesize.Y;

                using Bitmap shotBmp = data.Image.ToBitmap();
                // The decoded bitmap is copied so the temporary can be disposed at once. The
                // copies are disposed after BinarizeAndCombine has drawn them.
                srcBmpList.Add(new Bitmap(shotBmp));

                // Each rectangle's origin is the running shift, so rects[i] is where tile i lands;
                // Analyze reads the last one.
                rects.Add(new Rectangle(shiftPointForSynthesize.X, shiftPointForSynthesize.Y, maxWidth, maxHeight));
                preScannedPoint = scannedPoint;
                cnt++;
            }

            // Computed from the unreversed dictionary, since the test only asks whether any centre
            // is negative.
            bool isReverseData = IsReverseTarget(idLineDirection, inputImageListCollection);

            Mat synImage = BinarizeAndCombine(srcBmpList, rects, synthSizeX, synthSizeY, isReverseData);
            foreach (var srcBmp in srcBmpList)
            {
                srcBmp.Dispose();
            }

            SynthesisInfo synthesisInfo = new SynthesisInfo()
            {
                SynthesisImage = synImage,
                Rects = rects,
                SynthesisDirection = synthesisDirection,
                IDLineDirection = idLineDirection,
                OneImageWidth = maxWidth,
                OneImageHeight = maxHeight,
                Angle = deviceAngle
            };

            Loggg.Info("---------------------------- Synthesize Infomation ----------------------------");
            Loggg.Info(string.Format("SynthesisDirection : {0}", synthesisDirection));
            Loggg.Info(string.Format("IDLineDirection : {0}", idLineDirection));
            Loggg.Info(string.Format("OneImageWidth : {0}", maxWidth));
            Loggg.Info(string.Format("OneImageHeight : {0}", maxHeight));
            Loggg.Info(string.Format("Angle : {0}", deviceAngle));
            Loggg.Info("---------------------------- Synthesize Infomation ----------------------------");
            Loggg.Info("*** Synthesize Image End ***");
            return synthesisInfo;
        }

        /// <summary>
        /// 取得バーコード画像が、被写体の全体像に対して反転しているか？を確認する
        /// </summary>
        /// <param name="imageList">マーク取得時の撮影データ</param>
        /// <param name="idLineDirection">被写体上のID線の方向</param>
        private bool IsReverseTarget(IDLineDirection idLineDirection, Dictionary<int, BarcodeShootingData> imageList)
        {
            // Scans all shots once and notes whether any centre X and any centre Y is negative. It
            // returns the flag for the axis the bits run along: Y for Up/Down, X otherwise. Y
            // centres 5 and -1 with vertical lines give true; an empty dictionary gives false.
            bool isOkPlusX = false;
            bool isOkPlusY = false;

            foreach (var dictionary in imageList)
            {
                if (isOkPlusX == false)
                {
                    isOkPlusX = dictionary.Value.CenterXCoordinate < 0;
                }
                if (isOkPlusY == false)
                {
                    isOkPlusY = dictionary.Value.CenterYCoordinate < 0;
                }
            }

            if (idLineDirection == IDLineDirection.Down || idLineDirection == IDLineDirection.Up)
            {
                return isOkPlusY;
            }
            else
            {
                return isOkPlusX;
            }
        }
        

        /// <summary>
        /// 回転したら、回転前の画像を前提とした座標系とずれるので位置を補正する
        /// </summary>
        /// <param name="rInfo">回転結果</param>
        /// <param name="markPoint">座標系上でのマーク位置</param>
        /// <param name="angle">回転角度[度]</param>
        /// <param name="idLineDirection">ID線の方向</param>
        /// <returns>回転後の画像に対して、カメラ位置を補正した場所</returns>
        private Point GetBasePointConsideringAngle(RotationInfo rInfo, Point markPoint,
                                                   float angle, IDLineDirection idLineDirection)
        {
            // Angles of 0 and 180 need no correction. Angles above 180 are mirrored, so 270
            // becomes 90. The signs come from the quadrant of the point relative to the rotation
            // centre.
            Loggg.Info("*** Get BasePoint Start ***");

            if (angle == 0 || angle == 180)
            {
                return markPoint;
            }

            if (angle > 180)
            {
                angle = 360 - angle;
            }

            // movedVec supplies only the signs; the distance below is its length.
            Point movedVec = markPoint - rInfo.CenterPoint;

            // 回転中心からマーク位置までの距離
            double markPointFromSelectedCenterOutOfRotation =
                Math.Sqrt(Math.Pow(rInfo.CenterPoint.X - markPoint.X, 2) + Math.Pow(rInfo.CenterPoint.Y - markPoint.Y, 2));

            // 角度の換算
            double digreeToRadian = angle * Math.PI / 180;

            // X用、Y用算出結果保持変数
            int resultTruePosition_X = 0;
            int resultTruePosition_Y = 0;

            // 回転中心から見たマーク位置の向きで符号を決める
            int xReverceMark = movedVec.X >= 0 ? -1 : 1; // Xマイナス用係数
            int yReverceMark = movedVec.Y >= 0 ? 1 : -1; // Yマイナス用係数

            // For vertical lines X moves across the axis by distance times sine, while Y is placed
            // at distance plus TranslateY plus 8 px from the centre. Example with mark (500, 300),
            // centre (400, 400), angle 90 and zero translation: distance is 141.42 and both signs
            // are -1, so X = 500 - 141 = 359 and Y = 400 - 149 = 251.
            if (idLineDirection == IDLineDirection.Up || idLineDirection == IDLineDirection.Down)
            {
                resultTruePosition_X = (int)(markPointFromSelectedCenterOutOfRotation * Math.Sin(digreeToRadian)) * xReverceMark
                                        + markPoint.X + (int)rInfo.TranslateX;

                resultTruePosition_Y = (int)(markPointFromSelectedCenterOutOfRotation + rInfo.TranslateY + LINE_WIDTH_PX / 2) * yReverceMark
                                        + rInfo.CenterPoint.Y;
            }
            else
            {
                // The horizontal branch mirrors the vertical one with X and Y swapped.
                resultTruePosition_X = (int)(markPointFromSelectedCenterOutOfRotation + rInfo.TranslateX + LINE_WIDTH_PX / 2) * xReverceMark
                                    + rInfo.CenterPoint.X;

                resultTruePosition_Y = (int)(markPointFromSelectedCenterOutOfRotation * Math.Sin(digreeToRadian)) * yReverceMark
                                       + markPoint.Y + (int)rInfo.TranslateY;
            }


            Loggg.Info("*** Get BasePoint End ***");

            return new Point
            {
                X = resultTruePosition_X,
                Y = resultTruePosition_Y
            };
        }


#region Proc


        /// <summary>
        /// 各画像を２値化して、一つの画像に合成する
        /// </summary>
        /// <param name="srcBmpList">NOTE: DrawImageで取り出した場合、Disposeされてしまう</param>
        /// <returns></returns>
        private Mat BinarizeAndCombine(List<Bitmap> srcBmpList, List<Rectangle> rects, int px, int py, bool isReverseData)
        {
            using Bitmap synBmp = new Bitmap(px, py);
            // All tiles are binarized with one threshold taken from a single tile and with the
            // colour mode of the first tile. They are then drawn into their rectangles on a fresh
            // px by py bitmap; areas no tile covers keep that bitmap's initial pixels.
            Graphics gSyn = Graphics.FromImage(synBmp);

            Mat tmp = null;
            using Mat firstMat = srcBmpList[0].ToMat();
            var isColor = BasicProcessing.IsColorImage(firstMat);
            // Index 0 and Count - 1 are the first and last tiles in layout order, since rects and
            // srcBmpList were filled together.
            var firstIdx = isReverseData ? 0 : rects.Count - 1;
            using Mat thresholdMat = srcBmpList[firstIdx].ToMat();
            var threshold = GetBinarizeThreshold(thresholdMat, isColor);

            for (int i = 0; i < rects.Count; i++)
            {
                using Mat srcMat = srcBmpList[i].ToMat();

                // 画素単位のデータなので2値画像に疲れる
                if (!isColor)
                {
                    tmp = TemplateMatching.ConvertImageForTemplateMatching(srcMat, threshold);
                }
                else
                {
                    tmp = TemplateMatching.ConvertImageForTemplateMatchingForHsv(srcMat, threshold);
                }


                using Bitmap tileBmp = tmp.ToBitmap();
                // DrawImage scales each tile into its rectangle, and later tiles overwrite earlier
                // ones where rectangles overlap.
                gSyn.DrawImage(tileBmp, rects[i]);
                tmp.Dispose();
            }

            gSyn.Dispose();

            return synBmp.ToMat();
        }

        /// <summary>
        /// Manual mode returns DetectionRange as it stands. Auto mode runs the conversion only for
        /// the threshold it reports and disposes the converted image at once.
        /// </summary>
        private double GetBinarizeThreshold(Mat src, bool isColor)
        {
            double threshold = -1;
            var cond = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            bool isAuto = cond?.AutoAdjustmentDetectionArea ?? true;
            // DetectionRange falls back to 0 when no condition is loaded, but auto mode applies in
            // that case anyway.
            int manualThreshold = cond?.DetectionRange ?? 0;

            // Manual Mode
            if(isAuto == false) { return manualThreshold; }

            // Auto Mode
            if (!isColor)
            {
                OBSCURAS.ImageProcessing.TemplateMatching.ConvertImageForTemplateMatching(src, out threshold).Dispose();
            }
            else
            {
                OBSCURAS.ImageProcessing.TemplateMatching.ConvertImageForTemplateMatchingForHsv(src, out threshold).Dispose();
            }

            return threshold;
        }

        /// <summary>
        /// Uses the same manual/auto selection as GetBinarizeThreshold, but on the rotated canvas.
        /// In auto mode its threshold is therefore worked out again from that image rather than
        /// reused from the tiles. The 128 start value only serves as the out target. The caller
        /// owns the returned Mat.
        /// </summary>
        private Mat ConvertBinarization(Mat src)
        {
            double threshold = 128;
            var cond = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;

            bool isAuto = cond?.AutoAdjustmentDetectionArea ?? true;
            int manualThreshold = cond?.DetectionRange ?? 0;

            // 画素単位のデータなので2値画像に疲れる
            Mat result = null;

            // カラー画像かどうかを判定する
            if (!BasicProcessing.IsColorImage(src))
            {
                // グレースケール向けの処理

                // セミオート
                if (isAuto)
                {
                    result = OBSCURAS.ImageProcessing.TemplateMatching.ConvertImageForTemplateMatching(src, out threshold);
                }
                // マニュアル
                else
                {
                    result = OBSCURAS.ImageProcessing.TemplateMatching.ConvertImageForTemplateMatching(src, manualThreshold);
                }

            }
            else
            {
                // カラー向けの処理

                // セミオート
                if (isAuto)
                {
                    result = OBSCURAS.ImageProcessing.TemplateMatching.ConvertImageForTemplateMatchingForHsv(src, out threshold);
                }
                // マニュアル
                else
                {
                    result = OBSCURAS.ImageProcessing.TemplateMatching.ConvertImageForTemplateMatchingForHsv(src, manualThreshold);
                }
            }

            return result;
        }

        /// <summary>
        /// スタートラインの横ズレ量を調査する
        /// </summary>
        /// <param name="diff">見かけの差分</param>
        /// <returns>横ズレ量</returns>
        private int GetShiftValue(int diff)
        {
            // Returns the positive part of diff: 7 gives 7, while 0 and -3 give 0.
            int ShiftValueByDistanceStartLineBetweenID = 0;
            if (diff > 0)
            {
                ShiftValueByDistanceStartLineBetweenID = Math.Abs(diff);
            }

            return ShiftValueByDistanceStartLineBetweenID;
        }

        /// <summary>
        /// X,Yの方向に向かって進んでいるか？を判断し、Indexにつけるべきを算出する
        /// </summary>
        /// <param name="diff">XY値の移動量</param>
        /// <param name="direction">Stageの方向</param>
        /// <returns>進む方向の移動量を絶対値にしたPoint</returns>
        private Point GetDifferencialPoint(IDLineDirection direction, Point diff)
        {
            // Makes the step along the bit axis non-negative (Y for Up/Down, X otherwise) and
            // keeps the sign across it. For example, (-4, -30) with Up becomes (-4, 30).
            Point cutDiff = new Point();
            if (direction == IDLineDirection.Up || direction == IDLineDirection.Down)
            {
                cutDiff.X = diff.X;
                cutDiff.Y = Math.Abs(diff.Y);
            }
            else
            {
                cutDiff.X = Math.Abs(diff.X);
                cutDiff.Y = diff.Y;
            }

            return cutDiff;
        }

        /// <summary>
        /// 線を探す起点となるPointを決定する
        /// NOTE: 目標としているバーコードが画像中央にない場合にはここでズレる可能性が高くなる
        /// ここのズレがそのままID抽出のズレになるので注意
        /// </summary>
        private Point GetBasePoint(float angleDigree, Point centerByMicrometer, IDLineDirection idLineDirection)
        {
            // Takes the camera centre's distance from the origin, less the 5000 µm start-line
            // distance, and splits it by the angle. Sine goes across the bit axis and cosine along
            // it; the result is signed by the centre's quadrant and converted to pixels. Centre
            // (0, 30000), angle 0, Up gives distance 25000 and (0, 25000) µm; a negative centre Y
            // would make it -25000.
            Point positionByMicroMeter = new Point(0, 0);
            double distanceByMicroMeter = Math.Sqrt(Math.Pow(centerByMicrometer.X, 2) + Math.Pow(centerByMicrometer.Y, 2)) - AMOUNT_START_LINE;
            if (angleDigree > 180)
            {
                angleDigree = 360 - angleDigree;
            }

            double digreeToRadian = angleDigree * Math.PI / 180;
            int baseCoodinateDistancePositionX = 0;
            int baseCoodinateDistancePositionY = 0;
            int xReverceMark = centerByMicrometer.X >= 0 ? -1 : 1;
            int yReverceMark = centerByMicrometer.Y >= 0 ? 1 : -1;

            if (idLineDirection == IDLineDirection.Up || idLineDirection == IDLineDirection.Down)
            {
                baseCoodinateDistancePositionX = (int)(distanceByMicroMeter * Math.Sin(digreeToRadian));
                baseCoodinateDistancePositionY = (int)(distanceByMicroMeter * Math.Cos(digreeToRadian));
            }
            else
            {
                baseCoodinateDistancePositionX = (int)(distanceByMicroMeter * Math.Cos(digreeToRadian));
                baseCoodinateDistancePositionY = (int)(distanceByMicroMeter * Math.Sin(digreeToRadian));
            }

            positionByMicroMeter.X = baseCoodinateDistancePositionX * xReverceMark;
            positionByMicroMeter.Y = baseCoodinateDistancePositionY * yReverceMark;
            return Coordinate.ConvertMicroMeterToCoordinate(positionByMicroMeter);
        }

        /// <summary>
        /// IDの線を探す
        /// </summary>
        /// <param name="src"></param>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="direction"></param>
        /// <param name="bitDiff"></param>
        /// <param name="isOutOfRange">画像の領域外まで探索を行ってしまったかどうか</param>
        /// <param name="marskPositionGapCompensationValueByPx">マスク位置補正用の調査距離</param>
        /// <returns>線があれば真</returns>
        private unsafe bool IsExistIDLine(Mat src, int row, int column, IDLineDirection direction, int bitDiff, ref bool isOutOfRange, ref int marskPositionGapCompensationValueByPx)
        {
            // Reads the Mat as one byte per pixel with rows Width bytes apart. It probes forward
            // from (row, column) over SEARCH_AREA_END + bitDiff pixels and backward over
            // MARK_LENGTH + bitDiff pixels along the bit axis. The out offset is the first forward
            // hit, replaced by minus the farthest backward hit if any, or int.MinValue when no
            // line is judged present. Unknown direction probes nothing and returns false.
            isOutOfRange = false;

            int distanceSearchWideMask = SEARCH_AREA_END + bitDiff;
            // 探索時のID線の後列調査距離
            int distanceSearchPastMask = MARK_LENGTH + bitDiff;

            byte* bySrc = src.DataPointer;
           
            int width = src.Width;
            bool isExistIDLine = false;
            int blackPointCount = 0;
            int blackPointCountByFirst = 0;

            // 画像を1次元で表した場合の処理を実施する。
            // rowは行、columnは特定の行内の画素を指す
            int startRowIdNum = row * width;
            // Indices below zero or at or beyond Width * Height are refused by IsDetectLineColor
            // and raise isOutOfRange.
            int ALL_SIZE = src.Width * src.Height;

            if (direction == IDLineDirection.Up || direction == IDLineDirection.Down)
            {
                // 探索位置を左右にずらして調べるための係数（-1～1）
                int adjustCurrentRowWideMaskForID = -1;

                // Makes up to three passes at column offsets -15, 0 and +15 px. The loop stops at
                // the first pass judged a line or once any index has left the image. Each pass
                // restarts its counts and offset.
                while (isExistIDLine == false && adjustCurrentRowWideMaskForID < 2 && isOutOfRange == false)
                {
                    marskPositionGapCompensationValueByPx = int.MinValue;
                    blackPointCount = 0;
                    blackPointCountByFirst = 0;

                    // 係数に応じて探索位置を15pxずつずらす
                    int compensateID = 15 * adjustCurrentRowWideMaskForID++;

                    // 線1つ目を探す
                    for (int first = 0; first < distanceSearchWideMask; first++)
                    {
                        // The forward probe walks down the column one row per step by adding
                        // width; with row 100, first 4 reads row 104.
                        int idx = startRowIdNum + column + first * width + compensateID;
                        if (IsDetectLineColor(bySrc, idx, ALL_SIZE, ref isOutOfRange))
                        {
                            blackPointCount++;

                            if (marskPositionGapCompensationValueByPx == int.MinValue)
                            {
                                marskPositionGapCompensationValueByPx = first;
                            }
                        }
                    }

                    // The forward count is kept apart so JudgeLine can accept a line from the
                    // forward window alone.
                    blackPointCountByFirst = blackPointCount;

                    // 線探し時の最初の線後の調査
                    for (int second = 1; second <= distanceSearchPastMask; second++)
                    {
                        // The backward probe walks up from the row above the mask. Each hit
                        // overwrites the offset, so hits 2 and 3 rows back leave -3.
                        int idx = startRowIdNum + column - second * width + compensateID;
                        if (IsDetectLineColor(bySrc, idx, ALL_SIZE, ref isOutOfRange))
                        {
                            blackPointCount++;
                            marskPositionGapCompensationValueByPx = -second;
                        }
                    }

                    isExistIDLine = JudgeLine(isExistIDLine, blackPointCount, blackPointCountByFirst);
                }
            }
            // IDの線探し方向が左右の場合
            else if (direction == IDLineDirection.Left || direction == IDLineDirection.Right)
            {
                // Horizontal lines get a single pass along the row. The forward offset is measured
                // from column, so a first hit at column + 5 gives 5.
                marskPositionGapCompensationValueByPx = int.MinValue;

                // 開始位置からSEARCH_AREA_ENDの位置まで探索する
                for (int first = column; first < column + distanceSearchWideMask; first++)
                {
                    int idx = startRowIdNum + first;

                    if (IsDetectLineColor(bySrc, idx, ALL_SIZE, ref isOutOfRange))
                    {
                        blackPointCount++;

                        if (marskPositionGapCompensationValueByPx == int.MinValue)
                        {
                            marskPositionGapCompensationValueByPx = first - column;
                        }
                    }
                }

                blackPointCountByFirst = blackPointCount;

                for (int second = 1; second <= distanceSearchPastMask; second++)
                {
                    // The backward probe reads leftward from the pixel before column, keeping the
                    // farthest hit as the negative offset.
                    int idx = startRowIdNum + column - second;

                    if (IsDetectLineColor(bySrc, idx, ALL_SIZE, ref isOutOfRange))
                    {
                        blackPointCount++;
                        marskPositionGapCompensationValueByPx = -second;
                    }
                }

                isExistIDLine = JudgeLine(isExistIDLine, blackPointCount, blackPointCountByFirst);
            }

            if (isExistIDLine == false)
            {
                // 存在しない場合は、意味がないパラメータなので、最小値にしておく
                marskPositionGapCompensationValueByPx = int.MinValue;
            }

            Loggg.Info(string.Format("LineExist : {0}", isExistIDLine));

            return isExistIDLine;
        }

        /// <summary>
        /// 検出した画素数から線の有無を判定する
        /// </summary>
        /// <param name="isExistIDLine"></param>
        /// <param name="blackPointCount"></param>
        /// <param name="blackPointCountByFirst"></param>
        /// <returns></returns>
        private static bool JudgeLine(bool isExistIDLine, int blackPointCount, int blackPointCountByFirst)
        {
            // 最初の探索範囲で見つかった画素の割合で判定
            if (blackPointCountByFirst / (double)LINE_WIDTH_PX >= EXISTENCE_RATE)
            {
                // A line needs coverage of at least 0.4 of the 16 px width, which means 7 pixels:
                // 6/16 = 0.375 fails and 7/16 = 0.4375 passes. The count can come from the forward
                // window alone or from forward and backward together. An incoming true is passed
                // through.
                isExistIDLine = true;
            }
            // 後列の調査結果も含めた画素の割合で判定
            else if (blackPointCount / (double)LINE_WIDTH_PX >= EXISTENCE_RATE)
            {
                isExistIDLine = true;
            }

            return isExistIDLine;
        }

        /// <summary>
        /// Sets isOutOfRange for a negative index and otherwise reports whether that byte is
        /// exactly 255.
        /// </summary>
        private unsafe bool IsDetectLineColorWithWideSerch(byte* bySrc, int point, ref bool isOutOfRange)
        {

            if (point < 0)
            {
                Loggg.Error($"Out of Rage. : { point }");
                isOutOfRange = true;

                return false;
            }

            return bySrc[point] == 255;
        }

        

        /// <summary>
        /// 指定された座標の画素が白色か
        /// </summary>
        /// <param name="bySrc"></param>
        /// <param name="point"></param>
        /// <param name="maxPoint"></param>
        /// <param name="isOutOfRange"></param>
        /// <returns>白色ならば真</returns>
        private unsafe bool IsDetectLineColor(byte* bySrc, int point, int maxPoint, ref bool isOutOfRange)
        {

            // Any index outside [0, maxPoint) counts as a non-line pixel and sets isOutOfRange, so
            // maxPoint must be the buffer's pixel count. Only exactly 255 counts as line colour.
            if (point < 0 || maxPoint <= point)
            {
                Loggg.Error($"Out of Rage. : { point }");
                isOutOfRange = true;

                return false;
            }

            return bySrc[point] == 255;
        }

        /// <summary>
        /// 2点が与えられた際に、左右どちらにずれているのか、上下どちらにずれているのかを判定する
        /// </summary>
        /// <param name="p1">画像情報①</param>
        /// <param name="p2">画像情報②</param>
        private (SynthesisDirection, IDLineDirection) GetDirection(Point p1, Point p2)
        {
            // The axis with the larger displacement from p1 to p2 wins. +X gives Normal/Right, -X
            // Reverse/Left, +Y Reverse/Up and -Y Normal/Down, so (0,0) to (0,5) is Reverse/Up.
            // Equal magnitudes, including identical points, leave Normal/Unknown. For Unknown,
            // GetAmount yields zero offsets and IsExistIDLine never finds a line, so Analyze ends
            // as Insufficient.
            SynthesisDirection synthesisDirection = SynthesisDirection.Normal;
            IDLineDirection direction = IDLineDirection.Unknown;

            Point differencePoint = new Point(p2.X - p1.X, p2.Y - p1.Y);

            int xReverce = Math.Sign(differencePoint.X);
            int yReverce = Math.Sign(differencePoint.Y);

            if (Math.Abs(differencePoint.X) > Math.Abs(differencePoint.Y))
            {
                if (xReverce == 1)
                {
                    synthesisDirection = SynthesisDirection.Normal;
                    direction = IDLineDirection.Right;
                }
                if (xReverce == -1)
                {
                    synthesisDirection = SynthesisDirection.Reverse;
                    direction = IDLineDirection.Left;
                }
            }
            else if (Math.Abs(differencePoint.Y) > Math.Abs(differencePoint.X))
            {
                if (yReverce == 1)
                {
                    synthesisDirection = SynthesisDirection.Reverse;
                    direction = IDLineDirection.Up;
                }
                if (yReverce == -1)
                {
                    synthesisDirection = SynthesisDirection.Normal;
                    direction = IDLineDirection.Down;
                }
            }

            return (synthesisDirection, direction);

        }

        /// <summary>
        /// ID線の方向によって、スタートライン位置、IDライン位置までの移動量[μm]を求める
        /// </summary>
        private AmountOfMovement GetAmount(IDLineDirection direction, bool isReverseData)
        {
            // For reversed data the direction is flipped before the offsets are chosen. Up with
            // isReverseData therefore yields the Down values: +5000 µm to the start line and +2300
            // µm per ID line on Y. Unknown matches no case and returns all zeros.
            AmountOfMovement ret = new AmountOfMovement();

            if (isReverseData)
            {
                switch (direction)
                {
                    case IDLineDirection.Up:
                        direction = IDLineDirection.Down;
                        break;
                    case IDLineDirection.Down:
                        direction = IDLineDirection.Up;
                        break;
                    case IDLineDirection.Right:
                        direction = IDLineDirection.Left;
                        break;
                    case IDLineDirection.Left:
                        direction = IDLineDirection.Right;
                        break;
                }
            }
            switch (direction)
            {
                case IDLineDirection.Up:
                    ret.StartLineY = AMOUNT_START_LINE * -1;
                    ret.IDLineY = AMOUNT_ID_LINE * -1;
                    break;
                case IDLineDirection.Down:
                    ret.StartLineY = AMOUNT_START_LINE;
                    ret.IDLineY = AMOUNT_ID_LINE;
                    break;
                case IDLineDirection.Left:
                    ret.StartLineX = AMOUNT_START_LINE * -1;
                    ret.IDLineX = AMOUNT_ID_LINE * -1;
                    break;
                case IDLineDirection.Right:
                    ret.StartLineX = AMOUNT_START_LINE;
                    ret.IDLineX = AMOUNT_ID_LINE;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// デバッグ用画像保存（何も保存しない）
        /// </summary>
        /// <param name="src">対象画像</param>
        /// <param name="prefix">処理名称</param>
        private void SaveDebugImage(Mat src, string prefix = "")
        {
        }

        /// <summary>
        /// Writes only when the IsSaved setting is on and the image folder exists. The file is
        /// named from the local time to the millisecond.
        /// </summary>
        private void SaveImage(Mat src)
        {
            if (OBSCURAS.Json.AppSettingJson.GetAppSettingRoot().AppSetting.IsSaved)
            {
                string name = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                string savePath = Path.Combine(IMAGE_PATH, name + ".bmp");
                if (Directory.Exists(IMAGE_PATH))
                {
                    src.SaveImage(savePath);
                }
            }
        }

#endregion Proc
    }
}
