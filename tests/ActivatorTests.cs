/*
 * Runs the Activator against the local activation server, which refuses every request, and checks
 * the key format rules, local failures, the refusal path and the busy guard. xUnit creates
 * ActivationServerFixture once for the class and disposes it after the last test, which stops the
 * server and clears ACTIVATION_API_URL. Each test's constructor deletes the save file and sets the
 * URL again, because one test points it at a dead port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SelbeRio.Interface.DRM.Code.Activation;
using Xunit;
using Activator = SelbeRio.Interface.DRM.Code.Activation.Activator;

public sealed class ActivationServerFixture : IDisposable
{
    public readonly string Url;
    private readonly HttpListener Server;

    public ActivationServerFixture()
    {
        var port = FreePort();
        Server = StandInActivationServer.Start(port);
        Url = "http://127.0.0.1:" + port;
    }

    public static int FreePort()
    {
        // Binding to port 0 lets the system choose an unused port, which is read back and then
        // released so the server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose()
    {
        Server.Close();
        Environment.SetEnvironmentVariable("ACTIVATION_API_URL", null);
    }
}

public class ActivatorTests : IClassFixture<ActivationServerFixture>
{
    private const string Key = "ab1-2cd-x9z";

    public ActivatorTests(ActivationServerFixture server)
    {
        ActivationResultTests.DeleteSaveFile();
        // The Activator is pointed at this fixture's server through this variable;
        // UnreachableServerGivesConnectionError shows that changing it changes where requests go.
        Environment.SetEnvironmentVariable("ACTIVATION_API_URL", server.Url);
    }

    private static Task<ActivationResult> NextResult(Activator activator)
    {
        // RunContinuationsAsynchronously keeps the test's code after the await from running inside
        // the Activator's event raise. TrySetResult ignores later results, and WaitAsync turns a
        // result that never comes into a TimeoutException after 30 seconds, so the test does not
        // hang.
        var result = new TaskCompletionSource<ActivationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        activator.ActivationResultRecived += received => result.TrySetResult(received);
        return result.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public void KeyFormatIsThreeGroupsOfThreeLettersOrDigits()
    {
        // A valid key is three groups of three letters or digits joined by hyphens, in either
        // case. A blank key, two groups, four characters in one group, or an underscore all fail.
        Assert.True(Activator.IsValidKey(Key));
        Assert.True(Activator.IsValidKey("AB1-2CD-X9Z"));
        Assert.False(Activator.IsValidKey(" "));
        Assert.False(Activator.IsValidKey("ab1-2cd"));
        Assert.False(Activator.IsValidKey("ab1-2cd-x9zz"));
        Assert.False(Activator.IsValidKey("ab1-2c_-x9z"));
    }

    [Fact]
    public async Task MalformedKeyFailsLocally()
    {
        var activator = new Activator("com.selberio.test");
        var result = NextResult(activator);
        activator.Activate("ab1-2cd");

        // A malformed key fails locally and leaves the activator in ERROR and no longer busy.
        Assert.Equal(ActivationResultMetadata.KEY_FORMAT_FAIL_LOCAL, (await result).Metadata);
        Assert.Equal(ActivatorStatus.ERROR, activator.Status);
        Assert.False(activator.IsBusy);
    }

    [Fact]
    public async Task ServerRefusalIsRaisedAndStoredAndLeavesNothingToReactivate()
    {
        var activator = new Activator("com.selberio.test");
        var result = NextResult(activator);
        activator.Activate(Key);
        var refusal = await result;

        // The server always refuses. Verify passing shows that the client accepted the server's
        // signature, and the stored copy carries the same key and signature.
        Assert.True(refusal.Error);
        Assert.False(refusal.Activated);
        Assert.Equal(ActivationResultMetadata.UNKNOWN, refusal.Metadata);
        Assert.Equal(Key, refusal.Key);
        Assert.True(refusal.Verify());
        var stored = ActivationResult.ReadFromFile();
        Assert.Equal(Key, stored.Key);
        Assert.Equal(refusal.Signature, stored.Signature);

        var next = new Activator("com.selberio.test");
        // After a refusal there is nothing to reactivate or verify, so ReActivate starts no
        // request.
        Assert.False(next.ShouldReactivate || next.ShouldVerify);
        next.ReActivate();
        Assert.False(next.IsBusy);
    }

    [Fact]
    public async Task UnreachableServerGivesConnectionError()
    {
        // The port was just released and nothing listens on it, so the connection fails.
        Environment.SetEnvironmentVariable("ACTIVATION_API_URL", "http://127.0.0.1:" + ActivationServerFixture.FreePort());
        var activator = new Activator("com.selberio.test");
        var result = NextResult(activator);
        activator.Activate(Key);

        Assert.Equal(ActivationResultMetadata.CONNECTION_ERROR_LOCAL, (await result).Metadata);
        Assert.Equal(ActivatorStatus.ERROR, activator.Status);
    }

    [Fact]
    public async Task VerifyWithoutStoredRecordGivesNoData()
    {
        var activator = new Activator("com.selberio.test");
        var result = NextResult(activator);
        activator.Verify();

        // The constructor deleted the save file, so Verify has no record to send.
        Assert.Equal(ActivationResultMetadata.NO_DATA_LOCAL, (await result).Metadata);
    }

    [Fact]
    public async Task SecondRequestWhileBusyThrows()
    {
        var activator = new Activator("com.selberio.test");
        var result = NextResult(activator);
        activator.Activate(Key);

        // A second Activate while the first is still running throws AccessViolationException. The
        // first result is then awaited so it cannot spill into the next test.
        Assert.Throws<AccessViolationException>(() => activator.Activate(Key));
        await result;
        Assert.False(activator.IsBusy);
    }
}
