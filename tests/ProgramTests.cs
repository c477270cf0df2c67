using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace NginxConfigGenerator.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WritesOneBlockAServiceInOrder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in new[] { "Base.conf", "Upstream.conf", "Server.conf", "base.html" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            }

            var services = new[]
            {
                new Service { Name = "alpha", Port = 8001, Path = "/a" },
                new Service { Name = "beta", Port = 8002, Path = "/b" },
            };
            File.WriteAllText(Path.Combine(folder, "Sources.json"), JsonConvert.SerializeObject(services));
            Directory.SetCurrentDirectory(folder);

            new Program();

            var config = File.ReadAllText("default.conf");
            Assert.Equal(3, config.Split("server {").Length - 1);
            AssertInOrder(config, "upstream alpha {", "server alpha:8001;", "upstream beta {", "server beta:8002;",
                "server_name alpha.*;", "proxy_pass http://alpha;", "server_name beta.*;", "proxy_pass http://beta;", "default_server");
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
