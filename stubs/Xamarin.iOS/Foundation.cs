// Stand-in for Xamarin.iOS (Foundation.NSBundle): only an iOS build reads it; here the bundle's keys hold the app's assembly version.
using System.Reflection;

namespace Foundation
{
    public class NSBundle
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        public object ObjectForInfoDictionary(string key)
        {
            var versao = (Assembly.GetEntryAssembly() ?? typeof(NSBundle).Assembly).GetName().Version;
            return key switch
            {
                "CFBundleShortVersionString" => versao.ToString(3),
                "CFBundleVersion" => versao.Revision.ToString(),
                _ => null
            };
        }
    }
}
