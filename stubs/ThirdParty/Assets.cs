// Stand-ins for the Unity assets the game names: the Colorful hue/saturation image effect (holds the
// values MapDayNightCycle sets; there is no renderer), the FreeScrollGrid component (declared only), the
// HttpUtility of the Combine library, and the namespaces that only `using` lines name.
using UnityEngine;

public class CC_HueSaturationValue : MonoBehaviour
{
    public float hue;
    public float saturation;
    public float value;
}

public class FreeScrollGrid : MonoBehaviour
{
}

namespace Combine
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string s)
        {
            return System.Net.WebUtility.HtmlDecode(s);
        }
    }
}

// A namespace exists for other assemblies only when it holds a type.
namespace HotMMO.Model
{
    internal static class NamespaceMarker
    {
    }
}

namespace GameTypeEnum
{
    internal static class NamespaceMarker
    {
    }
}

namespace ChatWebClient_2017
{
    internal static class NamespaceMarker
    {
    }
}
