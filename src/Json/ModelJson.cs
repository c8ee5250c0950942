/*
 * Holds the model list read from a fixed file in a static ModelRoot, exposed through a single
 * instance; GetInstance reads the file only while the root is null, and RenewJson always rereads
 * it.
 */
using OBSCURAS.Common;

namespace OBSCURAS.Json
{
    class ModelJson
    {
        private ModelJson()
        {

        }

        private static ModelJson _ModelJson = new ModelJson();
        private static Const _Const = new Common.Const();

        private static ModelRoot _ModelRoot { get; set; }

        /// <summary>
        /// Getter and setter act on the static root, so a value set here is what every later
        /// GetInstance caller sees.
        /// </summary>
        public ModelRoot ModelRootItem
        {
            get
            {
                return _ModelRoot;
            }
            set
            {
                _ModelRoot = value;
            }
        }
        /// <summary>
        /// シングルトンインスタンスの取得
        /// </summary>
        /// <returns>選択コンテンツモデル</returns>
        public static ModelJson GetInstance()
        {
            if (_ModelRoot == null)
            {
                _ModelRoot= Utility.ReadJson<ModelRoot>(_Const.FILE_NAME_MODEL_LIST);
            }

            return _ModelJson;
        }

        public static void RenewJson()
        {
            _ModelRoot = Utility.ReadJson<ModelRoot>(_Const.FILE_NAME_MODEL_LIST);
        }
    }
}
