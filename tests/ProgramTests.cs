using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace NginxConfigGenerator.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WritesConfigAndPageForEachService()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in new[] { "Base.conf", "Upstream.conf", "Server.conf", "base.html" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            }

            var services = new[]
            {
                new Service { Name = "ALPHA", Port = 8001, Path = "/a" },
                new Service { Name = "beta", Port = 8002, Path = "/b" },
            };
            File.WriteAllText(Path.Combine(folder, "Sources.json"), JsonConvert.SerializeObject(services));
            Directory.SetCurrentDirectory(folder);

            new Program();

            var config = File.ReadAllText("default.conf");
            Assert.Equal(3, config.Split("server {").Length - 1);
            AssertInOrder(config, "upstream ALPHA {", "server ALPHA:8001;", "upstream beta {", "server beta:8002;",
                "server_name ALPHA.*;", "proxy_pass http://ALPHA;", "server_name beta.*;", "proxy_pass http://beta;", "default_server");
            AssertInOrder(File.ReadAllText("index.html"), "function gotoSubdomain(name, path)",
                "<div><a href=\"/#\" onclick=\"gotoSubdomain('ALPHA','/a')\">Alpha</a></div>",
                "<div><a href=\"/#\" onclick=\"gotoSubdomain('beta','/b')\">Beta</a></div>");
        }

        private static void AssertInOrder(string text, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                at = text.IndexOf(part, at);
                Assert.True(at >= 0, part);
            }
        }
    }
}
