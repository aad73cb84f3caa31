/*
 * Describes the machine's physical network adapters from Win32_NetworkAdapter in root\cimv2. Read
 * collects the names of adapters that are both physical and enabled, and Map turns them into one
 * "Network" entry showing the first name and a count of the rest. GetAdapters queries all physical
 * adapters and gives each a wired or wireless kind by matching its CIM name to a .NET
 * NetworkInterface description. If the .NET interfaces cannot be enumerated, this is logged and
 * each adapter's kind stays Other.
 */
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Services.Windows;

public sealed class NetworkInventoryReader
{
    private readonly CimQuery cim;
    private readonly IAppLogger logger;

    public NetworkInventoryReader(CimQuery cim, IAppLogger logger)
    {
        this.cim = cim;
        this.logger = logger;
    }

    public ComponentInfo? Read() => Map(GetActiveAdapterNames());

    public IReadOnlyList<string> GetActiveAdapterNames()
    {
        // The WQL filter returns only physical adapters with NetEnabled true. Rows without a Name
        // are skipped, and the order is whatever the query returns.
        var rows = cim.TryGetAll("SELECT Name, AdapterTypeId, NetEnabled, PhysicalAdapter FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE AND NetEnabled = TRUE", @"root\cimv2");
        var names = new List<string>();
        // The `!` only silences nullability after the null filter; no null name reaches the list.
        names.AddRange(rows.Select(r => CimQuery.GetString(r, "Name")).Where(n => n is not null)!);
        return names;
    }

    public IReadOnlyList<NetworkAdapterInfo> GetAdapters()
    {
        // Unlike GetActiveAdapterNames, disabled physical adapters are included, and they get
        // IsEnabled false.
        var rows = cim.TryGetAll("SELECT Name, NetEnabled, NetConnectionStatus, Speed FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE", @"root\cimv2");
        var kindByDescription = TryGetInterfaceKindsByDescription();

        var adapters = new List<NetworkAdapterInfo>();
        // Rows are projected first so a missing Name is filtered out before building
        // NetworkAdapterInfo. A null NetEnabled becomes false, and IsConnected is null when the
        // status is unknown, true only for status 2 and false otherwise. Kind falls back to Other
        // when no description matches the name.
        adapters.AddRange(rows
            .Select(r => new
            {
                Name = CimQuery.GetString(r, "Name"),
                NetEnabled = r["NetEnabled"] as bool?,
                NetConnectionStatus = CimQuery.GetUInt(r, "NetConnectionStatus"),
                Speed = CimQuery.GetLong(r, "Speed"),
            })
            .Where(r => r.Name is not null)
            .Select(r => new NetworkAdapterInfo
            {
                Name = r.Name!,
                IsEnabled = r.NetEnabled ?? false,
                Kind = kindByDescription.GetValueOrDefault(r.Name!, NetworkAdapterKind.Other),
                IsConnected = r.NetConnectionStatus is null ? null : r.NetConnectionStatus == 2,
                SpeedBps = r.Speed,
            }));

        return adapters;
    }

    // Wired-vs-wireless kind is taken from System.Net.NetworkInformation.NetworkInterface's type,
    // matched to the CIM adapter name by interface description.
    private Dictionary<string, NetworkAdapterKind> TryGetInterfaceKindsByDescription()
    {
        // Keys ignore case, so a CIM name matches a description that differs only in letter case.
        var map = new Dictionary<string, NetworkAdapterKind>(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (var iface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Wireless80211 and the four Ethernet types are classified; every other
                // interface type maps to Other.
                NetworkAdapterKind kind = iface.NetworkInterfaceType switch
                {
                    System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 => NetworkAdapterKind.Wireless,
                    System.Net.NetworkInformation.NetworkInterfaceType.Ethernet
                        or System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetT
                        or System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetFx
                        or System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet => NetworkAdapterKind.Wired,
                    _ => NetworkAdapterKind.Other,
                };
                // Indexer assignment means a repeated description overwrites the earlier kind
                // instead of throwing as Add would.
                map[iface.Description] = kind;
            }
        }
        catch (Exception ex)
        {
            logger.Warning("Could not enumerate network interface types.", ("error", ex.Message));
        }

        // After an exception, the map holds whatever entries were added before the failure.
        return map;
    }

    public static ComponentInfo? Map(IReadOnlyList<string> activeAdapterNames)
    {
        // With no active adapter the result is null, so the caller gets no Network entry rather
        // than a placeholder.
        if (activeAdapterNames.Count == 0)
        {
            return null;
        }

        // For example, names "A", "B", "C" give Value "A" and Detail "+2 more active adapter(s)",
        // and a single name gives a null Detail.
        return new ComponentInfo
        {
            Label = "Network",
            Value = activeAdapterNames[0],
            Detail = activeAdapterNames.Count > 1 ? $"+{activeAdapterNames.Count - 1} more active adapter(s)" : null,
        };
    }
}
