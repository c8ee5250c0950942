using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.ExternalComm.Data.Response;
using OBSCURAS.ExternalComm.Data.Response.ResGetStatus;
using OBSCURAS.Log;


namespace OBSCURAS.ExternalComm.Data.Logic
{
    /// <summary>
    /// Builds the reply to a status request: the stored result of the requested shooting ID. It
    /// also takes the cutting device's versions from the request.
    /// </summary>
    class MdlGetStatusLogic : MdlBaseLogic
    {
        public MdlGetStatusLogic(MdlRequestBase data, byte resType) : base(data, resType) 
        {
        }

        /// <summary>
        /// カット機のバージョンを保持し、ファームウェアバージョンが変わったらバージョンチェックを行う。
        /// </summary>
        public override void Execute()
        {
            MdlRequestGetInformation request = (MdlRequestGetInformation)data;
            CutDeviceVersionCheck.getFWVersion = request.FWVersion;
            CutDeviceVersionCheck.getAppVersion = request.AppVersion;
            if (CutDeviceVersionCheck.preFWVersion != request.FWVersion)
            {
                Loggg.Info(string.Format("CutDevice FW Version : {0}", request.FWVersion));
                CutDeviceVersionCheck.preFWVersion = request.FWVersion;
                CutDeviceVersionCheck.CheckVersion();
            }
        }
        /// <summary>
        /// The reply reads the shooting ID from the request's variable data.
        /// </summary>
        public override MdlResponseBaseData CreateResponse()
        {
            return new MdlResponseGetStatus(deviceCode, resType, position, process, data.Param.variableData);
        }
    }
}
