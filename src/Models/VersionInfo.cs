/*
 * Carries an app's version and build numbers as an immutable pair of strings set once in the
 * constructor. There are two ways to obtain one. The instance method reads the iOS main bundle
 * through Foundation. The nested AppVersion reads the Android package info, and IAppVersion gives
 * callers a single method to call either way.
 */
using Foundation;

namespace VelnoZa.Models
{
    class VersionInfo
    {
        public VersionInfo(string versionNumber, string buildNumber)
        {
            VersionNumber = versionNumber;
            BuildNumber = buildNumber;
        }

        public string VersionNumber { get; }
        public string BuildNumber { get; }

        /// <summary>
        /// Needs an existing instance, yet ignores that instance's own values and returns a new one
        /// built from the bundle keys.
        /// </summary>
        public VersionInfo GetVersionAndBuildNumber()
        {
            // CFBundleShortVersionString is the user-visible version, and CFBundleVersion below is
            // the build number.
            var versao = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString").ToString();
            var build = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion").ToString();
            return new VersionInfo(versao, build);
        }

        public class AppVersion : IAppVersion
        {
            public VersionInfo GetVersionAndBuildNumber()
            {
                var contexto = Android.App.Application.Context;
                var gerenciador = contexto.PackageManager;
                // Flags 0 asks only for basic package info. VersionCode is converted to text, so
                // 12 becomes "12".
                var info = gerenciador.GetPackageInfo(contexto.PackageName, 0);
                return new VersionInfo(info.VersionName, info.VersionCode.ToString());
            }
        }

        /// <summary>
        /// Lets shared code ask for version info through one method without depending on either
        /// platform's API.
        /// </summary>
        public interface IAppVersion
        {
            VersionInfo GetVersionAndBuildNumber();
        }
    }
}
