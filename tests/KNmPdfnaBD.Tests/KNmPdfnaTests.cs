using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPdfnaBD.Tests
{
    public class KNmPdfnaTests : IDisposable
    {
        private readonly string servidor;
        private ServiceHost host;
        private readonly KNmPdfna cliente = new KNmPdfna();

        public KNmPdfnaTests()
        {
            TcpListener vLibre = new TcpListener(IPAddress.Loopback, 0);
            vLibre.Start();
            servidor = "localhost:" + ((IPEndPoint)vLibre.LocalEndpoint).Port;
            vLibre.Stop();
            host = AppServer.AppServer.Start(servidor, "KNmPdfna");
        }

        public void Dispose()
        {
            host.Abort();
        }

        [Fact]
        public void Smoke()
        {
            cliente.Set_Appserver(servidor, "KNmPdfna");
            object vOut;
            string vError;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out vOut, out vError));
            Assert.Equal("ana", ((object[])vOut)[0]);
        }
    }
}
