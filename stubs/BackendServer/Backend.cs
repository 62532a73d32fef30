// Stand-in for the VPN account backend: its routes, answered from backend.data and the request.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace BackendServer
{
    class Backend
    {
        readonly List<string[]> data;
        readonly string folder;
        readonly ConcurrentDictionary<string, string[]> sessions = new ConcurrentDictionary<string, string[]>();
        readonly ConcurrentDictionary<string, DateTime> wireguardSessions = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// The key is 32 bytes taken from two new GUIDs each run, with no private key behind it. A
        /// WireGuard public key is the Curve25519 key derived from a private key, so nothing can
        /// complete a handshake against this one.
        /// </summary>
        readonly string serverPublicKey = Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        static readonly TimeSpan WireguardTtl = TimeSpan.FromHours(1);

        internal Backend(string folder)
        {
            this.folder = folder;
            data = File.ReadAllLines(Path.Combine(folder, "backend.data"))
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split('|'))
                .ToList();
        }

        IEnumerable<string[]> Rows(string kind) => data.Where(r => r[0] == kind);

        string[] Server(string name) => Rows("server").First(s => s[1] == name);

        /// <summary>
        /// Where HTTPS is served: this machine's own address and the addresses of the servers.
        /// </summary>
        internal IEnumerable<IPAddress> HttpsAddresses() =>
            new[] { "127.0.0.1" }.Concat(Rows("server").Select(s => s[2])).Distinct().Select(IPAddress.Parse);

        /// <summary>
        /// Answers one request with its status, content type and body.
        /// </summary>
        internal (int, string, string) Handle(string method, string target, string bearer, string body, string clientIp, string localIp)
        {
            var query = target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "";
            var q = query.Split('&').Where(p => p.Contains("=")).ToDictionary(
                p => Uri.UnescapeDataString(p.Substring(0, p.IndexOf('='))),
                p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));
            var path = target.Split('?')[0].Trim('/');
            Console.WriteLine($"{method} /{path}");

            var storage = Regex.Match(path, "^storage/project/([^/]+)/files/([^/]+)/([^/]+)$");
            if (storage.Success)
            {
                return RemoteFile(storage.Groups[1].Value, storage.Groups[2].Value, storage.Groups[3].Value);
            }
            switch (path)
            {
                case "wireguard/connect":
                    return WireguardConnect(body, localIp);
                case "wireguard/update":
                    return WireguardSession(body, true);
                case "wireguard/disconnect":
                    return WireguardSession(body, false);
                case "user/login":
                    return Login(q);
                case "user/verify":
                    return Ok(Json(Result(q.TryGetValue("access_token", out var token) && sessions.ContainsKey(token) ? "OK" : "NOT_AUTHORIZED")));
                case "user/isVpn":
                    return Ok(Json(Result(Rows("server").Any(s => s[2] == clientIp) ? "OK" : "NOT_VPN")));
                case "user/config":
                    return Ok(Json(new Dictionary<string, object> { ["result"] = "OK", ["config"] = Rows("config").ToDictionary(r => r[1], r => (object)r[2]) }));
            }
            if (!path.StartsWith("user/"))
            {
                return (404, "application/json", Json(new Dictionary<string, object> { ["result"] = "INVALID", ["error"] = "Not found." }));
            }
            if (bearer == null || !sessions.TryGetValue(bearer, out var account))
            {
                return Ok(Json(Result("NOT_AUTHORIZED")));
            }
            switch (path)
            {
                case "user/logout":
                    sessions.TryRemove(bearer, out _);
                    return Ok(Json(Result("OK")));
                case "user/current":
                    return Ok(Json(new Dictionary<string, object> { ["result"] = "OK", ["subscriber"] = Subscriber(account) }));
                case "user/credentials":
                    return Credentials(q);
                case "user/countries":
                    return Ok(Json(new Dictionary<string, object>
                    {
                        ["countries"] = Rows("server").GroupBy(s => s[3]).Select(g => new Dictionary<string, object> { ["country"] = g.Key, ["servers"] = g.Count() }),
                        ["private_groups"] = Rows("group").Select(g => new Dictionary<string, object> { ["name"] = g[1] }),
                        ["dns_servers"] = DnsServers()
                    }));
                case "user/locations":
                    return Ok(Json(new Dictionary<string, object>
                    {
                        ["result"] = "OK",
                        ["locations"] = Rows("location").Select(l => new Dictionary<string, object> { ["name"] = l[1], ["description"] = l[2] }),
                        ["dns_servers"] = DnsServers(),
                        ["profiles"] = Rows("profile").Select(p => new Dictionary<string, object> { ["name"] = p[1], ["label"] = new Dictionary<string, object> { ["description"] = p[2] } }),
                        ["vpn_custom_locations"] = Rows("location").Select(l => new Dictionary<string, object> { ["location"] = l[1], ["proxy_location"] = "", ["proxy_optimal"] = false })
                    }));
                case "user/counters":
                    return Ok(Json(new Dictionary<string, object> { ["result"] = "OK", ["rx"] = long.Parse(account[9]), ["tx"] = long.Parse(account[10]) }));
                case "user/remainingTraffic":
                    var limit = long.Parse(account[12]);
                    var used = long.Parse(account[13]);
                    return Ok(Json(new Dictionary<string, object>
                    {
                        ["result"] = "OK",
                        ["traffic_start"] = long.Parse(account[11]),
                        ["traffic_limit"] = limit,
                        ["traffic_used"] = used,
                        ["traffic_remaining"] = limit == 0 ? 0 : limit - used
                    }));
                case "user/remoteConfig":
                    return Ok(Json(RemoteConfig()));
                case "user/purchase":
                    // The store's billing is not to be had here, so no purchase is ever confirmed.
                    return Ok(Json(new Dictionary<string, object> { ["error"] = "The purchase could not be confirmed." }));
                case "user/provide":
                    return Provide(q, clientIp);
                case "user/feedback":
                    return Ok(Json(Result("OK")));
            }
            return (404, "application/json", Json(new Dictionary<string, object> { ["result"] = "INVALID", ["error"] = "Not found." }));
        }

        (int, string, string) Login(Dictionary<string, string> q)
        {
            q.TryGetValue("login", out var login);
            q.TryGetValue("password", out var password);
            var account = Rows("account").FirstOrDefault(a => a[1] == login && a[2] == password);
            if (account == null)
            {
                return Ok(Json(new Dictionary<string, object> { ["result"] = "NOT_AUTHORIZED", ["error"] = "Wrong login or password." }));
            }
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = account;
            return Ok(Json(new Dictionary<string, object> { ["result"] = "OK", ["access_token"] = token, ["subscriber"] = Subscriber(account) }));
        }

        (int, string, string) Credentials(Dictionary<string, string> q)
        {
            q.TryGetValue("country", out var country);
            var server = Rows("server").FirstOrDefault(s => s[3] == country);
            if (server == null)
            {
                return Ok(Json(new Dictionary<string, object> { ["result"] = "INVALID", ["error"] = $"No server in country {country}." }));
            }
            return Ok(Json(new Dictionary<string, object>
            {
                ["result"] = "OK", ["ip"] = server[2], ["port"] = server[7], ["username"] = server[4], ["password"] = server[5],
                ["country"] = server[3], ["name"] = server[1], ["protocol"] = server[6], ["cert"] = false
            }));
        }

        /// <summary>
        /// Hands out the servers of a country, a private group or a custom location's country.
        /// </summary>
        (int, string, string) Provide(Dictionary<string, string> q, string clientIp)
        {
            IEnumerable<string[]> servers = new string[0][];
            if (q.TryGetValue("country", out var country))
            {
                servers = Rows("server").Where(s => s[3] == country);
            }
            else if (q.TryGetValue("private_group", out var group))
            {
                servers = Rows("group").Where(g => g[1] == group).SelectMany(g => g[2].Split(',')).Select(Server);
            }
            else if (q.TryGetValue("location", out var location))
            {
                servers = Rows("location").Where(l => l[1] == location).SelectMany(l => Rows("server").Where(s => s[3] == l[3]));
            }
            var list = servers.ToList();
            if (list.Count == 0)
            {
                return Ok(Json(new Dictionary<string, object> { ["result"] = "INVALID", ["error"] = "No server for this node." }));
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Ok(Json(new Dictionary<string, object>
            {
                ["result"] = "OK",
                ["client_ip"] = clientIp,
                ["username"] = list[0][4],
                ["password"] = list[0][5],
                ["protocol"] = list[0][6],
                ["servers"] = list.Select(s => new Dictionary<string, object> { ["name"] = s[1], ["address"] = s[2], ["country"] = s[3] }),
                ["proxy"] = new object[0],
                ["config"] = new Dictionary<string, object> { ["dns"] = Rows("dns").Select(d => d[1]) },
                ["create_time"] = now,
                ["expire_time"] = now + 3600
            }));
        }

        /// <summary>
        /// Serves a remote file of the carrier by its kind and the hash of its content; anything
        /// else is not found, with an empty body.
        /// </summary>
        (int, string, string) RemoteFile(string carrierId, string kind, string hash)
        {
            var file = Rows("file").FirstOrDefault(f => f[1] == kind);
            if (carrierId != Rows("carrier").First()[1] || file == null || FileHash(file[2]) != hash)
            {
                return (404, "text/plain", "");
            }
            return (200, "text/plain", File.ReadAllText(Path.Combine(folder, file[2])));
        }

        /// <summary>
        /// Opens a WireGuard session for the client's public key on the server the request reached.
        /// </summary>
        (int, string, string) WireguardConnect(string body, string localIp)
        {
            var key = Regex.Match(body, "\"public_key\"\\s*:\\s*\"([^\"]+)\"");
            if (!key.Success)
            {
                return (400, "application/json", "");
            }
            var id = Guid.NewGuid().ToString("N");
            wireguardSessions[id] = DateTime.UtcNow + WireguardTtl;
            var number = wireguardSessions.Count % 250 + 2;
            return Ok(Json(new Dictionary<string, object>
            {
                ["session_id"] = id,
                ["server_public_key"] = serverPublicKey,
                ["internal_ip"] = $"10.8.0.{number}",
                ["internal_ip_len"] = "32",
                ["internal_ip6"] = $"fd00:8::{number:x}",
                ["internal_ip6_len"] = "128",
                ["connect_ip"] = localIp,
                ["connect_port"] = 51820,
                ["connect_ip6"] = "",
                ["rx_timeout"] = 180,
                ["persistent_keepalive"] = 25,
                ["ttl"] = (long)WireguardTtl.TotalSeconds
            }));
        }

        /// <summary>
        /// Answers for a known, unexpired session: update keeps it for another TTL, disconnect ends
        /// it. An unknown session is not found, with an empty body.
        /// </summary>
        (int, string, string) WireguardSession(string body, bool keep)
        {
            var id = Regex.Match(body, "\"session_id\"\\s*:\\s*\"([^\"]+)\"").Groups[1].Value;
            if (!wireguardSessions.TryRemove(id, out var expiry) || expiry < DateTime.UtcNow)
            {
                return (404, "application/json", "");
            }
            if (!keep)
            {
                return Ok(Json(Result("OK")));
            }
            wireguardSessions[id] = DateTime.UtcNow + WireguardTtl;
            return Ok(Json(new Dictionary<string, object> { ["ttl"] = (long)WireguardTtl.TotalSeconds }));
        }

        Dictionary<string, object> RemoteConfig()
        {
            var application = Rows("remote").ToDictionary(r => r[1], r => (object)r[2]);
            application["support_emails"] = new[] { application["support_emails"] };
            return new Dictionary<string, object>
            {
                ["disable_optimal_location"] = false,
                ["application"] = application,
                ["files"] = Rows("file").ToDictionary(f => f[1], f => (object)FileHash(f[2]))
            };
        }

        internal string FileHash(string name)
        {
            using var sha1 = SHA1.Create();
            return string.Concat(sha1.ComputeHash(File.ReadAllBytes(Path.Combine(folder, name))).Select(b => b.ToString("x2")));
        }

        IEnumerable<Dictionary<string, object>> DnsServers() => Rows("dns").Select(d => new Dictionary<string, object> { ["address"] = d[1] });

        Dictionary<string, object> Subscriber(string[] account)
        {
            var carrier = Rows("carrier").First();
            return new Dictionary<string, object>
            {
                ["id"] = long.Parse(account[3]), ["name"] = account[4], ["carrier_id"] = carrier[1], ["carrier_name"] = carrier[2],
                ["devices_limit"] = int.Parse(account[5]), ["activated_devices"] = int.Parse(account[6]),
                ["sessions_limit"] = int.Parse(account[7]), ["active_sessions"] = int.Parse(account[8])
            };
        }

        static Dictionary<string, object> Result(string result) => new Dictionary<string, object> { ["result"] = result };

        static (int, string, string) Ok(string json) => (200, "application/json", json);

        /// <summary>
        /// Writes strings, numbers, bools, dictionaries (as objects) and sequences (as arrays).
        /// </summary>
        internal static string Json(object value) => value switch
        {
            null => "null",
            string s => "\"" + string.Concat(s.Select(c => c == '"' || c == '\\' ? "\\" + c : c < ' ' ? $"\\u{(int)c:x4}" : c.ToString())) + "\"",
            bool b => b ? "true" : "false",
            IDictionary<string, object> d => "{" + string.Join(",", d.Select(kv => Json(kv.Key) + ":" + Json(kv.Value))) + "}",
            IEnumerable e => "[" + string.Join(",", e.Cast<object>().Select(Json)) + "]",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }
}
