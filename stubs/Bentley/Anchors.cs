// Stand-in for the CAD host's .NET API: namespaces the add-in imports but takes nothing from
// (Bentley.UI.Controls and the older Bentley.MicroStation API).
namespace Bentley.UI.Controls
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Bentley.MicroStation
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Bentley.MicroStation.InteropServices
{
    internal static class NamespaceAnchor
    {
    }
}
