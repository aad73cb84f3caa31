/*
 * Checks three graphics rules: classifying a GPU from its name and VRAM size, judging an idle
 * dedicated card beside active integrated graphics, and rating driver state. A fixed timestamp
 * keeps findings repeatable.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class GraphicsDiagnosticRulesTests
{
    private static readonly DateTimeOffset Now = new(2025, 6, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Lets VRAM sizes be written as whole MiB, so a boundary and its neighbour can be one byte
    /// apart.
    /// </summary>
    private const long MiB = 1024L * 1024;

    private static GpuAdapterInfo Adapter(string name, GpuClassification classification, bool active) =>
        new() { Name = name, Classification = classification, IsActive = active };

    [Fact]
    public void Gpu_is_classified_by_name_markers_first_and_by_clear_vram_sizes_otherwise()
    {
        // Name markers override VRAM: "Radeon(TM) Graphics" is Integrated despite 8192 MiB, and
        // "RX 6600" is Dedicated with only 256 MiB. Known names also classify with no VRAM figure.
        Assert.Equal(GpuClassification.Integrated, GraphicsDiagnosticRules.ClassifyGpu("AMD Radeon(TM) Graphics", 8192 * MiB));
        Assert.Equal(GpuClassification.Integrated, GraphicsDiagnosticRules.ClassifyGpu("Intel(R) UHD Graphics 770", null));
        Assert.Equal(GpuClassification.Integrated, GraphicsDiagnosticRules.ClassifyGpu("Microsoft Basic Display Adapter", null));
        Assert.Equal(GpuClassification.Dedicated, GraphicsDiagnosticRules.ClassifyGpu("AMD Radeon RX 6600", 256 * MiB));
        Assert.Equal(GpuClassification.Dedicated, GraphicsDiagnosticRules.ClassifyGpu("NVIDIA GeForce RTX 4060", null));

        // For an unmarked name, 4096 MiB or more is Dedicated, below 512 MiB is Integrated, and
        // anything in between is Unknown. For example, 4096 MiB minus one byte is Unknown while
        // 512 MiB minus one byte is Integrated. With no VRAM figure the result is Unknown.
        Assert.Equal(GpuClassification.Dedicated, GraphicsDiagnosticRules.ClassifyGpu("Contoso GPU", 4096 * MiB));
        Assert.Equal(GpuClassification.Unknown, GraphicsDiagnosticRules.ClassifyGpu("Contoso GPU", 4096 * MiB - 1));
        Assert.Equal(GpuClassification.Unknown, GraphicsDiagnosticRules.ClassifyGpu("Contoso GPU", 512 * MiB));
        Assert.Equal(GpuClassification.Integrated, GraphicsDiagnosticRules.ClassifyGpu("Contoso GPU", 512 * MiB - 1));
        Assert.Equal(GpuClassification.Unknown, GraphicsDiagnosticRules.ClassifyGpu("Contoso GPU", null));
    }

    [Fact]
    public void Idle_dedicated_card_beside_active_integrated_graphics_is_a_cable_hint_on_a_desktop_and_normal_on_a_laptop()
    {
        // The dedicated card is inactive and the integrated one is active, which is the pattern
        // under test.
        IReadOnlyList<GpuAdapterInfo> idleCard =
            [Adapter("NVIDIA GeForce RTX 4060", GpuClassification.Dedicated, false), Adapter("Intel(R) UHD Graphics 770", GpuClassification.Integrated, true)];

        // The same adapters give an Attention connection-risk finding on a desktop but an
        // Informational hybrid-graphics finding on a laptop. The ! operator asserts that both are
        // non-null.
        var desktop = GraphicsDiagnosticRules.EvaluateConnectionRisk(idleCard, isLikelyLaptop: false, Now)!;
        Assert.Equal(("graphics-connection-risk", FindingSeverity.Attention), (desktop.FindingId, desktop.Severity));
        var laptop = GraphicsDiagnosticRules.EvaluateConnectionRisk(idleCard, isLikelyLaptop: true, Now)!;
        Assert.Equal(("graphics-hybrid-graphics", FindingSeverity.Informational), (laptop.FindingId, laptop.Severity));

        // An active dedicated card, or integrated graphics alone, produces no finding.
        Assert.Null(GraphicsDiagnosticRules.EvaluateConnectionRisk(
            [Adapter("NVIDIA GeForce RTX 4060", GpuClassification.Dedicated, true), Adapter("Intel(R) UHD Graphics 770", GpuClassification.Integrated, false)], false, Now));
        Assert.Null(GraphicsDiagnosticRules.EvaluateConnectionRisk([Adapter("Intel(R) UHD Graphics 770", GpuClassification.Integrated, true)], false, Now));
    }

    [Fact]
    public void Basic_display_adapter_is_critical_even_with_an_OK_status()
    {
        // The basic adapter is Critical even when its status reads OK. A named GPU with status
        // "Error" is Attention, and a null status is Informational.
        Assert.Equal(FindingSeverity.Critical, GraphicsDiagnosticRules.EvaluateDriverState("Microsoft Basic Display Adapter", "OK", Now).Severity);
        Assert.Equal(FindingSeverity.Attention, GraphicsDiagnosticRules.EvaluateDriverState("NVIDIA GeForce RTX 4060", "Error", Now).Severity);
        Assert.Equal(FindingSeverity.Informational, GraphicsDiagnosticRules.EvaluateDriverState("NVIDIA GeForce RTX 4060", null, Now).Severity);
    }
}
