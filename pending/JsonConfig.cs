// Placeholder (compile-only) so that the namespace OBSCURAS.Json.Config that CameraAccess and DialogFormAction name exists; dropped at merge.
namespace OBSCURAS.Json.Config
{
    internal class JsonConfigPlaceholder
    {
    }
}
