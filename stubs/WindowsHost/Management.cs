// Stand-in for System.Management (WMI) on the Windows host: answers WQL queries from the instances
// listed under "wmi" in the JSON file named by CALLERIO_HOST_DATA.
using System.Collections;
using System.Text.RegularExpressions;
using WindowsHost;

namespace System.Management;

/// <summary>
/// One WMI instance (or embedded object) with its properties.
/// </summary>
public class ManagementBaseObject
{
    private readonly Dictionary<string, object?> _properties;

    internal ManagementBaseObject(Dictionary<string, object?> properties)
    {
        _properties = properties;
    }

    /// <summary>
    /// The property's value; null when it is listed as null. A property that is not listed (or not
    /// selected) throws, as WMI does.
    /// </summary>
    public object? this[string propertyName] => _properties.TryGetValue(propertyName, out object? value)
        ? value
        : throw new KeyNotFoundException($"Not found: property '{propertyName}'.");

    internal bool TryGet(string propertyName, out object? value) => _properties.TryGetValue(propertyName, out value);

    internal ManagementBaseObject Select(IReadOnlyList<string>? propertyNames)
    {
        if (propertyNames is null)
        {
            return this;
        }

        var selected = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (string name in propertyNames)
        {
            if (_properties.TryGetValue(name, out object? value))
            {
                selected[name] = value;
            }
        }

        return new ManagementBaseObject(selected);
    }
}

/// <summary>
/// The instances a query answered.
/// </summary>
public class ManagementObjectCollection : IEnumerable, IDisposable
{
    private readonly List<ManagementBaseObject> _objects;

    internal ManagementObjectCollection(List<ManagementBaseObject> objects)
    {
        _objects = objects;
    }

    public IEnumerator GetEnumerator() => _objects.GetEnumerator();

    public void Dispose()
    {
    }
}

/// <summary>
/// Runs <c>SELECT &lt;properties|*&gt; FROM &lt;class&gt; [WHERE &lt;property&gt; = &lt;value&gt; [AND ...]]</c>
/// against the instances listed for the namespace and class.
/// </summary>
public class ManagementObjectSearcher : IDisposable
{
    private static readonly Regex QueryPattern = new(
        @"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    private static readonly Regex ConditionPattern = new(@"^\s*(?<property>\w+)\s*=\s*(?<value>.+?)\s*$");

    private readonly HostData _data;
    private readonly string _scope;
    private readonly string _query;

    public ManagementObjectSearcher(string scope, string queryString)
    {
        _data = HostData.Load();
        _scope = scope;
        _query = queryString;
    }

    /// <summary>
    /// The listed instances of the class that meet every condition, with only the selected
    /// properties. An unlisted namespace or class answers no instances (real WMI throws for an
    /// invalid class; the readers treat both as "no data").
    /// </summary>
    public ManagementObjectCollection Get()
    {
        Match query = QueryPattern.Match(_query);
        if (!query.Success)
        {
            throw new ArgumentException($"Unsupported query: {_query}");
        }

        string properties = query.Groups["properties"].Value.Trim();
        List<string>? selected = properties == "*"
            ? null
            : properties.Split(',').Select(p => p.Trim()).ToList();

        var conditions = new List<(string Property, string Value)>();
        if (query.Groups["where"].Success)
        {
            foreach (string part in Regex.Split(query.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                Match condition = ConditionPattern.Match(part);
                if (!condition.Success)
                {
                    throw new ArgumentException($"Unsupported condition: {part}");
                }

                conditions.Add((condition.Groups["property"].Value, condition.Groups["value"].Value.Trim('\'', '"')));
            }
        }

        var results = new List<ManagementBaseObject>();
        if (_data.Wmi.TryGetValue(_scope, out var classes) &&
            classes.TryGetValue(query.Groups["class"].Value, out var instances))
        {
            results.AddRange(instances
                .Where(i => conditions.All(c => Matches(i, c.Property, c.Value)))
                .Select(i => i.Select(selected)));
        }

        return new ManagementObjectCollection(results);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Values compare as text, ignoring case, so <c>TRUE</c> matches a listed <c>true</c>.
    /// </summary>
    private static bool Matches(ManagementBaseObject instance, string property, string value) =>
        instance.TryGet(property, out object? actual) &&
        string.Equals(actual?.ToString(), value, StringComparison.OrdinalIgnoreCase);
}
