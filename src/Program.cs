/*
 * Reads a JSON array of services from Sources.json and tries a TCP connection to each one, using
 * its Name as the host and its Port as the port. Only the services that connect are kept. For them
 * it fills text templates to write default.conf and a page of links to write index.html. The
 * constructor does all of this in order, and both outputs use the same filtered list. Every file
 * path is relative to the working directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace NginxConfigGenerator
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            new Program();
        }

        public Program()
        {
            // A missing file throws; a file holding only null yields null, which fails in the
            // filter below.
            var list = JsonConvert.DeserializeObject<Service[]>(File.ReadAllText("Sources.json"));
            // ToList runs each probe once, so both outputs see the same services; deferred
            // enumeration would reconnect for each output and could give different results.
            var open = list.Where(IsPortOpen).ToList();
            CreateConfigFile(open);
            CreateHtmlFile(open);
        }

        private void CreateHtmlFile(IEnumerable<Service> open)
        {
            StringBuilder links = new StringBuilder();
            foreach (var service in open)
            {
                var name = ToTitleCase(service.Name);
                var link = $"<div><a href=\"/#\" onclick=\"gotoSubdomain('{service.Name}','{service.Path}')\">{name}</a></div>";
                links.AppendLine(link);
            }

            File.WriteAllText("index.html", File.ReadAllText("base.html").Replace("##LINKS##", links.ToString()));
        }

        private string ToTitleCase(string str)
        {
            // Lowercasing first makes all-caps words get title-cased too, e.g. "WEB api" becomes
            // "Web Api"; the link target still uses the raw Name.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
        }

        private void CreateConfigFile(IEnumerable<Service> open)
        {
            StringBuilder servers = new StringBuilder();
            StringBuilder upstream = new StringBuilder();
            var templateUpstream = File.ReadAllText("Upstream.conf");
            var templateServer = File.ReadAllText("Server.conf");
            foreach (var service in open)
            {
                // Each service appends one copy of each template with every placeholder replaced;
                // an empty list replaces the base placeholders with empty text.
                upstream.Append(templateUpstream.Replace("##NAME##", service.Name).Replace("##PORT##", service.Port.ToString()));
                servers.Append(templateServer.Replace("##NAME##", service.Name).Replace("##PORT##", service.Port.ToString()));
            }

            var config = File.ReadAllText("Base.conf");
            var output = config.Replace("##UPSTREAM##", upstream.ToString()).Replace("##SERVER##", servers.ToString());

            File.WriteAllText("default.conf", output);
        }

        private bool IsPortOpen(Service service)
        {
            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    // Connect blocks until it succeeds or fails; any exception, such as a failed
                    // host lookup, counts as closed.
                    tcpClient.Connect(service.Name, service.Port);
                    Console.WriteLine($"{service.Name}:{service.Port} is open");
                    return true;
                }
                catch (Exception)
                {
                    Console.WriteLine($"{service.Name}:{service.Port} is closed");
                    return false;
                }
            }
        }
    }

    public class Service
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
    }
}
