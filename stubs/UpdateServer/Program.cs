// Stand-in for the update server that mset's updater (NSFtpUpdater) reaches over FTP: serves the
// folder given as the argument over anonymous FTP on port 21, through the FubarDev.FtpServer
// packages, until a key is pressed or the process is ended.
using System;
using System.Threading;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement.Anonymous;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(options => options.RootPath = args[0]);
            services.Configure<FtpServerOptions>(options => options.Port = 21);
            services.AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication());
            // The updater logs in as "anonymous" with an empty password.
            services.AddSingleton<IAnonymousPasswordValidator, NoValidation>();

            using (ServiceProvider provider = services.BuildServiceProvider())
            {
                IFtpServerHost host = provider.GetRequiredService<IFtpServerHost>();
                host.StartAsync(CancellationToken.None).Wait();
                Console.WriteLine("Serving " + args[0] + " on port 21");
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                Console.ReadKey(true);
                host.StopAsync(CancellationToken.None).Wait();
            }
        }
    }
}
