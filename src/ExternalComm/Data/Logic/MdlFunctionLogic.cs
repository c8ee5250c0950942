/*
 * Carries out a function command from the machine: it takes or simulates a camera image, runs the
 * analysis that the command's process code selects, and writes the outcome into the
 * ShootingDataStocker entry for the request's shooting ID. Execute is the entry point. For mark,
 * calibration and barcode shots it first records the capture result with SetAfterResultData, then
 * hands the image to a method that finishes on a Task.Run worker and writes the final result code
 * and pattern data later. Most writes to shooting entries, and every write to the static angle
 * store, happen under ShootingDataStocker.ObjStatusLock. The angle and coordinates found on a base
 * mark are kept across requests in ExcecuteParameter and fed to later detections of the same
 * pattern group, and edge results can be sent to a form and written back later through
 * SetDetectEdgeResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using OBSCURAS.Calibration;
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ExternalComm.Data.Pattern;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.ExternalComm.Data.Response;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.Mark;
using OBSCURAS.Properties;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace OBSCURAS.ExternalComm.Data.Logic
{
    /// <summary>
    /// Each instance serves one request. data, resType, process, position and deviceCode come from
    /// MdlBaseLogic, and every byte offset read here is into data.Param.variableData. Execute
    /// returns nothing; its results are written into shared entries of ShootingDataStocker and
    /// TeachingDataStocker.
    /// </summary>
    internal class MdlFunctionLogic : MdlBaseLogic
    {
        //撮影前検出のパラメータ格納クラス
        private class ExcecuteParameter
        {
            /// <summary>
            /// patternID is the pattern whose result last reset the store. sameValue is that
            /// pattern's group key from MakePartternSameValue, kept so that FindAngle compares
            /// groups rather than exact IDs.
            /// </summary>
            private CommonValue.PatternID patternID;
            private int sameValue;
            /// <summary>
            /// angle holds the value passed to ResetAngle. SetAfterResultData passes
            /// (int)retDto.Angle, so any fraction is dropped before storage, and ExecuteMartk
            /// divides the value by 10.0 when it reads it.
            /// </summary>
            private double angle;
            /// <summary>
            /// xCoord and yCoord change only through SetCoordinate, from key-corner and base
            /// results with the angle flag on. Edge results reset the angle but leave these values
            /// as they were.
            /// </summary>
            private int xCoord;
            private int yCoord;

            /// <summary>
            /// Returns the stored angle only when the current pattern is in the same group as the
            /// stored one, and 0.0 otherwise. Example: after an OutLowLeft result stores 30, a
            /// later OutUpRight (group 1) gets 30, while InUpRight (group 5) gets 0.0.
            /// </summary>
            public double FindAngle(CommonValue.PatternID nowPatternID)
            {
                if (ValidateSamePatternForAngle(nowPatternID))
                {
                    return angle;
                }
                else
                {
                    return 0.0;
                }
            }

            public int GetXCoodinate()
            {
                return xCoord;
            }

            public int GetYCoodinate()
            {
                return yCoord;
            }

            public CommonValue.PatternID GetPatternID()
            {
                return patternID;
            }

            /// <summary>
            /// Replaces pattern, group key and angle together, so FindAngle never compares against
            /// a group left over from a different result. Coordinates are not touched.
            /// </summary>
            public void ResetAngle(CommonValue.PatternID nowPatternID, double nowAngle)
            {
                patternID = nowPatternID;
                sameValue = MakePartternSameValue(nowPatternID);
                angle = nowAngle;
            }

            public void SetCoordinate(int x, int y)
            {
                xCoord = x;
                yCoord = y;
            }

            private bool ValidateSamePatternForAngle(CommonValue.PatternID nowPatternID)
            {
                // Equality of group keys, not of pattern IDs, decides the match.
                return MakePartternSameValue(nowPatternID) == sameValue;
            }

            /// <summary>
            /// Maps a pattern ID to a group key, and patterns that share a key share the stored
            /// angle. MarkChip patterns and edge patterns both return 15, so they count as one
            /// group. Anything not listed, such as OutMiddle, InMiddle or Still, falls into key 0.
            /// </summary>
            private int MakePartternSameValue(CommonValue.PatternID nowPatternID)
            {
                int retValue = 0;

                switch (nowPatternID)
                {
                    //グループ1
                    case CommonValue.PatternID.OutLowLeft:
                    case CommonValue.PatternID.OutLowRight:
                    case CommonValue.PatternID.OutUpLeft:
                    case CommonValue.PatternID.OutUpRight:
                        retValue = 1;
                        break;
                    //グループ2
                    case CommonValue.PatternID.InLowLeft:
                    case CommonValue.PatternID.InLowRight:
                    case CommonValue.PatternID.InUpLeft:
                    case CommonValue.PatternID.InUpRight:
                        retValue = 5;
                        break;
                    //グループ3
                    case CommonValue.PatternID.CircleTrimMarkBase:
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
                        retValue = 11;
                        break;
                    //グループ4
                    case CommonValue.PatternID.SquareTrimMarkBase:
                    case CommonValue.PatternID.SquareTrimMark:
                        retValue = 13;
                        break;
                    //グループ5
                    case CommonValue.PatternID.MarkChipBase:
                    case CommonValue.PatternID.MarkChip:
                        retValue = 15;
                        break;
                    //グループ6
                    case CommonValue.PatternID.EdgeLowLeft:
                    case CommonValue.PatternID.EdgeLowRight:
                    case CommonValue.PatternID.EdgeUpLeft:
                    case CommonValue.PatternID.EdgeUpRight:
                    case CommonValue.PatternID.XEdge:
                    case CommonValue.PatternID.YEdge:
                        retValue = 15;
                        break;
                    //グループ7
                    case CommonValue.PatternID.IDCode:
                        retValue = 30;
                        break;
                    //グループ0（その他）
                    default:
                        // Still, which the calibration reset stores, also lands here. After that
                        // reset every group-0 pattern matches but reads an angle of 0.0, and
                        // patterns in other groups read 0.0 through the mismatch.
                        retValue = 0;
                        break;
                }
                return retValue;
            }

        }

        //撮影前検出のパラメータ格納クラスのインスタンス生成
        private static ExcecuteParameter BeforeExecParam = new ExcecuteParameter();


        /// <summary>
        /// Only forwards to MdlBaseLogic. The angle store BeforeExecParam is static, so it outlives
        /// each instance and carries results from one request to the next for the life of the
        /// process.
        /// </summary>
        public MdlFunctionLogic(MdlRequestBase data, byte resType) : base(data, resType)
        {

        }

        /// <summary>
        /// 機能コマンド処理実施
        /// </summary>
        public override void Execute()
        {
            // rc starts as BeingCalculated, which ToShot also returns on a good capture. The
            // branches below treat that value as the signal to go on and analyze.
            PhotographicResult.ResultCode rc = PhotographicResult.ResultCode.BeingCalculated;

            // Only a resType of 10 is handled. Any other value returns before a shot is taken or
            // any holding data is touched.
            if (resType != 10)
            {
                return;
            }
            // process is the request's byte cast to the process code enum. Values with no named
            // member fall to default and do nothing.
            switch ((MdlCommandConst.ExecuteShootingProcessCode)process)
            {
                case MdlCommandConst.ExecuteShootingProcessCode.ShootingExecution:
                    // ToShot returns the image through source, which stays null on a connection
                    // error. Analysis below runs only while rc is still BeingCalculated, so source
                    // is not used in the failing cases.
                    rc = ToShot(out var source);

                    // Writes the capture result into the shooting entry first, so a failed capture
                    // is reported even though no analysis follows. On success the entry reads
                    // BeingCalculated until the worker overwrites it.
                    SetAfterResultData(rc);

                    // The null-conditional chain makes a missing root or ApiCondition count the
                    // same as a missing CalibrationSize. In that case the listed mark and edge
                    // patterns are answered at once with OutOfForcus, replacing even a
                    // ConnectionError or CameraError from ToShot. Patterns outside the list, such
                    // as IDCode or CalibrationPattern, go on as usual.
                    if (ApiConditionJson._ApiConditionRoot?.ApiCondition?.CalibrationSize == null)
                    {
                        switch (GetPartternId())
                        {
                            case CommonValue.PatternID.OutLowLeft:
                            case CommonValue.PatternID.OutLowRight:
                            case CommonValue.PatternID.OutUpLeft:
                            case CommonValue.PatternID.OutUpRight:
                            case CommonValue.PatternID.InLowLeft:
                            case CommonValue.PatternID.InLowRight:
                            case CommonValue.PatternID.InUpLeft:
                            case CommonValue.PatternID.InUpRight:
                            case CommonValue.PatternID.OutMiddle:
                            case CommonValue.PatternID.InMiddle:
                            case CommonValue.PatternID.CircleTrimMarkBase:
                            case CommonValue.PatternID.CircleTrimMark:
                            case CommonValue.PatternID.SquareTrimMarkBase:
                            case CommonValue.PatternID.SquareTrimMark:
                            case CommonValue.PatternID.MarkChipBase:
                            case CommonValue.PatternID.MarkChip:
                            case CommonValue.PatternID.EdgeLowLeft:
                            case CommonValue.PatternID.EdgeLowRight:
                            case CommonValue.PatternID.EdgeUpLeft:
                            case CommonValue.PatternID.EdgeUpRight:
                            case CommonValue.PatternID.XEdge:
                            case CommonValue.PatternID.YEdge:
                            case CommonValue.PatternID.CircleTrimMark_Size3mm:
                            case CommonValue.PatternID.CircleTrimMark_Size4mm:
                            case CommonValue.PatternID.CircleTrimMark_Size5mm:
                            case CommonValue.PatternID.CircleTrimMark_Size6mm:
                            case CommonValue.PatternID.CircleTrimMark_Size7mm:
                            case CommonValue.PatternID.CircleTrimMark_Size8mm:
                            case CommonValue.PatternID.CircleTrimMark_Size9mm:
                            case CommonValue.PatternID.CircleTrimMark_Size11mm:
                            case CommonValue.PatternID.CircleTrimMark_Size12mm:
                                //Calibration以外して、該当パターンに対し、合番シートを検知する
                                rc = PhotographicResult.ResultCode.OutOfForcus;
                                // Overwrites the result code that SetAfterResultData wrote just
                                // above. Setting TimeUpToParsingEnd to 0 replaces the detection
                                // wait time, because no worker will run for this shot.
                                InternalHoldingData shootingData = ShootingDataStocker.GetOneShootingData(GetShootingID(4, 5));
                                shootingData.ShootingResultCode = ConvertResultValue(rc);
                                shootingData.TimeUpToParsingEnd = 0;
                                break;
                            default:
                                break;
                        }
                    }

                    // Reached with a usable image only when the capture succeeded and the pattern
                    // was not stopped by the check above.
                    if (rc == PhotographicResult.ResultCode.BeingCalculated)
                    {
                        //simpleAdjustment
                        if (SimpleAdjustmentConditionJson._SimpleAdjustmentCondition != null)
                        {
                            // Adjustment runs only when the settings differ from the identity pair
                            // of contrast 1.0 and brightness 0. Otherwise the raw image goes
                            // straight to detection without a copy.
                            if (SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Contrast != 1.0 ||
                                SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Brightness != 0)
                            {
                                var contrast = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Contrast;
                                var brightness = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Brightness;

                                Mat destSrc = new Mat();
                                // ConvertScaleAbs computes |pixel × contrast + brightness| per
                                // channel and saturates the result to 0-255. Example: with
                                // contrast 1.2 and brightness 10, a pixel of 100 becomes 130, and
                                // a pixel of 250 gives 310, which is stored as 255.
                                Cv2.ConvertScaleAbs(source, destSrc, contrast, brightness);

                                // ExecuteMartk receives the adjusted copy, and source itself keeps
                                // its captured pixels.
                                ExecuteMartk(destSrc);
                            }
                            else
                            {
                                ExecuteMartk(source);
                            }
                        }
                        else
                        {
                            ExecuteMartk(source);
                        }
                    }

                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.Calibration:
                    // Calibration takes its own shot and reports the capture result the same way,
                    // but no contrast or brightness adjustment is applied before
                    // ExecuteCalibration.
                    rc = ToShot(out var calibSource);

                    SetAfterResultData(rc);

                    if (rc == PhotographicResult.ResultCode.BeingCalculated)
                    {
                        ExecuteCalibration(calibSource);
                    }

                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting:
                    // Barcode shots use the same capture and adjustment steps as mark shots.
                    // SetAfterResultData picks the barcode form of the shooting ID for this
                    // process code.
                    rc = ToShot(out var barcodeSource);

                    SetAfterResultData(rc);

                    if (rc == PhotographicResult.ResultCode.BeingCalculated)
                    {
                        //simpleAdjustment
                        if (SimpleAdjustmentConditionJson._SimpleAdjustmentCondition != null)
                        {
                            if (SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Contrast != 1.0 ||
                                SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Brightness != 0)
                            {
                                var contrast = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Contrast;
                                var brightness = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition.Brightness;

                                Mat destSrc = new Mat();
                                Cv2.ConvertScaleAbs(barcodeSource, destSrc, contrast, brightness);

                                ExecuteBarcodeAnalyze(destSrc);
                            }
                            else
                            {
                                ExecuteBarcodeAnalyze(barcodeSource);
                            }
                        }
                        else
                        {
                            ExecuteBarcodeAnalyze(barcodeSource);
                        }
                    }
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingShooting:
                    // Teaching needs no image. The request's counters are read and passed to the
                    // teaching observer, and no shooting result is written here.
                    ExecuteTeachingAnalyze();
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingStop:
                    //2020.08 ティーチングの検知結果の通知にも停止要求をマージしている
                    ExecuteTeachingAnalyzeStop();
                    // The observer is told to stop before the teaching entry is marked Stop with
                    // zeroed position and angle.
                    SetAfterTeachingMarkResultData(PhotographicResult.TeachingResultCode.Stop);
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.ContinuousShootingExecution:
                // Continuous shooting codes are accepted but do nothing here, so no holding data
                // changes for them.
                case MdlCommandConst.ExecuteShootingProcessCode.ContinuousShootingEnd:
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// For barcode requests, bytes 6-7 of variableData hold the total number of images to
        /// combine; other processes get 0. BitConverter uses the host byte order, so on a
        /// little-endian host the bytes 0x03, 0x00 read as 3.
        /// </summary>
        private ushort GetTotalImageNum()
        {
            if (process == (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                var rawValue = data.Param.variableData;
                return BitConverter.ToUInt16(new byte[] { rawValue[6], rawValue[7] }, 0);
            }
            return 0;
        }

        /// <summary>
        /// Bytes 4-5 hold this image's number within the barcode series. ExecuteBarcodeAnalyze
        /// compares it with the total to decide when to analyze.
        /// </summary>
        private ushort GetImageNum()
        {
            if (process == (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                var rawValue = data.Param.variableData;
                return BitConverter.ToUInt16(new byte[] { rawValue[4], rawValue[5] }, 0);
            }
            return 0;
        }

        /// <summary>
        /// Bytes 8-11 are read as a signed 32-bit X center for the image. With the readers below, a
        /// barcode request needs at least 18 bytes of variableData, or the indexing throws.
        /// </summary>
        private int GetBarcodeShootingXCenter()
        {
            if (process == (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                var rawValue = data.Param.variableData;
                return BitConverter.ToInt32(new byte[] { rawValue[8], rawValue[9], rawValue[10], rawValue[11] }, 0);
            }
            return 0;
        }

        /// <summary>
        /// Bytes 12-15 give the signed Y center, which UpdateImageList stores with the image.
        /// </summary>
        private int GetBarcodeShootingYCenter()
        {
            if (process == (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                var rawValue = data.Param.variableData;
                return BitConverter.ToInt32(new byte[] { rawValue[12], rawValue[13], rawValue[14], rawValue[15] }, 0);
            }
            return 0;
        }

        /// <summary>
        /// Bytes 16-17 give an unsigned angle, kept with the image for BarcodeAnalyzer.
        /// </summary>
        private ushort GetBarcodeShootingAngle()
        {
            if (process == (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                var rawValue = data.Param.variableData;
                return BitConverter.ToUInt16(new byte[] { rawValue[16], rawValue[17] }, 0);
            }
            return 0;
        }


        /// <summary>
        /// Returns BeingCalculated when an image is ready, ConnectionError when the camera is not
        /// open or not running, and CameraError when capture or saving throws. When the camera is
        /// not open, a simulation image is used if one is found. If none is found, control falls
        /// through and ends at the connection check.
        /// </summary>
        private PhotographicResult.ResultCode ToShot(out Mat source)
        {
            source = null;

            //撮影実施
            if (!CameraCommand.IsOpend)
            {
                source = SimulateImage();
                if (source != null)
                {
                    return PhotographicResult.ResultCode.BeingCalculated;
                }
            }

            CameraCommand command = CameraCommand.Getinstance();
            if (!CameraCommand.IsOpend || !CameraCommand.IsRunning)
            {
                return PhotographicResult.ResultCode.ConnectionError;
            }
            try
            {

                // The millisecond timestamp is taken before capture and names the saved bitmap.
                // Its year-to-millisecond order makes saved files sort by time.
                string imgTimeStr = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");                
                source = command.TakeImage(false);


                // Saving happens only when the setting is on and the folder already exists. The
                // folder is never created here, so a missing folder skips saving without any
                // report.
                if (AppSettingJson.GetAppSettingRoot().AppSetting.IsSaved)
                {
                    string imgSaveDir = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.IMAGE_SAVE_FOLDER);
                    if (System.IO.Directory.Exists(imgSaveDir))
                    {
                        string imgSavePath = System.IO.Path.Combine(imgSaveDir, imgTimeStr + ".bmp");
                        source.SaveImage(imgSavePath);
                    }
                }
            }
            catch (Exception)
            {
                // If TakeImage throws, source is still null. If the save throws, source holds the
                // image but CameraError is returned, so no analysis runs.
                return PhotographicResult.ResultCode.CameraError;
            }

            return PhotographicResult.ResultCode.BeingCalculated;
        }

        /// <summary>
        /// Runs the calibration on a worker and returns at once. Execute has already set the entry
        /// to BeingCalculated, and the worker replaces that with the final code and pattern data.
        /// </summary>
        private void ExecuteCalibration(Mat source)
        {
            Task.Run(() =>
            {

                //result
                List<int> result = new List<int>();

                Loggg.Info("**********************");
                Loggg.Info("ExecuteCalibration start");

                //Z軸
                PhotographicResult.ResultCode rc = PhotographicResult.ResultCode.BeingCalculated;

                try
                {
                    // Z calibration runs first. XY is judged only when Z returns Ok, and it is
                    // given the detection result that Z produced rather than searching from
                    // scratch.
                    var calibrationZ = new CalibrationZ();
                    var calibrationZDto = calibrationZ.CalibrateZ(source);
                    rc = calibrationZDto.ResultCode;
                    // For an out-of-focus or brightness result, one value is reported: the Real
                    // part of Before4Byte, truncated to int. Any other non-Ok code from Z leaves
                    // the list empty.
                    if (rc == PhotographicResult.ResultCode.OutOfForcus || rc == PhotographicResult.ResultCode.BrightnessIsNotAppropriate)
                    {
                        //out of focus
                        result.Add((int)calibrationZDto.Before4Byte.Real);
                    }
                    else if (rc == PhotographicResult.ResultCode.Ok)
                    {
                        //XY軸
                        var calibrationXY = new CalibrationXY();
                        var calibrationXYDto = calibrationXY.JudgeOfDetectMark(source, calibrationZ.DetectResult);
                        rc = calibrationXYDto.ResultCode;
                        // Only OutOfPosition reports values, the before and after numbers as two
                        // ints. Ok from XY gives an empty list.
                        if (rc == PhotographicResult.ResultCode.OutOfPosition)
                        {
                            result.Add((int)calibrationXYDto.Before4Byte);
                            result.Add((int)calibrationXYDto.After4Byte);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("Calibration failed.", ex);
                    // As for a mark shot, a failure is reported to the machine as CameraError, so
                    // the shooting entry is still filled in.
                    rc = PhotographicResult.ResultCode.CameraError;
                }

                // The entry is found with the same shooting ID that Execute used. The pattern ID
                // comes from the request, so the list built above is passed to GetPattern under
                // whatever pattern the request named.
                InternalHoldingData data = ShootingDataStocker.GetOneShootingData(GetShootingID(4, 5));
                CommonValue.PatternID patternId = GetPartternId();
                data.ShootingResultCode = ConvertResultValue(rc);
                // An empty list goes to GetPattern when neither step reported values.
                data.PatternData = PatternBase.GetPattern(patternId, result);

                Loggg.Info("ExecuteCalibration end");
                Loggg.Info("**********************");
            });
        }



        /// <summary>
        /// Sets the detection wait time and the image orientation on the calling thread. It then
        /// runs the detector chosen by pattern ID on a worker, and that worker writes the result
        /// through SetAfterResultData.
        /// </summary>
        private void ExecuteMartk(Mat source)
        {
            ushort shootingID = GetShootingID(4, 5);
            CommonValue.PatternID patternId = GetPartternId();

            InternalHoldingData watchdogData = ShootingDataStocker.GetOneShootingData(shootingID);
            //検出最大時間更新
            watchdogData.TimeUpToParsingEnd = (ushort)Settings.Default.DetectWatiTimeForMarkAngle;

            // AngleFlag is read once here and captured by the worker. When it is set, it is passed
            // to the base detectors and their result angle is stored in BeforeExecParam. When it
            // is clear, the stored angle is read and passed in as BeforeAngle.
            bool angleFlag = watchdogData.AngleFlag;

            //画像判定（トグルカット指定判定）
            if (watchdogData.ToggleFlag)
            {
                Loggg.Info("Toggle Cut Designation");
                using (Bitmap original = BitmapConverter.ToBitmap(source))
                using (Bitmap bitmap = FormImageConverter.RotateFlipBitMap(original, 180))
                {
                    source = BitmapConverter.ToMat(bitmap);
                }
            }


            //マーク検出待ち時間更新
            switch (patternId)
            {
                case CommonValue.PatternID.CircleTrimMark:
                case CommonValue.PatternID.SquareTrimMark:
                case CommonValue.PatternID.CircleTrimMark_Size3mm:
                case CommonValue.PatternID.CircleTrimMark_Size4mm:
                case CommonValue.PatternID.CircleTrimMark_Size5mm:
                case CommonValue.PatternID.CircleTrimMark_Size6mm:
                case CommonValue.PatternID.CircleTrimMark_Size7mm:
                case CommonValue.PatternID.CircleTrimMark_Size8mm:
                case CommonValue.PatternID.CircleTrimMark_Size9mm:
                case CommonValue.PatternID.CircleTrimMark_Size11mm:
                case CommonValue.PatternID.CircleTrimMark_Size12mm:
                    //第2基準（中抜き）は検出点によって大幅に時間がとられるが、
                    //第1基準（角抜き　or　中抜き）ー第2基準（全周中抜き）を短時間で検出できるため
                    //SquareTrimMarkは白いテープ部分を検出するだけなので、十分短い時間で終わる
                    watchdogData.TimeUpToParsingEnd = (ushort)Settings.Default.DetectWaitTimeForMark;
                    break;
            }

            // Everything from here on runs on a thread-pool thread. The caller returns while the
            // entry still reads BeingCalculated.
            Task.Run(() =>
            {
                PhotographicResult.DetectResultDto retDto = null;

                try
                {


                    //カラー判定
                    bool isColor = BasicProcessing.IsColorImage(source);

                    //判定開始ログ出力
                    Loggg.Info("**********************");
                    Loggg.Info(String.Format("ExecuteMartk(patternID={0}, color={1})", patternId, isColor));


                    //判定
                    double angle = 0.0;
                    // The stored angle is read under ObjStatusLock because SetAfterResultData
                    // writes it under the same lock from other workers. Dividing by 10.0 turns a
                    // stored 125 into 12.5, and a pattern outside the stored group reads 0.0. With
                    // AngleFlag set, angle stays 0.0.
                    if (!angleFlag) {
                        lock (ShootingDataStocker.ObjStatusLock)
                        {
                            angle = BeforeExecParam.FindAngle(patternId) / 10.0;
                        }
                    }

                    DetectSquareMark markSquare = null;
                    DetectCircleMark markCircle = null;
                    DetectCircleMarkMultiSize markCircleMultiSize = null;
                    DetectEdge markEdge = null;
                    DetectMarkChip markChip = null;

                    switch (patternId)
                    {
                        //基準中抜き（キー角カット）
                        case CommonValue.PatternID.OutLowLeft:
                        case CommonValue.PatternID.OutLowRight:
                        case CommonValue.PatternID.OutUpLeft:
                        case CommonValue.PatternID.OutUpRight:
                        case CommonValue.PatternID.InLowLeft:
                        case CommonValue.PatternID.InLowRight:
                        case CommonValue.PatternID.InUpLeft:
                        case CommonValue.PatternID.InUpRight:
                        case CommonValue.PatternID.OutMiddle:
                        case CommonValue.PatternID.InMiddle:
                            Loggg.Info("DetectKeyMark start");
                            // Key-corner and middle patterns share one detector, built from the
                            // pattern ID number. SelectTemplate runs before mark.Template is
                            // passed to the matching call.
                            DetectKeyMark mark = new DetectKeyMark((ushort)patternId);
                            mark.AngleFlag = angleFlag;
                            mark.BeforeAngle = angle;
                            mark.SelectTemplate();
                            if (isColor)
                            {
                                // Color images use the color matcher and other images the mark
                                // matcher, with the same key threshold and area bounds from
                                // settings.
                                retDto = mark.BaseColorTemplateMatching(source, mark.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.KeyTemplateMatchingThreshold, Settings.Default.KeyAreaMin, Settings.Default.KeyAreaMax, true);
                            }
                            else
                            {
                                retDto = mark.BaseMarkTemplateMatching(source, mark.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.KeyTemplateMatchingThreshold, Settings.Default.KeyAreaMin, Settings.Default.KeyAreaMax, true);
                            }
                            Loggg.Info("DetectKeyMark end");
                            break;
                        //基準角抜き
                        case CommonValue.PatternID.CircleTrimMarkBase:
                            Loggg.Info("DetectCircleMark Base start");
                            // The circle base detector takes only a mode and a fixed threshold of
                            // 0.5. Both branches make the same call, so color makes no difference
                            // for this pattern.
                            DetectCircleAngleMark csMark = new DetectCircleAngleMark();
                            csMark.AngleFlag = angleFlag;
                            csMark.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = csMark.TemplateMatching(source, TemplateMatchModes.CCoeffNormed, 0.5);
                            }
                            else
                            {
                                retDto = csMark.TemplateMatching(source, TemplateMatchModes.CCoeffNormed, 0.5);
                            }
                            Loggg.Info("DetectCircleMark Base end");
                            break;
                        //工程毎円カット
                        case CommonValue.PatternID.CircleTrimMark:
                            Loggg.Info("DetectCircleMark start");
                            markCircle = new DetectCircleMark();
                            // Per-step circle detection passes AngleFlag as false whatever the
                            // request says. The angle read above is still passed as BeforeAngle.
                            markCircle.AngleFlag = false;
                            markCircle.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markCircle.ColorTemplateMatching(source, markCircle.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.CircleTemplateMatchingThreshold, Settings.Default.CircleAreaMin, Settings.Default.CircleAreaMax, true, false);
                            }
                            else
                            {
                                retDto = markCircle.MarkTemplateMatching(source, markCircle.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.CircleTemplateMatchingThreshold, Settings.Default.CircleAreaMin, Settings.Default.CircleAreaMax, true, false);
                            }
                            Loggg.Info("DetectCircleMark end");
                            break;

                        //工程毎円カット
                        //別径版
                        case CommonValue.PatternID.CircleTrimMark_Size3mm:
                        case CommonValue.PatternID.CircleTrimMark_Size4mm:
                        case CommonValue.PatternID.CircleTrimMark_Size5mm:
                        case CommonValue.PatternID.CircleTrimMark_Size6mm:
                        case CommonValue.PatternID.CircleTrimMark_Size7mm:
                        case CommonValue.PatternID.CircleTrimMark_Size8mm:
                        case CommonValue.PatternID.CircleTrimMark_Size9mm:
                        case CommonValue.PatternID.CircleTrimMark_Size11mm:
                        case CommonValue.PatternID.CircleTrimMark_Size12mm:
                            Loggg.Info("DetectCircleMarkMultiSize start");
                            // The sized variants build the detector from the pattern ID and take
                            // their area bounds from it. Only the threshold still comes from
                            // settings.
                            markCircleMultiSize = new DetectCircleMarkMultiSize(patternId);
                            markCircleMultiSize.AngleFlag = false;
                            markCircleMultiSize.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markCircleMultiSize.ColorTemplateMatching(source, markCircleMultiSize.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.CircleTemplateMatchingThreshold, markCircleMultiSize.CircleAreaMin, markCircleMultiSize.CircleAreaMax, true, false);
                            }
                            else
                            {
                                retDto = markCircleMultiSize.MarkTemplateMatching(source, markCircleMultiSize.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.CircleTemplateMatchingThreshold, markCircleMultiSize.CircleAreaMin, markCircleMultiSize.CircleAreaMax, true, false);
                            }
                            Loggg.Info("DetectCircleMarkMultiSize end");
                            break;
                        //基準工程毎スクエアカット
                        case CommonValue.PatternID.SquareTrimMarkBase:
                            Loggg.Info("DetectSquareMark  Base start");
                            markSquare = new DetectSquareMark();
                            markSquare.AngleFlag = angleFlag;
                            markSquare.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markSquare.BaseColorTemplateMatching(source, markSquare.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.SquareTemplateMatchingThreshold, Settings.Default.SquareAreaMin, Settings.Default.SquareAreaMax, true);
                            }
                            else
                            {
                                retDto = markSquare.BaseMarkTemplateMatching(source, markSquare.Template, TemplateMatchModes.CCoeffNormed, Settings.Default.SquareTemplateMatchingThreshold, Settings.Default.SquareAreaMin, Settings.Default.SquareAreaMax, true);
                            }
                            Loggg.Info("DetectSquareMark  Base end");
                            break;
                        //工程毎スクエアカット
                        case CommonValue.PatternID.SquareTrimMark:
                            Loggg.Info("DetectSquareMark start");
                            markSquare = new DetectSquareMark();
                            // SquareTrimMark forces AngleFlag off like the circle step patterns.
                            // Its matching call passes false for the first flag, where the base
                            // call passes true.
                            markSquare.AngleFlag = false;
                            markSquare.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markSquare.ColorTemplateMatching(source, markSquare.Template, TemplateMatchModes.CCoeffNormed,
                                                                                        Settings.Default.SquareTemplateMatchingThreshold,
                                                                                        Settings.Default.SquareAreaMin,
                                                                                        Settings.Default.SquareAreaMax, false, false);
                            }
                            else
                            {
                                retDto = markSquare.MarkTemplateMatching(source, markSquare.Template, TemplateMatchModes.CCoeffNormed,
                                                                                        Settings.Default.SquareTemplateMatchingThreshold,
                                                                                        Settings.Default.SquareAreaMin,
                                                                                        Settings.Default.SquareAreaMax, false, false);
                            }
                            Loggg.Info("DetectSquareMark end");
                            break;
                        //基準工程毎チップノートリム
                        case CommonValue.PatternID.MarkChipBase:
                            Loggg.Info("DetectMarkChip Base start");
                            // MarkChip detections reuse the square threshold and area settings.
                            // Unlike the circle and square step patterns, the step MarkChip keeps
                            // the request's AngleFlag.
                            markChip = new DetectMarkChip();
                            markChip.AngleFlag = angleFlag;
                            markChip.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markChip.BaseColorTemplateMatching(source, markChip.Template, TemplateMatchModes.CCoeffNormed,
                                                                        Settings.Default.SquareTemplateMatchingThreshold,
                                                                        Settings.Default.SquareAreaMin,
                                                                        Settings.Default.SquareAreaMax, true);
                            }
                            else
                            {
                                retDto = markChip.BaseMarkTemplateMatching(source, markChip.Template, TemplateMatchModes.CCoeffNormed,
                                                                        Settings.Default.SquareTemplateMatchingThreshold,
                                                                        Settings.Default.SquareAreaMin,
                                                                        Settings.Default.SquareAreaMax, true);
                            }
                            Loggg.Info("DetectMarkChip Base end");
                            break;
                        //工程毎チップノートリム
                        case CommonValue.PatternID.MarkChip:
                            Loggg.Info("DetectMarkChip start");
                            markChip = new DetectMarkChip();
                            markChip.AngleFlag = angleFlag;
                            markChip.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markChip.ColorTemplateMatching(source, markChip.Template, TemplateMatchModes.CCoeffNormed,
                                                                        Settings.Default.SquareTemplateMatchingThreshold,
                                                                        Settings.Default.SquareAreaMin,
                                                                        Settings.Default.SquareAreaMax, false, false);
                            }
                            else
                            {
                                retDto = markChip.MarkTemplateMatching(source, markChip.Template, TemplateMatchModes.CCoeffNormed,
                                                                        Settings.Default.SquareTemplateMatchingThreshold,
                                                                        Settings.Default.SquareAreaMin,
                                                                        Settings.Default.SquareAreaMax, false, false);
                            }
                            Loggg.Info("DetectMarkChip end");
                            break;
                        //エッジ検出（OutLowLeft - 外位置福即左下）
                        case CommonValue.PatternID.EdgeLowLeft:
                        case CommonValue.PatternID.EdgeLowRight:
                        case CommonValue.PatternID.EdgeUpLeft:
                        case CommonValue.PatternID.EdgeUpRight:
                            Loggg.Info("DetectCornerEdge start");
                            // Corner edges use HSV detection for color images and RGB otherwise.
                            markEdge = new DetectEdge();
                            markEdge.AngleFlag = angleFlag;
                            markEdge.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markEdge.DetectCornerEdgeHSV(source, patternId);
                            }
                            else
                            {
                                retDto = markEdge.DetectCornerEdgeRGB(source, patternId);
                            }
                            // Runs after the detector and before the finally block writes the
                            // result. Any change it makes to ResultCode or JudgedByUser is
                            // therefore what gets written.
                            ShowDetectEdgeResult(patternId, shootingID, source, retDto, angleFlag, angle);
                            Loggg.Info("DetectCornerEdge end");
                            break;
                        //エッジ検出（XEdge）
                        case CommonValue.PatternID.XEdge:
                            Loggg.Info("DetectLineEdge[X] start");
                            markEdge = new DetectEdge();
                            markEdge.AngleFlag = angleFlag;
                            markEdge.BeforeAngle = angle;
                            if (isColor)
                            {
                                // XEdge and YEdge use line detection along one axis.
                                // SetAfterResultData reports only one coordinate of the result: Y
                                // for XEdge and X for YEdge.
                                retDto = markEdge.DetectLineEdgeHSV(source, DetectEdge.EdgeAxis.X);
                            }
                            else
                            {
                                retDto = markEdge.DetectLineEdgeRGB(source, DetectEdge.EdgeAxis.X);
                            }
                            ShowDetectEdgeResult(patternId, shootingID, source, retDto, angleFlag, angle);
                            Loggg.Info("DetectLineEdge[X] end");
                            break;
                        //エッジ検出（YEdge）
                        case CommonValue.PatternID.YEdge:
                            Loggg.Info("DetectLineEdge[Y] start");
                            markEdge = new DetectEdge();
                            markEdge.AngleFlag = angleFlag;
                            markEdge.BeforeAngle = angle;
                            if (isColor)
                            {
                                retDto = markEdge.DetectLineEdgeHSV(source, DetectEdge.EdgeAxis.Y);
                            }
                            else
                            {
                                retDto = markEdge.DetectLineEdgeRGB(source, DetectEdge.EdgeAxis.Y);
                            }
                            ShowDetectEdgeResult(patternId, shootingID, source, retDto, angleFlag, angle);
                            Loggg.Info("DetectLineEdge[Y] end");
                            break;
                        // Patterns with no detector, such as Still or the calibration pattern, get an
                        // OK result with no values; the calibration pattern resets the stored angle.
                        default:
                            retDto = new PhotographicResult.DetectResultDto();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("Mark Detect failed.", ex);
                    // An exception becomes a CameraError result with default values, so the entry
                    // leaves BeingCalculated even when detection fails.
                    retDto = new PhotographicResult.DetectResultDto();
                    retDto.ResultCode = PhotographicResult.ResultCode.CameraError;
                }
                finally
                {
                    // Always runs, so the shooting entry gets a result even after an exception.
                    SetAfterResultData(patternId, retDto, angleFlag);
                    Loggg.Info("**********************");
                }
            }
            );
        }



        /// <summary>
        /// Stores this image for later combining before the worker starts. Example: with a total of
        /// 3, images 1 and 2 each get a During result, and image 3 starts analysis of the stored
        /// images.
        /// </summary>
        private void ExecuteBarcodeAnalyze(Mat source)
        {
            ushort imageNum = GetImageNum();
            ushort totalImageNum = GetTotalImageNum();
            UpdateImageList(imageNum, source);

            Task.Run(() =>
            {
                var retDto = new PhotographicResult.DetectIDResult();

                try
                {
                    // The >= test means any image number at or past the total starts analysis, so
                    // a total of 0 makes the first image analyze at once.
                    if (imageNum >= totalImageNum)
                    {
                        // AnalyzeBarcode returns null for processes other than barcode, but only
                        // the barcode branch of Execute calls this method.
                        retDto = AnalyzeBarcode();
                    }
                    else
                    {
                        retDto = CreateTemporaryResult();
                    }
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("Mark Detect failed.", ex);
                    retDto = new PhotographicResult.DetectIDResult();
                    retDto.ResultCode = PhotographicResult.ResultCode.CameraError;
                }
                finally
                {
                    // Written in finally, so the barcode entry gets the interim, final or error
                    // result whichever path ran.
                    SetAfterResultData(retDto);
                }
            }
            );
        }

        /// <summary>
        /// Reads five 16-bit values from bytes 0-9 of variableData, so the request must hold at
        /// least 10 bytes. The values are handed to the teaching observer singleton.
        /// </summary>
        private void ExecuteTeachingAnalyze()
        {
            PhotographicResult.TeachingData teachingData = new PhotographicResult.TeachingData();

            teachingData.ShootingID = BitConverter.ToUInt16(new byte[] { data.Param.variableData[0], data.Param.variableData[1] }, 0);
            teachingData.DetectionTotalNum = BitConverter.ToUInt16(new byte[] { data.Param.variableData[2], data.Param.variableData[3] }, 0);
            teachingData.DetectionNum = BitConverter.ToUInt16(new byte[] { data.Param.variableData[4], data.Param.variableData[5] }, 0);
            teachingData.TotalNum = BitConverter.ToUInt16(new byte[] { data.Param.variableData[6], data.Param.variableData[7] }, 0);
            teachingData.DataNum = BitConverter.ToUInt16(new byte[] { data.Param.variableData[8], data.Param.variableData[9] }, 0);

            //オブザーバー呼び出し
            OvserverTeachingData.GetOvserverTeachingDataInstance().SendNotice(teachingData);
        }

        private void ExecuteTeachingAnalyzeStop()
        {
            //オブザーバーを停止
            OvserverTeachingData.GetOvserverTeachingDataInstance().SendStop();
        }


        /// <summary>
        /// Gives the interim barcode answer: still calculating, status During and ID 0.
        /// SetAfterResultData writes this into the entry until the last image arrives.
        /// </summary>
        private PhotographicResult.DetectIDResult CreateTemporaryResult()
        {
            if (process != (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                return null;
            }

            return new PhotographicResult.DetectIDResult()
            {
                ResultCode = PhotographicResult.ResultCode.BeingCalculated,
                Status = PhotographicResult.AnalysisStatus.During,
                IDData = 0,
            };
        }



        /// <summary>
        /// 処理結果に対するレスポンスデータを生成
        /// </summary>
        /// <returns></returns>
        public override MdlResponseBaseData CreateResponse()
        {
            // The response echoes the request's device code, position, process and variable data.
            // Analysis results are not carried in it.
            return new MdlResponseFunction(deviceCode, resType, position, process, data.Param.variableData);
        }

        /// <summary>
        /// 機能要求の何を撮影するか設定
        /// </summary>
        /// <returns></returns>
        private CommonValue.PatternID GetPartternId()
        {
            // Bytes 2-3 of variableData name the pattern. Any number becomes a PatternID even when
            // the enum has no such member, and such a value then reaches only the default cases of
            // the switches here.
            return (CommonValue.PatternID)BitConverter.ToUInt16(new byte[] { data.Param.variableData[2], data.Param.variableData[3] }, 0);
        }

        /// <summary>
        /// 処理結果データを設定
        /// </summary>
        /// <param name="resultCode"></param>
        private void SetAfterResultData(PhotographicResult.ResultCode resultCode)
        {
            // Barcode requests take their shooting ID with arguments 2 and 3, and every other
            // process with 4 and 5. The overloads below use the same pairs, so changing one pair
            // sends results to a different entry.
            ushort shootingID = 0;
            if (process == (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                shootingID = GetShootingID(2, 3);
            }
            else
            {
                shootingID = GetShootingID(4, 5);
            }
            InternalHoldingData data = ShootingDataStocker.GetOneShootingData(shootingID);
            // Only the result code changes here; pattern data stays as it was until a worker
            // writes it.
            data.ShootingResultCode = ConvertResultValue(resultCode);
        }

        /// <summary>
        /// 処理結果データを設定
        /// </summary>
        /// <param name="patternID"></param>
        /// <param name="retDto"></param>
        private void SetAfterResultData(CommonValue.PatternID patternID, PhotographicResult.DetectResultDto retDto, bool angleFlag)
        {
            // Called from the detection worker's finally block. All the work happens under
            // ObjStatusLock, which also guards the stored angle, so ExecuteMartk never reads a
            // half-updated BeforeExecParam.
            ushort shootingID = GetShootingID(4, 5);
            lock (ShootingDataStocker.ObjStatusLock)
            {
                InternalHoldingData data = ShootingDataStocker.GetOneShootingData(shootingID);
                data.ShootingResultCode = ConvertResultValue(retDto.ResultCode);
                // Values are reported only for an Ok result. Any other code, including the
                // BeingCalculated set by ShowDetectEdgeResult, gets an empty Still pattern.
                if (retDto.ResultCode == PhotographicResult.ResultCode.Ok)
                {
                    List<int> result = new List<int>();
                    switch (patternID)
                    {
                        //基準中抜き（キー角カット）
                        //工程毎円カット、工程毎スクエアカット、工程毎チップノートリム
                        case CommonValue.PatternID.OutMiddle:
                        case CommonValue.PatternID.InMiddle:
                        case CommonValue.PatternID.CircleTrimMark:
                        case CommonValue.PatternID.SquareTrimMark:
                        case CommonValue.PatternID.MarkChip:
                        //工程毎円カット別径のIDグループを追加
                        case CommonValue.PatternID.CircleTrimMark_Size3mm:
                        case CommonValue.PatternID.CircleTrimMark_Size4mm:
                        case CommonValue.PatternID.CircleTrimMark_Size5mm:
                        case CommonValue.PatternID.CircleTrimMark_Size6mm:
                        case CommonValue.PatternID.CircleTrimMark_Size7mm:
                        case CommonValue.PatternID.CircleTrimMark_Size8mm:
                        case CommonValue.PatternID.CircleTrimMark_Size9mm:
                        case CommonValue.PatternID.CircleTrimMark_Size11mm:
                        case CommonValue.PatternID.CircleTrimMark_Size12mm:
                            {
                                result.Add(retDto.X);
                                result.Add(retDto.Y);
                                result.Add((int)retDto.MatchingRate);
                                break;
                            }
                        //基準中抜きを除くキー角カット各種
                        //基準円カット、スクエアカット、チップノートリム
                        case CommonValue.PatternID.OutLowLeft:
                        case CommonValue.PatternID.OutLowRight:
                        case CommonValue.PatternID.OutUpLeft:
                        case CommonValue.PatternID.OutUpRight:
                        case CommonValue.PatternID.InLowLeft:
                        case CommonValue.PatternID.InLowRight:
                        case CommonValue.PatternID.InUpLeft:
                        case CommonValue.PatternID.InUpRight:
                        case CommonValue.PatternID.CircleTrimMarkBase:
                        case CommonValue.PatternID.SquareTrimMarkBase:
                        case CommonValue.PatternID.MarkChipBase:
                            {
                                result.Add(retDto.X);
                                result.Add(retDto.Y);
                                result.Add((int)retDto.Angle);
                                result.Add((int)retDto.MatchingRate);

                                //角度補正用角度セット
                                if (angleFlag)
                                {
                                    BeforeExecParam.ResetAngle(patternID, (int)retDto.Angle);
                                    BeforeExecParam.SetCoordinate(retDto.X, retDto.Y);
                                }
                                break;
                            }
                        //エッジ検出
                        case CommonValue.PatternID.EdgeLowLeft:
                        case CommonValue.PatternID.EdgeLowRight:
                        case CommonValue.PatternID.EdgeUpLeft:
                        case CommonValue.PatternID.EdgeUpRight:
                            {
                                result.Add(retDto.X);
                                result.Add(retDto.Y);
                                result.Add((int)retDto.Angle);

                                //角度補正用角度セット
                                if (angleFlag)
                                {
                                    BeforeExecParam.ResetAngle(patternID, (int)retDto.Angle);
                                }

                                result.Add(retDto.JudgedByUser);
                                break;
                            }
                        // XEdge reports only Y and JudgedByUser, and YEdge below reports only X
                        // and JudgedByUser.
                        case CommonValue.PatternID.XEdge:
                            {
                                result.Add(retDto.Y);

                                result.Add(retDto.JudgedByUser);
                                break;
                            }
                        case CommonValue.PatternID.YEdge:
                            {
                                result.Add(retDto.X);

                                result.Add(retDto.JudgedByUser);
                                break;
                            }
                        //角度補正解除設定
                        case CommonValue.PatternID.CalibrationPattern:
                            // A calibration result resets the store to Still with angle 0. Every
                            // later FindAngle then returns 0.0 until a base result stores a new
                            // angle.
                            BeforeExecParam.ResetAngle(CommonValue.PatternID.Still, 0.0);
                            break;

                        // Other patterns pass an empty list to GetPattern.
                        default:
                            break;
                    }
                    try
                    {
                        // If GetPattern throws, the entry falls back to an empty Still pattern and
                        // the InvalidData code, which replaces the Ok code written above.
                        data.PatternData = PatternBase.GetPattern(patternID, result);
                    }
                    catch (Exception ex)
                    {
                        Loggg.ExceptionError("it is not set result data.", ex);
                        data.PatternData = PatternBase.GetPattern(CommonValue.PatternID.Still, null);
                        data.ShootingResultCode = (ushort)CommonValue.ShootingResultCode.InvalidData;
                    }
                }
                else
                {
                    data.PatternData = PatternBase.GetPattern(CommonValue.PatternID.Still, null);
                }
                // The detection time list is appended for every result this method writes, Ok or
                // not, while still inside the lock.
                data.AddDetectionPatternTimeList();
            }

        }

        /// <summary>
        /// 処理結果データを設定
        /// </summary>
        /// <param name="idResult"></param>
        private void SetAfterResultData(PhotographicResult.DetectIDResult idResult)
        {
            // Only barcode requests write here. For any other process the call returns and leaves
            // the entry alone.
            if (process != (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                return;
            }
            ushort shootingID = GetShootingID(2, 3);

            lock (ShootingDataStocker.ObjStatusLock)
            {
                InternalHoldingData data = ShootingDataStocker.GetOneShootingData(shootingID);
                data.ShootingResultCode = ConvertResultValue(idResult.ResultCode);
                List<int> result = new List<int>();
                // Each ID result is built from two values, the analysis status as an int and the
                // ID data, under the IDCode pattern.
                result.Add((int)idResult.Status);
                result.Add(idResult.IDData);
                try
                {
                    data.PatternData = PatternBase.GetPattern(CommonValue.PatternID.IDCode, result);
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("it is not set result data.", ex);
                    data.PatternData = PatternBase.GetPattern(CommonValue.PatternID.Still, null);
                    data.ShootingResultCode = (ushort)CommonValue.ShootingResultCode.InvalidData;
                }
            }

        }
        /// <summary>
        /// バーコード解析用にカメラ撮影画像をまとめる一時格納領域に画像を登録
        /// </summary>
        /// <param name="imageNum"></param>
        /// <param name="image"></param>
        private void UpdateImageList(ushort imageNum, Mat image)
        {
            // Only barcode requests store images for combining.
            if (process != (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                return;
            }
            ushort shootingID = GetShootingID(2, 3);

            lock (ShootingDataStocker.ObjStatusLock)
            {
                InternalHoldingData data = ShootingDataStocker.GetOneShootingData(shootingID);
                InternalHoldingData.BarcodeShootingData barcodeData = new InternalHoldingData.BarcodeShootingData();
                // The image is cloned, so the stored copy keeps its own pixel data apart from
                // source.
                barcodeData.Image = image.Clone();
                barcodeData.CenterXCoordinate = GetBarcodeShootingXCenter();
                barcodeData.CenterYCoordinate = GetBarcodeShootingYCenter();
                barcodeData.Angle = GetBarcodeShootingAngle();
                // Each stored image carries its center and angle from bytes 8-17 and is filed
                // under its image number.
                data.AddImageForSynthesis(imageNum, barcodeData);
            }
        }

        /// <summary>
        /// バーコードを解析し結果を返す
        /// </summary>
        private PhotographicResult.DetectIDResult AnalyzeBarcode()
        {
            if (process != (byte)MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting)
            {
                return null;
            }
            // Reads the images stored for this shooting ID and lets BarcodeAnalyzer combine them
            // into one ID result.
            ushort shootingID = GetShootingID(2, 3);

            BarcodeAnalyzer analyzer = new BarcodeAnalyzer();
            Dictionary<Int32, InternalHoldingData.BarcodeShootingData> datas = ShootingDataStocker.GetOneShootingData(shootingID).GetImageListForSynthesis();
            return analyzer.Analyze(datas);
        }

        /// <summary>
        /// Carries the numeric value of the detection code over to the shooting result code.
        /// Enum.ToObject does not check membership, so a value with no matching ShootingResultCode
        /// still passes through as its number.
        /// </summary>
        private static ushort ConvertResultValue(PhotographicResult.ResultCode resultCode)
        {
            return (ushort)(CommonValue.ShootingResultCode)System.Enum.ToObject(
                typeof(CommonValue.ShootingResultCode), (int)resultCode);
        }

        /// <summary>
        /// ティーチング（マーク）の処理結果を設定
        /// </summary>
        /// <param name="resultCode"></param>
        private void SetAfterTeachingMarkResultData(PhotographicResult.TeachingResultCode resultCode)
        {
            // Teaching entries are looked up in TeachingDataStocker with arguments 0 and 1.
            // Position and angle are zeroed for a stop.
            ushort shootingID = GetShootingID(0, 1);
            PhotographicResult.TeachingResultData data = TeachingDataStocker.GetOneShootingData(shootingID);
            data.ResultCode = resultCode;
            data.X = 0;
            data.Y = 0;
            data.Angle = 0;
        }

        /// <summary>
        /// Static writer for a teaching mark result, addressed by shooting ID. x_um and y_um are
        /// truncated toward zero by the int cast, so 12.9 becomes 12 and -3.7 becomes -3, and the
        /// angle is set to 0.
        /// </summary>
        public static void SetTeachingMarkResultData(ushort shootingID, PhotographicResult.TeachingResultCode resultCode, double x_um = 0.0, double y_um = 0.0)
        {
            PhotographicResult.TeachingResultData data = TeachingDataStocker.GetOneShootingData(shootingID);
            // When the lookup gives null, an error is logged and nothing is written.
            if (data != null)
            {
                data.ResultCode = resultCode;
                data.X = (int)x_um;
                data.Y = (int)y_um;
                data.Angle = 0;
                Loggg.Info(String.Format("TeachingMark Result Data -> ResultCode:{0}, position({1}, {2}))", (int)data.ResultCode, data.X, data.Y));
            }
            else
            {
                Loggg.Error("TeachingMark invalid. Shooting ID(shootingID) is not found.");
            }
        }

        /// <summary>
        /// 画像検知デバッグ機能用
        /// シミュレーション画像を取得する.
        /// 設定されている保存場所から画像を取得し、Matオブジェクトを返す.
        /// 見つからない場合はnullを返す.
        /// </summary>
        /// <returns></returns>
        private Mat SimulateImage()
        {
            // ToShot uses this only when the camera is not open. The first .bmp that GetFiles
            // lists in the top folder is loaded as a 3-channel color image, and since GetFiles
            // makes no promise about order, which file loads can vary when there are several.
            var saveDir = Settings.Default.SimulationImageDir;
            if (!string.IsNullOrEmpty(saveDir) && System.IO.Directory.Exists(saveDir))
            {
                var files = System.IO.Directory.GetFiles(saveDir, "*.bmp", System.IO.SearchOption.TopDirectoryOnly);
                if (files.Length > 0)
                {
                    return new Mat(System.IO.Path.Combine(saveDir, files[0]), ImreadModes.Color);
                }
            }

            return null;
        }
        //エッジ検出パターン時、検知結果をフォームにさせる
        private void ShowDetectEdgeResult(CommonValue.PatternID pattern, ushort shootingID, Mat source, PhotographicResult.DetectResultDto resultDto, bool angleFlag, double beforeAngle)
        {
            // Versions that pass the check either send the result to the form or set JudgedByUser
            // to 0. Other versions set it to 9. For edge patterns this value is reported as the
            // last item of the result.
            if (CutDeviceVersionCheck.IsShowDetectEdgeResultFormVersion())
            {
                //検知結果をフォームに表示するかどうか確認
                //表示するのであれば、フォームを立ち上げる
                if (ProcSettingJson.GetProcSettingRoot().ProcSetting.ShowDetectEdgeResult)
                {
                    double angle = beforeAngle;
                    // With AngleFlag set, the form is shown this detection's angle divided by 10.
                    // Otherwise it is shown the angle that was passed to the detector.
                    if (angleFlag)
                    {
                        angle = resultDto.Angle / 10;
                    }
                    // The form receives a clone, so its later changes do not touch resultDto. The
                    // shooting ID sent with it lets SetDetectEdgeResult find the same entry again.
                    ObserverDetectEdgeResultData.GetObserverDetectResultInstance().SendNotice(new PhotographicResult.DetectEdgeResultSource() { patternID = pattern, shootingId = shootingID, source = source, resultDto = resultDto.Clone(), angle = angle });
                    // Setting BeingCalculated makes SetAfterResultData write a still-calculating
                    // code and a Still pattern. The entry then waits for SetDetectEdgeResult
                    // instead of reporting the detector's own result.
                    resultDto.ResultCode = PhotographicResult.ResultCode.BeingCalculated;
                }
                else
                {
                    resultDto.JudgedByUser = 0;
                }
            }
            else
            {
                resultDto.JudgedByUser = 9;
            }

        }

        //エッジ検出パターン時のフォームを停止させる
        private void DetectEdgeResultFormStop()
        {
            // Sends a stop to the observer singleton for the edge result form.
            ObserverDetectEdgeResultData.GetObserverDetectResultInstance().SendStop();
        }

        /// <summary>
        /// エッジ検出時の判定結果を自動補正し、処理を再開させる
        /// </summary>
        /// <param name="result"></param>
        public static void SetDetectEdgeResult(PhotographicResult.DetectEdgeResultSource result)
        {
            //直前の撮影ＩＤを取得して検知処理の情報を取得する
            InternalHoldingData data = ShootingDataStocker.GetOneShootingData(result.shootingId);
            // This method is static and needs no request instance; the entry is found by the
            // shooting ID carried in the form's result. The code written is whatever the form set,
            // and the detection time was already appended when the interim result was written.
            PhotographicResult.DetectResultDto retDto = result.resultDto;

            lock (ShootingDataStocker.ObjStatusLock)
            {
                data.ShootingResultCode = ConvertResultValue(retDto.ResultCode);
                List<int> results = new List<int>();
                // The lists use the same layout as the edge cases in SetAfterResultData. Here,
                // though, the angle is not stored in BeforeExecParam, and the list is built
                // whatever the result code is.
                switch (result.patternID)
                {
                    //エッジ検出
                    case CommonValue.PatternID.EdgeLowLeft:
                    case CommonValue.PatternID.EdgeLowRight:
                    case CommonValue.PatternID.EdgeUpLeft:
                    case CommonValue.PatternID.EdgeUpRight:
                        {
                            results.Add(retDto.X);
                            results.Add(retDto.Y);
                            results.Add((int)retDto.Angle);

                            results.Add(retDto.JudgedByUser);
                            break;
                        }
                    case CommonValue.PatternID.XEdge:
                        {
                            results.Add(retDto.Y);

                            results.Add(retDto.JudgedByUser);
                            break;
                        }
                    case CommonValue.PatternID.YEdge:
                        {
                            results.Add(retDto.X);

                            results.Add(retDto.JudgedByUser);
                            break;
                        }
                    default:
                        break;
                }
                try
                {
                    // A GetPattern failure falls back to an empty Still pattern and InvalidData,
                    // as in the other result writers.
                    data.PatternData = PatternBase.GetPattern(result.patternID, results);
                }
                catch (Exception ex)
                {
                    Loggg.ExceptionError("it is not set result data.", ex);
                    data.PatternData = PatternBase.GetPattern(CommonValue.PatternID.Still, null);
                    data.ShootingResultCode = (ushort)CommonValue.ShootingResultCode.InvalidData;
                }
            }
        }

    }
}
