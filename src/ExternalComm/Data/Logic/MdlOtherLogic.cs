/*
 * Same shape as the get-status logic but yields MdlResponseOther. Execute does nothing, and
 * CreateResponse passes the base-class fields and the request's variableData into the response.
 */
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.ExternalComm.Data.Response;
using OBSCURAS.Log;

namespace OBSCURAS.ExternalComm.Data.Logic
{
    class MdlOtherLogic : MdlBaseLogic
    {
        public MdlOtherLogic(MdlRequestBase data, byte resType) : base(data, resType) 
        { 
        }
        public override void Execute()
        {
        }
        public override MdlResponseBaseData CreateResponse()
        {
            return new MdlResponseOther(deviceCode, resType, position, process, data.Param.variableData);
        }
    }
}
