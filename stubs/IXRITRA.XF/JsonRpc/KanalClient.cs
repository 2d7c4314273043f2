// Stand-in for the maker's IXRITRA.Funktionen.JsonRpc.KanalClient: one TCP connection to the office
// server, multiplexed (Nerdbank.Streams MultiplexingStream) into named channels; each channel carries
// StreamJsonRpc messages and is used through a typed proxy of the channel interface.
// KanalHost is its server side: it accepts channels by the same names and attaches a target object.
using Nerdbank.Streams;
using StreamJsonRpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.JsonRpc
{
    public class KanalClient : IDisposable
    {
        private readonly eMessageFormatter _formatter;
        private MultiplexingStream _multiplexer;
        private readonly List<StreamJsonRpc.JsonRpc> _kanäle = new List<StreamJsonRpc.JsonRpc>();

        public KanalClient(eMessageFormatter formatter)
        {
            _formatter = formatter;
        }

        public TcpClient TcpClient { get; private set; } = new TcpClient();

        /// <summary>Connects to the first reachable address and starts the channel multiplexer over the connection.</summary>
        public async Task ConnectAsync(IPAddress[] adressen, int port)
        {
            await TcpClient.ConnectAsync(adressen, port);
            _multiplexer = await MultiplexingStream.CreateAsync(TcpClient.GetStream());
        }

        /// <summary>Offers the named channel to the server and returns a proxy of T over it.</summary>
        public async Task<T> VerbindeMitKanalAsync<T>(string name) where T : class
        {
            if (_multiplexer == null)
                throw new InvalidOperationException("KanalClient ist nicht verbunden");
            var kanal = await _multiplexer.OfferChannelAsync(name);
            var rpc = KanalFormat.Erzeuge(kanal.AsStream(), _formatter);
            lock (_kanäle)
            {
                _kanäle.Add(rpc);
            }
            // Arguments go by name, so overloads of the same arity (by number / by ID) are told apart.
            var proxy = rpc.Attach<T>(new JsonRpcProxyOptions { ServerRequiresNamedArguments = true });
            rpc.StartListening();
            return proxy;
        }

        public void Dispose()
        {
            lock (_kanäle)
            {
                foreach (var k in _kanäle)
                    k.Dispose();
                _kanäle.Clear();
            }
            _multiplexer?.Dispose();
            _multiplexer = null;
            TcpClient?.Dispose();
        }
    }

    internal static class KanalFormat
    {
        internal static StreamJsonRpc.JsonRpc Erzeuge(Stream stream, eMessageFormatter formatter)
        {
            var f = new JsonMessageFormatter();
            f.JsonSerializer.Converters.Add(new Newtonsoft.Json.Converters.VersionConverter());
            return new StreamJsonRpc.JsonRpc(new HeaderDelimitedMessageHandler(stream, stream, f));
        }
    }

    /// <summary>
    /// Server side of KanalClient: listens on TCP, and on every connection accepts the named channels
    /// and attaches the target object given for each name.
    /// </summary>
    public class KanalHost : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Func<IReadOnlyDictionary<string, object>> _ziele;
        private readonly eMessageFormatter _formatter;
        private readonly CancellationTokenSource _ende = new CancellationTokenSource();

        /// <param name="ziele">called per connection: channel name -> object serving it</param>
        public KanalHost(IPEndPoint endpunkt, Func<IReadOnlyDictionary<string, object>> ziele, eMessageFormatter formatter = eMessageFormatter.JsonSerializer)
        {
            _listener = new TcpListener(endpunkt);
            _ziele = ziele;
            _formatter = formatter;
        }

        public IPEndPoint Endpunkt => (IPEndPoint)_listener.LocalEndpoint;

        public void Start()
        {
            _listener.Start();
            _ = Task.Run(AnnehmenAsync);
        }

        private async Task AnnehmenAsync()
        {
            while (!_ende.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_ende.Token);
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => VerbindungAsync(client));
            }
        }

        private async Task VerbindungAsync(TcpClient client)
        {
            using (client)
            {
                try
                {
                    await using var mx = await MultiplexingStream.CreateAsync(client.GetStream(), _ende.Token);
                    var rpcs = new List<StreamJsonRpc.JsonRpc>();
                    var aufgaben = new List<Task>();
                    foreach (var ziel in _ziele())
                    {
                        aufgaben.Add(Task.Run(async () =>
                        {
                            var kanal = await mx.AcceptChannelAsync(ziel.Key, _ende.Token);
                            var rpc = KanalFormat.Erzeuge(kanal.AsStream(), _formatter);
                            rpc.AddLocalRpcTarget(ziel.Value, new JsonRpcTargetOptions { DisposeOnDisconnect = false });
                            lock (rpcs)
                            {
                                rpcs.Add(rpc);
                            }
                            rpc.StartListening();
                        }));
                    }
                    await Task.WhenAny(mx.Completion, Task.Delay(Timeout.Infinite, _ende.Token));
                    lock (rpcs)
                    {
                        foreach (var r in rpcs)
                            r.Dispose();
                    }
                }
                catch (Exception)
                {
                    // connection ended
                }
            }
        }

        public void Dispose()
        {
            _ende.Cancel();
            _listener.Stop();
        }
    }
}
