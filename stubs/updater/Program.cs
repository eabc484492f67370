// A plain stand-in for the product's updater program, which is not in this repository. It sits
// beside PhotolabQC and compares that assembly's version with the last line of latest-version.txt
// beside it, which stands for the update server's latest release.
// /justcheck: exit 0 when that release is newer, else 0xE0000011 (no update).
// /checknow: says what it would install and exits 0; it installs nothing.
using System.Reflection;

var folder = AppContext.BaseDirectory;
var installed = AssemblyName.GetAssemblyName(Path.Combine(folder, "PhotolabQC.dll")).Version!;
var latest = Version.Parse(File.ReadLines(Path.Combine(folder, "latest-version.txt")).Last().Trim());
if (args.FirstOrDefault() == "/justcheck")
    return latest > installed ? 0 : unchecked((int)0xE0000011);
Console.WriteLine(latest > installed
    ? $"Would install PhotolabQC {latest} over {installed}."
    : $"PhotolabQC {installed} is the latest release.");
return 0;
