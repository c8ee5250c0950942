/*
 * Holds the camera device description read from a fixed file in a static root, shared through a
 * single instance whose CameraDeviceRootItem gets and sets that same static field. GetInstance
 * reads the file only while the root is null; RenewJson always rereads it and replaces the root.
 */
using OBSCURAS.Common;

namespace OBSCURAS.Json
{
    public sealed class CameraDeviceJson
    {
        public CameraDeviceRoot CameraDeviceRootItem
        {
            get
            {
                return _CameraDeviceRoot;
            }
            set
            {
                _CameraDeviceRoot = value;
            }
        }

        private CameraDeviceJson()
        {

        }

        /// <summary>
        /// シングルトンインスタンスの取得
        /// </summary>
        /// <returns>選択コンテンツモデル</returns>
        public static CameraDeviceJson GetInstance()
        {
            if (_CameraDeviceRoot == null)
            {
                _CameraDeviceRoot = Utility.ReadJson<CameraDeviceRoot>(_Const.FILE_NAME_CAMERA_DEVICE);
            }

            return _CameraDeviceJson;
        }

        public static void RenewJson()
        {
            _CameraDeviceRoot = Utility.ReadJson<CameraDeviceRoot>(_Const.FILE_NAME_CAMERA_DEVICE);
        }

        private static CameraDeviceJson _CameraDeviceJson = new CameraDeviceJson();
        private static CameraDeviceRoot _CameraDeviceRoot = null;
        private static OBSCURAS.Common.Const _Const = new Common.Const();
    }
}
