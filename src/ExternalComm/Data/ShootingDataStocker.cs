/*
 * Holds process-wide shared state in static collections: shooting results keyed by shooting ID,
 * and correction values for cooperative correction keyed by area ID. Shooting results are stocked
 * with AddData, read by ID (for example when the F26 response looks up a parsing time) and removed
 * one by one or by Reset. Correction values are registered in both a list of area IDs and a
 * dictionary. Every read, add and remove checks both, so the two stay in step.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using OBSCURAS.Common;

namespace OBSCURAS.ExternalComm.Data
{
    public static class ShootingDataStocker
    {
        #region シャッティング結果のデータ保持用の記憶領域
        public static readonly object ObjStatusLock = new object();
        /// <summary>
        /// Keyed by shooting ID. GetDataList hands out this same instance, so changes made through
        /// it affect every other reader.
        /// </summary>
        private static ConcurrentDictionary<ushort, InternalHoldingData> ShootingDataList = new ConcurrentDictionary<ushort, InternalHoldingData>();
        private static List<ushort> _areaIDList = new List<ushort>();
        private static ConcurrentDictionary<ushort, CorrectionValue> _correctionValues = new ConcurrentDictionary<ushort, CorrectionValue>();

        /// <summary>
        /// Empties all three stores at once, so correction values and shooting results are
        /// discarded together.
        /// </summary>
        public static void Reset()
        {
            ShootingDataList.Clear();
            _correctionValues.Clear();
            _areaIDList.Clear();
        }

        /// <summary>
        /// ストックしているデータを返す
        /// </summary>
        /// <returns>ストックしているデータ</returns>
        public static ConcurrentDictionary<ushort, InternalHoldingData> GetDataList()
        {
            // 初期化されていない場合は、初期処理
            if (ShootingDataList == null)
            {
                ShootingDataList = new ConcurrentDictionary<ushort, InternalHoldingData>();
            }

            return ShootingDataList;
        }

        /// <summary>
        /// 指定したシャッティングIDに紐づくデータを返す
        /// </summary>
        /// <param name="shootingID">シャッティングID</param>
        /// <returns>指定したシャッティングIDに紐づくデータ</returns>
        public static InternalHoldingData GetOneShootingData(ushort shootingID)
        {
            // Returns null when the ID was never stocked or has been removed, so callers must
            // handle a missing shot.
            if (ShootingDataList.ContainsKey(shootingID))
            {
                return ShootingDataList[shootingID];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// ストックしているデータを追加する
        /// </summary>
        /// <param name="shootingID">シャッティングID</param>
        /// <param name="data">STOCKするデータ</param>
        /// <param name="isRemove">上書きの場合は、削除してからストックする</param>
        public static void AddData(ushort shootingID, InternalHoldingData data, bool isRemove = false)
        {
            //上書きだったら一度削除
            if (isRemove)
            {
                // With isRemove the old entry is dropped first, so the new data replaces it:
                // AddData(3, a) then AddData(3, b, true) leaves b stored.
                RemoveData(shootingID);
            }

            //シャッティングIDが重複していない場合、STOCK
            if (!ShootingDataList.ContainsKey(shootingID))
            {
                // Without isRemove an existing ID keeps its first data: AddData(3, b) after
                // AddData(3, a) silently leaves a stored.
                ShootingDataList.TryAdd(shootingID, data);
            }
        }

        /// <summary>
        ///  ストックしているデータを削除する
        ///  PCからの削除（F25）時に使用
        /// </summary>
        /// <param name="shootingID">シャッティングID</param>
        public static void RemoveData(ushort shootingID)
        {
            //STOCKの中にシャッティングID があったら、STOCKから削除
            if (ShootingDataList.ContainsKey(shootingID))
            {
                InternalHoldingData oldData;
                // The removed value is discarded, and removing an absent ID does nothing.
                ShootingDataList.TryRemove(shootingID, out oldData);
            }
        }
        #endregion

        #region 協調補正用の画像処理値
        /// <summary>
        /// 指定したエリアIDに紐づく補正値を返す
        /// </summary>
        /// <param name="areaID">エリアID</param>
        /// <returns>指定したエリアIDに紐づく補正値</returns>
        public static CorrectionValue GetCorrectionValue(ushort areaID)
        {
            CorrectionValue data = null;
            // An area counts as registered only when it is in both the list and the dictionary;
            // otherwise null is returned.
            if (_areaIDList.Contains(areaID) && _correctionValues.ContainsKey(areaID))
            {
                data = _correctionValues[areaID];
            }

            return data;
        }

        /// <summary>
        /// 指定されたソースに対する補正値を追加する
        /// </summary>
        /// <param name="areaID">エリアID</param>
        public static void AddCorrectionValue(ushort areaID, int horizontalRotation, int horizontalPerspective, int verticalPerspective)
        {
            // 指定されたエリアIDの補正値が登録されていなければ、補正値を登録する
            if (!_areaIDList.Contains(areaID) && !_correctionValues.ContainsKey(areaID))
            {
                // The first registration wins: a later call for the same area ID is ignored until
                // RemoveCorrectionValue clears it.
                _areaIDList.Add(areaID);

                CorrectionValue data = new CorrectionValue(horizontalRotation, horizontalPerspective, verticalPerspective);
                _correctionValues.TryAdd(areaID, data);
            }
        }

        /// <summary>
        /// 指定された補正値サンプルを削除する
        /// </summary>
        /// <param name="areaID">エリアID</param>
        public static void RemoveCorrectionValue(ushort areaID)
        {
            // 指定されたエリアIDの補正値が登録されていれば、削除する
            if (_areaIDList.Contains(areaID) && _correctionValues.ContainsKey(areaID))
            {
                // The area ID is removed from both stores together, so the list and the dictionary
                // keep the same set of area IDs.
                _areaIDList.Remove(areaID);

                CorrectionValue data;
                _correctionValues.TryRemove(areaID, out data);
            }
        }

        #endregion
    }
}
