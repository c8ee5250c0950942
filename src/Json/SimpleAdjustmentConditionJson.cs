/*
 * Holds the simple adjustment conditions (detection range, brightness, contrast, processing mode,
 * automatic detection area) in a public static field and loads them from a caller-given JSON path.
 * The static constructor fills that field with the defaults before first use; each
 * GetSimpleAdjustmentConditionRoot call then replaces it with the file's values, or with the
 * defaults when the file is missing, without writing any file.
 */
using OBSCURAS.Common;
using OBSCURAS.Log;
using System.IO;
using System.Text.Json;

namespace OBSCURAS.Json
{
    public class SimpleAdjustmentConditionJson
    {
        #region field

        /// <summary>
        /// This initializer runs first and is then replaced by the static constructor's defaults.
        /// </summary>
        public static SimpleAdjustmentCondition _SimpleAdjustmentCondition { get; set; } = new SimpleAdjustmentCondition();
        static SimpleAdjustmentConditionJson()
        {
            _SimpleAdjustmentCondition = MakeDafaultConditions();
        }

        /// <summary>コンテンツ格納クラス</summary>
        [System.Serializable]
        public class SimpleAdjustmentConditionRoot
        {
            public SimpleAdjustmentCondition SimpleAdjustmentCondition { get; set; }
            public SimpleAdjustmentConditionRoot()
            {
                SimpleAdjustmentCondition = new SimpleAdjustmentCondition();
            }
        }

        /// <summary> SimpleAdjustmentCondition </summary>
        [System.Serializable]
        public class SimpleAdjustmentCondition
        {
            public int DetectionRange { get; set; }
            public int Brightness { get; set; }
            public double Contrast { get; set; }
            public int ProcessingMode { get; set; }
            public bool AutoAdjustmentDetectionArea { get; set; }
        }
        #endregion


        private static SimpleAdjustmentCondition MakeDafaultConditions()
        {
            return new SimpleAdjustmentCondition()
            {
                DetectionRange = 128,
                Brightness = 0,
                Contrast = 1.0,
                AutoAdjustmentDetectionArea = true,
                ProcessingMode = 0
            };
        }


        /// <summary>取得用メソッド</summary>
        /// <returns>システム設定コンテンツ</returns>
        public static SimpleAdjustmentConditionRoot GetSimpleAdjustmentConditionRoot(string filePath)
        {
            // Until the load below finishes, the shared field holds an all-zero condition with
            // AutoAdjustmentDetectionArea false.
            _SimpleAdjustmentCondition = new SimpleAdjustmentCondition();
            SimpleAdjustmentConditionRoot data = new SimpleAdjustmentConditionRoot();
            if (File.Exists(filePath))
            {
                
                data = Utility.ReadJson<SimpleAdjustmentConditionRoot>(filePath);
              
            }
            else
            {
                data.SimpleAdjustmentCondition = MakeDafaultConditions();
            }
            // If the read returns null, both the shared field and the return value are null.
            _SimpleAdjustmentCondition = data?.SimpleAdjustmentCondition;
            return data;
        }
    }
}
