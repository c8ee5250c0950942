/*
 * Handles a get-status request. Execute does no work, and the reply is built in CreateResponse
 * from inherited base-class values plus the request parameter's variableData, passed through.
 */
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.ExternalComm.Data.Response;
using OBSCURAS.ExternalComm.Data.Response.ResGetStatus;
using OBSCURAS.Log;


namespace OBSCURAS.ExternalComm.Data.Logic
{
    class MdlGetStatusLogic : MdlBaseLogic
    {
        public MdlGetStatusLogic(MdlRequestBase data, byte resType) : base(data, resType) 
        {
        }

        public override void Execute()
        {
        }
        public override MdlResponseBaseData CreateResponse()
        {
            return new MdlResponseGetStatus(deviceCode, resType, position, process, data.Param.variableData);
        }
    }
}
