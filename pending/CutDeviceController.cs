// Compile-only placeholder for OBSCURAS.Controllers.CutDeviceController (issue 4). Dropped at merge.
namespace OBSCURAS.Controllers
{
    public class CutDeviceController
    {
    }
}
