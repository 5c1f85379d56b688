// Stand-in for Microsoft.AppCenter.Push: src only imports the namespace, so it holds just the service's class.
namespace Microsoft.AppCenter.Push
{
    public static class Push { }
}
