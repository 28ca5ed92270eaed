using System;

namespace Solvatra.Common.EldeVia.Objects
{
    /// <summary>
    /// A downloaded installer of a newer version.
    /// </summary>
    public class InstallerDetails
    {
        public InstallerDetails(string path, Version version)
        {
            Path = path;
            Version = version;
        }

        public string Path { get; private set; }

        public Version Version { get; private set; }
    }
}
