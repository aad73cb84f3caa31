/*
 * Checks that GPU vendor identification comes from markers in the adapter name and reports a
 * confidence. The helper wraps a name in an active adapter with Unknown classification.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;

namespace CalleRio.Tests.Core;

public class GpuVendorRulesTests
{
    private static GpuVendorIdentification Identify(string name) =>
        GpuVendorRules.Identify(new GpuAdapterInfo { Name = name, Classification = GpuClassification.Unknown, IsActive = true });

    [Fact]
    public void Vendor_comes_from_name_markers_and_an_unmatched_name_stays_unknown()
    {
        // Product-line names alone are enough: Quadro maps to Nvidia, ATI to Amd, and Arc or Iris
        // with Intel to Intel. A matched name gets Certain confidence.
        Assert.Equal(GpuVendor.Nvidia, Identify("NVIDIA GeForce RTX 4070").Vendor);
        Assert.Equal(GpuVendor.Nvidia, Identify("Quadro P2000").Vendor);
        Assert.Equal(GpuVendor.Amd, Identify("AMD Radeon RX 7900 XTX").Vendor);
        Assert.Equal(GpuVendor.Amd, Identify("ATI Mobility 5450").Vendor);
        Assert.Equal(GpuVendor.Intel, Identify("Intel(R) Arc(TM) A770 Graphics").Vendor);
        var iris = Identify("Intel(R) Iris(R) Xe Graphics");
        Assert.Equal((GpuVendor.Intel, ConfidenceLevel.Certain), (iris.Vendor, iris.Confidence));

        // An unmatched name gives Unknown with Possible confidence. A null adapter or a blank name
        // is also Unknown.
        var basic = Identify("Microsoft Basic Display Adapter");
        Assert.Equal((GpuVendor.Unknown, ConfidenceLevel.Possible), (basic.Vendor, basic.Confidence));
        Assert.Equal(GpuVendor.Unknown, GpuVendorRules.Identify(null).Vendor);
        Assert.Equal(GpuVendor.Unknown, Identify(" ").Vendor);
    }
}
