// Stand-in for the BT Loader back office ("portal"), which cannot be had here: a small HTTP server on
// 127.0.0.1 answering the app's four GET calls (query after "?", fields joined by "|") from a JSON data
// file, keeping changes in memory. Usage: Portal PORT [DATA.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Portal
{
    public class PortalServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly Data data;

        public PortalServer(string dataFile)
        {
            data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile));
        }

        // Listens on the port (port 0: a free one) and returns the base URL.
        public string Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            string url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return url;
        }

        public void Stop() => listener.Close();

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                string url = context.Request.RawUrl;
                string reply = Answer(Uri.UnescapeDataString(url.Substring(url.IndexOf('?') + 1)));
                context.Response.StatusCode = reply == null ? 404 : 200;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply ?? "Unknown call."));
                context.Response.Close();
            }
        }

        // "CALL-ARG|ARG|...": the reply, "ERROR message" for a value it refuses, null for an unknown call.
        string Answer(string query)
        {
            int dash = query.IndexOf('-');
            string[] args = query.Substring(dash + 1).Split('|');
            try
            {
                switch (dash < 0 ? "" : query.Substring(0, dash))
                {
                    case "logon_new":
                        User user = data.Users.Find(u => args.Length == 2 && u.Name == args[0] && u.Password == args[1])
                            ?? throw new ArgumentException("Invalid username or password.");
                        return JsonSerializer.Serialize(new { user.UserId, Orgs = data.Orgs.Where(o => user.Orgs.Contains(o.OrgId)).Select(o => new { o.OrgId, o.OrgName }) });
                    case "funitlst":
                        return JsonSerializer.Serialize(FindOrg(args[0]));
                    case "premote":
                        Numbers(args);
                        Person person = data.Orgs.SelectMany(o => o.Units).SelectMany(u => u.Persons).FirstOrDefault(p => p.PersonId.ToString() == args[0])
                            ?? throw new ArgumentException("Unknown person.");
                        Save(person.Remotes, args[1], args[2]);
                        return JsonSerializer.Serialize(person);
                    case "sremote":
                        Numbers(args);
                        Org org = FindOrg(args[0]);
                        OrgRemote stored = Save(org.Remotes, args[1], args[2]);
                        stored.OrgId = org.OrgId;
                        return JsonSerializer.Serialize(stored);
                    default:
                        return null;
                }
            }
            catch (ArgumentException e)
            {
                return "ERROR " + e.Message;
            }
        }

        Org FindOrg(string orgId) => data.Orgs.Find(o => o.OrgId.ToString() == orgId) ?? throw new ArgumentException("Unknown organisation.");

        static void Numbers(string[] args)
        {
            if (args.Length != 3 || !args.All(a => a.Length > 0 && a.All(char.IsAsciiDigit)))
                throw new ArgumentException("Id, serial and remote number must be numbers.");
        }

        IEnumerable<Remote> AllRemotes() =>
            data.Orgs.SelectMany(o => o.Units.SelectMany(u => u.Persons).SelectMany(p => p.Remotes).Concat(o.Remotes));

        // Adds remote NO to the list, or changes its serial when the list holds NO already.
        T Save<T>(List<T> remotes, string serial, string no) where T : Remote, new()
        {
            T remote = remotes.Find(r => r.RemoteId == no);
            if (AllRemotes().Any(r => r != remote && r.RemoteSerial == serial))
                throw new ArgumentException("Serial " + serial + " is already in use.");
            if (remote == null)
            {
                remote = new T { Id = AllRemotes().Select(r => r.Id).DefaultIfEmpty().Max() + 1, RemoteId = no };
                remotes.Add(remote);
            }
            remote.RemoteSerial = serial;
            return remote;
        }

        static void Main(string[] args)
        {
            PortalServer portal = new PortalServer(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "portal.json"));
            Console.WriteLine("Portal stand-in listening on " + portal.Start(args.Length > 0 ? int.Parse(args[0]) : 0));
            Thread.Sleep(Timeout.Infinite);
        }
    }

    class Data
    {
        public List<User> Users { get; set; }
        public List<Org> Orgs { get; set; }
    }

    class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public long UserId { get; set; }
        public List<long> Orgs { get; set; }
    }

    class Org
    {
        public long OrgId { get; set; }
        public string OrgName { get; set; }
        public List<Unit> Units { get; set; } = new List<Unit>();
        public List<OrgRemote> Remotes { get; set; } = new List<OrgRemote>();
    }

    class Unit
    {
        public long UnitId { get; set; }
        public string UnitDesc { get; set; }
        public string residentCode { get; set; }
        public List<Person> Persons { get; set; } = new List<Person>();
    }

    class Person
    {
        public long PersonId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<Remote> Remotes { get; set; } = new List<Remote>();
    }

    class Remote
    {
        public long Id { get; set; }
        public string RemoteId { get; set; }
        public string RemoteSerial { get; set; }
    }

    class OrgRemote : Remote
    {
        public long OrgId { get; set; }
    }
}
