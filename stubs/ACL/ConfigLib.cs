// Stand-in for ACL.ConfigLib: where settings files live.
namespace ACL.ConfigLib;

public static class Tools
{
    /// <summary>
    /// The full path of name.json in the folder etc beside the program's folder: a program in
    /// /app/bin reads /app/etc/name.json.
    /// </summary>
    public static string GetFullEtcPath(string name)
        => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "etc", name + ".json"));
}
