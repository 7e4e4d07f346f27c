/*
 * Drives GameNetWork from Lua against a loopback echo server on a port the system picks. The first
 * test checks that sent messages come back to onSocketMessage as id:payload and that bConnected
 * drops after Disconnect. The second test checks that a refused connection and wrong arguments
 * raise Lua errors.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LuaInterface;
using Xunit;

public class NetWorkTests : GameTest
{
    [Fact]
    public void SendsAndReceivesMessagesThroughAnEchoFromLua()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(async () =>
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            // The echo writes every received byte back on the same connection until the client
            // closes it.
            await client.GetStream().CopyToAsync(client.GetStream());
        });
        LuaState L = NewLua();
        L.DoString($@"net = Soldevio.Core.GameNetWork.New()
            net:ConnectGame('127.0.0.1', {((IPEndPoint)listener.LocalEndpoint).Port})
            got = {{}}
            net.onSocketMessage = function(id, payload) got[#got + 1] = id .. ':' .. payload end
            net:SendMessage(101, 'hello')
            net:SendMessage(102)");
        // net:Update is called on every poll, up to 500 times with 10 ms sleeps, and the loop
        // stops once got holds two entries.
        for (int i = 0; i < 500 && !true.Equals(L.DoString("net:Update(0, 0) return #got == 2")); i++) Thread.Sleep(10);
        // 102 is sent with no payload, so it comes back as "102:"; bConnected is true before
        // Disconnect and false after it.
        Assert.Equal("101:hello 102: true false", L.DoString(
            "local was = net.bConnected net:Disconnect() return table.concat(got, ' ') .. ' ' .. tostring(was) .. ' ' .. tostring(net.bConnected)"));
    }

    [Fact]
    public void ARefusedConnectionAndWrongArgumentsAreLuaErrors()
    {
        // A connection to port 1 on loopback is expected to be refused, and the pcall has to fail
        // without leaving bConnected set.
        Assert.Equal(true, NewLua().DoString(@"local net = Soldevio.Core.GameNetWork.New()
            return not pcall(net.ConnectGame, net, '127.0.0.1', 1) and not net.bConnected
                and not pcall(net.SendMessage, net, 1, nil) and not pcall(function() net.onSocketMessage = 5 end)"));
    }
}
