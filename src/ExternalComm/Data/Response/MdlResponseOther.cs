/*
 * Builds the O26 acknowledgement response and decides its variable data. For data type 0x0A, the
 * four setting process codes give an empty payload with dataSize 0, and any other process code
 * gives null. Every other type uses the base class result.
 */
namespace OBSCURAS.ExternalComm.Data.Response
{
    /// <summary>
    /// O**/E**型のレスポンスブロック(基板情報登録,判定基準値，ティーチング実行，印字位置指示ティーチング実行,
    /// 自動ティーチング実行,撮影結果一括送出,シュート結果一括送出,ティーチング動作設定統括フラグ，
    /// シャッティング原点出力信号群設定，動作モード設定，エラーリセットスイッチ設定)
    /// </summary>
    internal class MdlResponseOther : MdlResponseBaseData
    {
        public MdlResponseOther()
        {
            FunctionCode = "O26";
        }

        /// <summary>
        /// （正常時の受領応答，異常時の例外応答のみの場合）
        /// O**/E**型のレスポンスブロック
        /// </summary>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="type">データ型</param>
        /// <param name="position">進捗</param>
        /// <param name="processCode">処理コード</param>
        public MdlResponseOther(byte[] deviceCode, byte type, byte position, byte processCode, byte[] reqData)
        {
            DeviceCode = deviceCode; // デバイスコード
            FunctionCode = "O26"; // 機能コード
            RequestData = reqData; // リクエストしたデータ
            Param = new MdlParam();
            Param.position = position;   // パラメーター.進捗
            Param.type = type;    // パラメーター.タイプ
            Param.process = processCode;  // パラメーター.処理
            // This is set before the variable data is computed, so the override's own dataSize
            // assignment is not overwritten.
            Param.dataSize = 0; // パラメーター.データサイズ
            Param.variableData = GetBytesValiableData(type, processCode);  // パラメーター.可変データのバイト配列
        }

        /// <summary>
        /// 可変データのバイト配列の取得
        /// </summary>
        /// <param name="type"></param>
        /// <param name="process"></param>
        protected override byte[] GetBytesValiableData(byte type, byte process)
        {
            byte[] variableData;
            // This tests Param.type, not the type argument, which is why the constructor assigns
            // Param.type before it calls here.
            if (Param.type == 0x0A) // データ型
            {
                switch ((MdlCommandConst.OtherRequestProcessCode)process)
                {
                    case MdlCommandConst.OtherRequestProcessCode.TeachingFlagSetting:
                    case MdlCommandConst.OtherRequestProcessCode.ShootingOriginSetting:
                    case MdlCommandConst.OtherRequestProcessCode.OperationModeSetting:
                    case MdlCommandConst.OtherRequestProcessCode.ResetSwitchSetting:
                        Param.dataSize = 0; // 可変データなし
                        variableData = new byte[0];
                        break;
                    default:
                        // Other process codes under type 0x0A produce null variable data, and
                        // dataSize stays as the constructor left it.
                        variableData = null;
                        break;
                }
            }
            else
            {
                variableData = base.GetBytesValiableData(type, process);
            }

            return variableData;
        }
    }
}
