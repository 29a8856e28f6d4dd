/*
 * Parses a build version string into flags and components. An empty string marks a local build,
 * and "Personal Build" marks a personal one. Any other string containing a dot is split into
 * platform, numbered version, build id, hash, build type and branch.
 */
using UnityEngine;

public class VersionInfo
{
    public VersionInfo(string version)
    {
        Version = version.Trim();

        IsLocalBuild = Version.Length == 0;
        IsPersonalBuild = Version.Contains("Personal Build");
        // A personal build string that contains a dot is still not parsed as a full build.
        IsFullBuild = Version.Contains(".") && !IsPersonalBuild;

        FriendlyVersion = Version;
        if (IsLocalBuild)
        {
            FriendlyVersion = "Local Build";
            Version = "local_build";
            BuildID = -1;
        }

        if (IsFullBuild)
        {
            IsLocalBuild = false;

            // [Platform_]Version-BuildID-Hash[-BuildType][-Branch]
            // Platform is optional, sorry about that :(
            string[] versionComponents = Version.Split(new char[] { '-' }, 5);
            // Fewer than three pieces returns early, with only the flags and FriendlyVersion set.
            if (versionComponents.Length < 3 || versionComponents.Length > 5)
                return;

            int id;
            // TryParse leaves id at 0 when the text is not a number.
            int.TryParse(versionComponents[1], out id);
            this.BuildID = id;

            this.GitShortHash = versionComponents[2];

            string[] versionParts = versionComponents[0].Split(new char[] { '_' });
            this.Platform = "Unknown";
            string versionStr;
            if (versionParts.Length > 1)
            {
                versionStr = versionParts[1];
                this.Platform = versionParts[0];
            }
            else versionStr = versionParts[0];

            // For "web_1.2.3-45-abc" this gives Platform "web", Major 1, Minor 2, Revision 3,
            // BuildID 45 and GitShortHash "abc".
            string[] versionComponentsX = versionStr.Split(new char[] { '.' }, 3);
            int.TryParse(versionComponentsX[0], out id);
            this.Major = id;
            int.TryParse(versionComponentsX[1], out id);
            this.Minor = id;
            int.TryParse(versionComponentsX[2], out id);
            this.Revision = id;

            if (versionComponents.Length > 3)
                this.BuildType = versionComponents[3];

            if (versionComponents.Length > 4)
                this.Branch = versionComponents[4];
        }
    }

    public string FriendlyVersion { get; private set; }
    public string Version { get; private set; }
    public bool IsLocalBuild { get; private set; }
    public bool IsFullBuild { get; private set; }
    public bool IsPersonalBuild { get; private set; }
    public int BuildID { get; private set; }
    public string GitShortHash { get; private set; }
    public string Branch { get; private set; }
    public int Major { get; private set; }
    public int Minor { get; private set; }
    public int Revision { get; private set; }
    public string BuildType { get; private set; }
    public string Platform { get; private set; }

    public string MajorMinorRevision
    {
        get
        {
            return IsLocalBuild ? "local_build" : (Major + "." + Minor + "." + Revision);
        }
    }
}
