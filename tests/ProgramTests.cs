/*
 * An xUnit test that builds a temporary folder with template files and a Sources.json listing
 * three loopback services, one of them closed, then runs Program's constructor. It checks the
 * console report and the generated default.conf and index.html.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Xunit;

namespace NginxConfigGenerator.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WritesConfigAndPageForEachOpenService()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in new[] { "Base.conf", "Upstream.conf", "Server.conf", "base.html" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            }

            // Port 0 lets the system pick a free port for each listener.
            var listeners = new[] { Listen(), Listen(), Listen() };
            var services = new[]
            {
                new Service { Name = "LOCALHOST", Port = PortOf(listeners[0]), Path = "/a" },
                new Service { Name = "localhost", Port = PortOf(listeners[1]), Path = "/closed" },
                new Service { Name = "localhost", Port = PortOf(listeners[2]), Path = "/b" },
            };
            // Stopping this listener before Program runs leaves its port closed, so the "/closed"
            // service must be reported closed and left out of both outputs.
            listeners[1].Stop();
            File.WriteAllText(Path.Combine(folder, "Sources.json"), JsonConvert.SerializeObject(services));
            // Relative names such as default.conf and index.html resolve in this folder from here
            // on.
            Directory.SetCurrentDirectory(folder);

            var output = new StringWriter();
            Console.SetOut(output);
            new Program();
            // The other two listeners stay open until Program has finished probing.
            listeners[0].Stop();
            listeners[2].Stop();

            Assert.Contains($"LOCALHOST:{services[0].Port} is open", output.ToString());
            Assert.Contains($"localhost:{services[1].Port} is closed", output.ToString());
            var config = File.ReadAllText("default.conf");
            // Split gives one more piece than there are matches, so four pieces means three
            // "server {" blocks.
            Assert.Equal(3, config.Split("server {").Length - 1);
            Assert.DoesNotContain($":{services[1].Port};", config);
            AssertInOrder(config, "upstream LOCALHOST {", $"server LOCALHOST:{services[0].Port};", "upstream localhost {",
                $"server localhost:{services[2].Port};", "server_name LOCALHOST.*;", "proxy_pass http://LOCALHOST;",
                "server_name localhost.*;", "proxy_pass http://localhost;", "default_server");
            var page = File.ReadAllText("index.html");
            Assert.DoesNotContain("/closed", page);
            AssertInOrder(page, "function gotoSubdomain(name, path)",
                "<div><a href=\"/#\" onclick=\"gotoSubdomain('LOCALHOST','/a')\">Localhost</a></div>",
                "<div><a href=\"/#\" onclick=\"gotoSubdomain('localhost','/b')\">Localhost</a></div>");
        }

        private static TcpListener Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

        private static void AssertInOrder(string text, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                // Each search starts where the previous part was found, so the parts must appear
                // in the given order; a missing one fails with that part as the message.
                at = text.IndexOf(part, at);
                Assert.True(at >= 0, part);
            }
        }
    }
}
