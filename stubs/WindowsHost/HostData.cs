// Stand-in for the Windows host (WMI and performance counters): loads the host data from the JSON
// file named by the CALLERIO_HOST_DATA environment variable.
using System.Management;
using System.Text.Json;

namespace WindowsHost;

/// <summary>
/// The host data file, read afresh on every call so a process may point CALLERIO_HOST_DATA at
/// different files over its life. Names (namespaces, classes, properties, categories, counters,
/// instances) are matched case-insensitively, as Windows does.
/// </summary>
internal sealed class HostData
{
    public const string VariableName = "CALLERIO_HOST_DATA";

    /// <summary>Namespace → class → instances.</summary>
    public Dictionary<string, Dictionary<string, List<ManagementBaseObject>>> Wmi { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Category → counter → instance → samples.</summary>
    public Dictionary<string, Dictionary<string, Dictionary<string, float[]>>> Counters { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reads the file, or throws <see cref="PlatformNotSupportedException"/> when no file is named
    /// or it does not exist, as the real APIs do off Windows.
    /// </summary>
    public static HostData Load()
    {
        string? path = Environment.GetEnvironmentVariable(VariableName);
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            throw new PlatformNotSupportedException($"No Windows host: {VariableName} names no host data file.");
        }

        using JsonDocument document = JsonDocument.Parse(File.ReadAllText(path));
        var data = new HostData();

        if (document.RootElement.TryGetProperty("wmi", out JsonElement wmi))
        {
            foreach (JsonProperty ns in wmi.EnumerateObject())
            {
                var classes = new Dictionary<string, List<ManagementBaseObject>>(StringComparer.OrdinalIgnoreCase);
                foreach (JsonProperty cls in ns.Value.EnumerateObject())
                {
                    classes[cls.Name] = cls.Value.EnumerateArray().Select(ToObject).ToList();
                }

                data.Wmi[ns.Name] = classes;
            }
        }

        if (document.RootElement.TryGetProperty("counters", out JsonElement counters))
        {
            foreach (JsonProperty category in counters.EnumerateObject())
            {
                var byCounter = new Dictionary<string, Dictionary<string, float[]>>(StringComparer.OrdinalIgnoreCase);
                foreach (JsonProperty counter in category.Value.EnumerateObject())
                {
                    var byInstance = new Dictionary<string, float[]>(StringComparer.OrdinalIgnoreCase);
                    foreach (JsonProperty instance in counter.Value.EnumerateObject())
                    {
                        byInstance[instance.Name] = instance.Value.EnumerateArray().Select(s => s.GetSingle()).ToArray();
                    }

                    byCounter[counter.Name] = byInstance;
                }

                data.Counters[category.Name] = byCounter;
            }
        }

        return data;
    }

    private static ManagementBaseObject ToObject(JsonElement element)
    {
        var properties = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (JsonProperty property in element.EnumerateObject())
        {
            properties[property.Name] = ToValue(property.Value);
        }

        return new ManagementBaseObject(properties);
    }

    /// <summary>
    /// JSON values become what the readers expect from WMI: strings, bools, integers as long (other
    /// numbers as double), objects as embedded <see cref="ManagementBaseObject"/>s, arrays of objects
    /// as <see cref="ManagementBaseObject"/>[] and arrays of numbers as ushort[] (the only numeric
    /// arrays read are the uint16 EDID name codes).
    /// </summary>
    private static object? ToValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Number => value.TryGetInt64(out long integer) ? integer : value.GetDouble(),
        JsonValueKind.Object => ToObject(value),
        JsonValueKind.Array when value.EnumerateArray().All(e => e.ValueKind == JsonValueKind.Object)
            => value.EnumerateArray().Select(ToObject).ToArray(),
        JsonValueKind.Array => value.EnumerateArray().Select(e => e.GetUInt16()).ToArray(),
        _ => null
    };
}
