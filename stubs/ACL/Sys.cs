// Stand-in for ACL.Sys: command-line arguments and JSON settings files.
using Newtonsoft.Json;

namespace ACL.Sys;

/// <summary>
/// Arguments given as <c>name=value</c> or as a bare <c>name</c> (a flag); names ignore case.
/// </summary>
public class AppArguments
{
    private readonly Dictionary<string, string?> _values = new(StringComparer.OrdinalIgnoreCase);

    public AppArguments(string[] args)
    {
        foreach (var arg in args)
        {
            var eq = arg.IndexOf('=');
            if (eq < 0) _values[arg] = null;
            else _values[arg[..eq]] = arg[(eq + 1)..];
        }
    }

    /// <summary>
    /// The value given for name; null when it is absent or a flag.
    /// </summary>
    public string? this[string name] => _values.GetValueOrDefault(name);

    /// <summary>
    /// Whether name was given, with or without a value.
    /// </summary>
    public bool Exists(string name) => _values.ContainsKey(name);
}

/// <summary>
/// Reads a settings object from a JSON file, writing a template first when the file is missing.
/// </summary>
public static class EtcHandler<T> where T : new()
{
    /// <summary>
    /// The file is the value of envVar when that is set, else path.
    /// </summary>
    public static T LoadOrCreate(string envVar, string path, T? template = default)
    {
        var file = System.Environment.GetEnvironmentVariable(envVar) is { Length: > 0 } named ? named : path;
        if (File.Exists(file))
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) ?? new T();

        var created = template ?? new T();
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        File.WriteAllText(file, JsonConvert.SerializeObject(created, Formatting.Indented));
        Logging.Log.Warning($"created settings template {file}");
        return created;
    }
}
