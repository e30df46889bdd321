// Stands in for the PortSIP SDK's namespace (PortSip), which two of the app's pages import without using any of it.
namespace PortSip
{
    internal static class PortSipNamespace { }
}
