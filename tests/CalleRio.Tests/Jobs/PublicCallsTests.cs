/*
 * Calls the rule and service classes directly, without a host. The tests cover hardware snapshot
 * comparison, installer signature checks on a temp file, the driver installation gate and the
 * tuning-action state machine.
 */
using CalleRio.Core.Models;
using CalleRio.Core.Rules;
using CalleRio.Services.Logging;
using CalleRio.Services.Windows;

namespace CalleRio.Tests.Jobs;

public class PublicCallsTests
{
    /// <summary>
    /// Every line except Memory is fixed, so any reported change can only come from the memory
    /// value.
    /// </summary>
    private static DeviceSnapshot Snapshot(string memory)
    {
        static ComponentInfo Line(string label, string value) => new() { Label = label, Value = value };
        return new DeviceSnapshot
        {
            Processor = Line("Processor", "Example CPU"),
            Memory = Line("Memory", memory),
            Graphics = Line("Graphics", "Example GPU"),
            Storage = Line("Storage", "1 TB SSD"),
            Motherboard = Line("Motherboard", "Example board"),
            Monitor = Line("Monitor", "27 inch"),
            OperatingSystem = Line("Windows", "Windows 11")
        };
    }

    [Fact]
    public void Hardware_change_detector_reports_only_changed_components()
    {
        var now = DateTimeOffset.Now;

        Assert.Empty(HardwareChangeDetector.Compare(Snapshot("16 GB"), Snapshot("16 GB"), now));
        // Going from 16 GB to 32 GB must yield exactly one change, carrying both the old and the
        // new memory value.
        var change = Assert.Single(HardwareChangeDetector.Compare(Snapshot("16 GB"), Snapshot("32 GB"), now));
        Assert.Equal((HardwareComponentType.Memory, "16 GB", "32 GB"), (change.ComponentType, change.PreviousValue, change.NewValue));
    }

    [Fact]
    public void Signature_verifier_reports_an_unsigned_file_and_a_missing_one_as_not_signed()
    {
        using var logger = new SerilogAppLogger();
        var verifier = new DriverPackageSignatureVerifier(logger);
        // GetTempFileName creates the file, so appending ".missing" gives a path that does not
        // exist. The finally block deletes the file even when an assertion fails.
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "not a signed installer");

            Assert.False(verifier.Verify(file).IsSigned);
            var missing = verifier.Verify(file + ".missing");
            Assert.Equal((false, "File not found."), (missing.IsSigned, missing.Error));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void Installation_gate_approves_only_when_every_check_passes_including_the_signature()
    {
        // The first four arguments are separate checks. With all of them true only the signature
        // decides, and a null signature result counts as not verified.
        Assert.True(DriverInstallationSafetyGate.Evaluate(true, true, true, true, signatureVerified: true).Approved);

        var unverified = DriverInstallationSafetyGate.Evaluate(true, true, true, true, signatureVerified: null);
        Assert.False(unverified.Approved);
        Assert.Equal(["The installer package's digital signature could not be verified."], unverified.BlockReasons);
        // All four checks false with a verified signature give four block reasons, one per failed
        // check.
        Assert.Equal(4, DriverInstallationSafetyGate.Evaluate(false, false, false, false, signatureVerified: true).BlockReasons.Count);
        Assert.Equal(RollbackAvailability.DependsOnWindowsAndDriver, DriverInstallationSafetyGate.EvaluateRollback(null));
    }

    [Fact]
    public void Tuning_actions_follow_review_confirm_execute_verify_and_end_in_terminal_states()
    {
        // The expected path through the states. Zipping it with itself shifted by one checks every
        // neighbouring pair as a transition.
        TuningActionStatus[] path = [TuningActionStatus.Available, TuningActionStatus.ReviewRequired, TuningActionStatus.Confirmed,
            TuningActionStatus.Executing, TuningActionStatus.Verification, TuningActionStatus.Succeeded,
            TuningActionStatus.RollbackAvailable, TuningActionStatus.RolledBack];

        Assert.All(path.Zip(path.Skip(1)), step => Assert.True(TuningActionStateMachine.IsValidTransition(step.First, step.Second)));
        // Skipping the review and confirm steps is rejected, and so is staying in the same state.
        Assert.False(TuningActionStateMachine.IsValidTransition(TuningActionStatus.Available, TuningActionStatus.Executing));
        Assert.False(TuningActionStateMachine.IsValidTransition(TuningActionStatus.Confirmed, TuningActionStatus.Confirmed));
        Assert.True(TuningActionStateMachine.IsTerminal(TuningActionStatus.Cancelled));
        Assert.False(TuningActionStateMachine.IsTerminal(TuningActionStatus.Failed));
    }
}
