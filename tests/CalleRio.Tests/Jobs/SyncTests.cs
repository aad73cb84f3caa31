/*
 * Checks the sync path against TestHost's recording backend. A failed upload is queued and resent
 * with the same idempotency key once a later sync succeeds. Nothing is queued or sent before
 * activation, and a failed drain records an attempt, the error and a retry time.
 */
using System.Net;
using CalleRio.Core.Abstractions;
using CalleRio.Core.Models;

namespace CalleRio.Tests.Jobs;

public class SyncTests
{
    [Fact]
    public async Task A_failed_upload_is_queued_and_sent_again_with_its_key_by_the_next_sync()
    {
        // The backend answers 500 until BackendStatus is switched to OK below.
        using var host = new TestHost(backendStatus: HttpStatusCode.InternalServerError);
        await host.ActivateWithBackendAsync();
        var sync = host.Get<IDeviceSyncService>();
        var queue = host.Get<ISyncQueueStore>();

        await sync.SyncServiceRequestAsync("Other", "Fan is loud", "Normal");
        var queued = Assert.Single(queue.GetAll());
        Assert.Equal(SyncItemType.ServiceRequest, queued.Type);
        // The queued key equals the one sent with the failed request, so the resend can be
        // recognized as the same upload.
        Assert.Equal(queued.IdempotencyKey, Assert.Single(host.Requests).IdempotencyKey);

        host.BackendStatus = HttpStatusCode.OK;
        // After this sync, the recorded requests show the queued service request resent before the
        // optimization history is posted.
        await sync.SyncOptimizationHistoryAsync("Temporary files cleaned", DateTimeOffset.Now, "before", "after", "Successful", false);

        Assert.Empty(queue.GetAll());
        Assert.Equal(["/api/v1/service-requests", "/api/v1/service-requests", $"/api/v1/devices/{host.Get<ICustomerContext>().Device!.BackendDeviceId}/optimization-history"],
            host.Requests.Select(r => r.Path));
        Assert.Equal(queued.IdempotencyKey, host.Requests[1].IdempotencyKey);
        Assert.All(host.Requests, r => Assert.Equal("Bearer test-token", r.Authorization));
    }

    [Fact]
    public async Task Nothing_is_sent_without_activation_and_a_token_and_a_failed_item_backs_off()
    {
        using var host = new TestHost(backendStatus: HttpStatusCode.BadGateway);
        var queue = host.Get<ISyncQueueStore>();
        var drain = host.Get<ISyncQueueDrainService>();
        await host.Get<IDeviceSyncService>().SyncServiceRequestAsync("Other", "Not activated yet", "Normal");
        Assert.Empty(queue.GetAll());
        // The item is queued by hand because syncing before activation queued nothing.
        queue.Enqueue(SyncItemType.ServiceRequest, "key-1", """{"RelativeUrl":"api/v1/service-requests","BodyJson":"{}"}""");

        await drain.DrainAsync();
        Assert.Empty(host.Requests);
        Assert.Equal(0, Assert.Single(queue.GetAll()).AttemptCount);

        // Activation brings connectivity online, which drains the queue by itself too.
        await host.ActivateWithBackendAsync();
        await drain.DrainAsync();
        // WaitUntil polls because a background drain may still be running when DrainAsync returns.
        await TestHost.WaitUntil(() => queue.GetAll()[0].AttemptCount > 0);
        var failed = Assert.Single(queue.GetAll());
        Assert.Equal(1, failed.AttemptCount);
        Assert.Equal("HTTP 502", failed.LastError);
        // NextRetryAt must fall between 25 and 30 seconds from now, measured some time after the
        // failure was recorded.
        Assert.InRange(failed.NextRetryAt!.Value - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(25), TimeSpan.FromSeconds(30));

        // A drain before NextRetryAt skips the item, so the request count stays at one.
        await drain.DrainAsync();
        Assert.Single(host.Requests);
    }
}
