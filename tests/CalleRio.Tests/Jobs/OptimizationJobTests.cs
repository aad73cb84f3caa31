/*
 * Drives the optimization screen end to end. A large file in a redirected temp folder makes the
 * scan offer the temp clean-up card, and applying it deletes the file, adds one history entry and
 * disables the command. A separately built card whose handler throws shows that a failure becomes
 * a Failed result carrying the exception's message, with the command runnable again.
 */
using CalleRio.App.ViewModels;
using CalleRio.Core.Models;

namespace CalleRio.Tests.Jobs;

public class OptimizationJobTests
{
    [Fact]
    public async Task Scan_offers_temp_clean_up_and_applying_it_removes_the_files_and_records_history()
    {
        using var host = new TestHost();
        var temp = Directory.CreateDirectory(Path.Combine(host.DataFolder, "tmp")).FullName;
        // TMPDIR is process-wide, so its previous value is restored in the finally block. Leaving
        // it changed would redirect temp lookups in every later test in the process.
        var previousTemp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", temp);
        try
        {
            using (var file = File.Create(Path.Combine(temp, "setup-cache.bin")))
            {
                file.SetLength(60_000_000);
            }
            var vm = host.Get<OptimizationViewModel>();

            await vm.ScanCommand.ExecuteAsync(null);

            Assert.True(vm.HasScanned);
            var card = vm.CategoryGroups.SelectMany(g => g.Actions).Single(a => a.Action.Id == "temp-cleanup");
            Assert.True(card.HasApplyHandler);
            await card.ApplyCommand.ExecuteAsync(null);

            Assert.False(File.Exists(Path.Combine(temp, "setup-cache.bin")));
            Assert.Equal("temp-cleanup", Assert.Single(vm.History).ActionId);
            Assert.False(card.ApplyCommand.CanExecute(null));

            var failing = new OptimizationActionCardViewModel(card.Action, _ => Task.FromException<OptimizationResult>(new IOException("The disk is full.")));
            await failing.ApplyCommand.ExecuteAsync(null);
            Assert.Equal((OptimizationResultStatus.Failed, "The disk is full."), (failing.Result?.Status, failing.Result?.Error));
            Assert.True(failing.ApplyCommand.CanExecute(null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", previousTemp);
        }
    }
}
