// Small replacement for the Zeroconf package (no registry serves it): only the members the app calls.
// The multicast DNS work is done by the served package Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    /// <summary>A host that answered a query.</summary>
    public interface IZeroconfHost
    {
        /// <summary>The service instance name, e.g. NAME of NAME._http._tcp.local.</summary>
        string DisplayName { get; }

        /// <summary>The host's IPv4 address.</summary>
        string Id { get; }
    }

    public static class ZeroconfResolver
    {
        private class Host : IZeroconfHost
        {
            public string DisplayName { get; set; }

            public string Id { get; set; }
        }

        /// <summary>Sends a PTR query for protocol (again after a failed send, up to retries times) and collects the hosts that answer within scanTime.</summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default, int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, CancellationToken cancellationToken = default)
        {
            if (scanTime == default)
                scanTime = TimeSpan.FromSeconds(2);
            var service = new DomainName(protocol.TrimEnd('.'));
            var hosts = new Dictionary<string, Host>();
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (s, e) =>
                {
                    var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                    foreach (var ptr in records.OfType<PTRRecord>().Where(r => r.Name == service))
                    {
                        var name = ptr.DomainName.Labels[0];
                        var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == ptr.DomainName);
                        var a = records.OfType<ARecord>().FirstOrDefault(r => srv != null && r.Name == srv.Target);
                        var host = new Host { DisplayName = name, Id = (a?.Address ?? e.RemoteEndPoint.Address).ToString() };
                        bool added;
                        lock (hosts)
                        {
                            added = !hosts.ContainsKey(name);
                            hosts[name] = host;
                        }
                        if (added)
                            callback?.Invoke(host);
                    }
                };
                mdns.Start();
                // The query goes out twice in the scan (as a querier repeats it after more than a
                // second), so an answer that a responder held back the first time still arrives.
                for (var query = 0; query < 2; query++)
                {
                    for (var i = 0; ; i++)
                    {
                        try
                        {
                            mdns.SendQuery(service, type: DnsType.PTR);
                            break;
                        }
                        catch (Exception) when (i < retries)
                        {
                            await Task.Delay(retryDelayMilliseconds, cancellationToken);
                        }
                    }
                    await Task.Delay(query == 0 ? scanTime * 0.6 : scanTime * 0.4, cancellationToken);
                }
                mdns.Stop();
            }
            lock (hosts)
                return hosts.Values.ToList<IZeroconfHost>();
        }
    }
}
