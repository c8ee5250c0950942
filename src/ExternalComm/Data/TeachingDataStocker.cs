/*
 * Keeps teaching results in a process-wide concurrent dictionary keyed by a 16-bit shooting ID, so
 * callers can store, look up and discard them by ID. AddData with isRemove calls RemoveData first,
 * so it replaces an entry. Without it, an existing entry is kept. Reset empties the whole store.
 */
using System;
using System.Collections.Concurrent;

namespace OBSCURAS.ExternalComm.Data
{
    public static class TeachingDataStocker
    {
        /// <summary>
        /// リセット
        /// </summary>
        public static void Reset()
        {
            ShootingDataList.Clear();
        }

        /// <summary>
        /// 指定したIDの撮像データ取得
        /// </summary>
        public static PhotographicResult.TeachingResultData GetOneShootingData(UInt16 shootingID)
        {
            if (ShootingDataList.ContainsKey(shootingID))
            {
                return ShootingDataList[shootingID];
            }

            // Null means no entry exists for this ID.
            return null;
        }

        /// <summary>
        /// 撮像データ追加
        /// </summary>
        public static void AddData(UInt16 shootingID, PhotographicResult.TeachingResultData data, bool isRemove = false)
        {
            // 削除
            if (isRemove)
            {
                RemoveData(shootingID);
            }
            // Without isRemove, an ID already present keeps its old data and the data passed in is
            // dropped.
            if (!ShootingDataList.ContainsKey(shootingID))
            {
                // データ追加
                if (data == null)
                {
                    // A null argument still reserves the ID, stored as a result marked
                    // NoOperation.
                    data = new PhotographicResult.TeachingResultData();
                    data.ResultCode = PhotographicResult.TeachingResultCode.NoOperation;
                }
                ShootingDataList.TryAdd(shootingID, data);
            }
        }

        /// <summary>
        /// 撮像データ削除
        /// </summary>
        public static void RemoveData(UInt16 shootingID)
        {
            if (ShootingDataList.ContainsKey(shootingID))
            {
                PhotographicResult.TeachingResultData tResultData;
                ShootingDataList.TryRemove(shootingID, out tResultData);
            }
        }

        #region "Fields"
        /// <summary>
        /// Nothing in this class locks on ObjStatusLock; it is public for callers to lock on.
        /// </summary>
        public static readonly object ObjStatusLock = new object();
        /// <summary>
        /// Static, so every caller in the process shares the same store until Reset or RemoveData
        /// clears it.
        /// </summary>
        private static ConcurrentDictionary<UInt16, PhotographicResult.TeachingResultData> ShootingDataList = new ConcurrentDictionary<ushort, PhotographicResult.TeachingResultData>();
        #endregion
    }
}
