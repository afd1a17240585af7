/*
 * Stamps the assembly version from the Version constant, which has to stay a const to be usable as
 * an attribute argument.
 */
using System.Reflection;

[assembly: AssemblyVersion(Agilent.BasebandStudio.N5103.AppVersion.Version)]

namespace Agilent.BasebandStudio.N5103
{
    internal class AppVersion
    {
        public const string Version = "1.3.6.0";

        public AppVersion()
        {
        }
    }
}
