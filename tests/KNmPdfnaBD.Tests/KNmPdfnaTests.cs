using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPdfnaBD.Tests
{
    /// <summary>
    /// Drives KNmPdfna as the COM client would, against the stand-in server on a free loopback port.
    /// </summary>
    public class KNmPdfnaTests : IDisposable
    {
        #region Preparacion
        private const string Servicio = "KNmPdfna";
        private readonly string servidor;
        private ServiceHost host;
        private readonly StringWriter consola = new StringWriter();
        private readonly TextWriter consolaOriginal = Console.Out;

        public KNmPdfnaTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again so that the
            // host can bind that port.
            TcpListener vLibre = new TcpListener(IPAddress.Loopback, 0);
            vLibre.Start();
            servidor = "localhost:" + ((IPEndPoint)vLibre.LocalEndpoint).Port;
            vLibre.Stop();
            host = AppServer.AppServer.Start(servidor, Servicio);
            Console.SetOut(consola);
        }

        public void Dispose()
        {
            Console.SetOut(consolaOriginal);
            // Abort tears the host down at once, without waiting for open sessions to close.
            host.Abort();
        }

        /// <summary>
        /// Creates a client pointed at the stand-in and logged in as the given user.
        /// </summary>
        private KNmPdfna Conectar(string usuario)
        {
            KNmPdfna vCliente = new KNmPdfna();
            vCliente.Set_Appserver(servidor, Servicio);
            object vDataOut;
            string vError;
            Assert.Equal(0, vCliente.ProgramLogin(new object[] { usuario }, out vDataOut, out vError));
            Assert.Equal(usuario, ((object[])vDataOut)[0]);
            return vCliente;
        }

        /// <summary>
        /// Closes the host and starts it again on the same address; the clients keep their old channels.
        /// </summary>
        private void ReiniciarServidor()
        {
            // The new host starts new per-session instances that have no user set. The static rows
            // survive the restart.
            host.Close();
            host = AppServer.AppServer.Start(servidor, Servicio);
        }

        private static object Parametros(KNmPdfna cliente, string proveedor)
        {
            object vOwner = null;
            return cliente.AS_GetParams(proveedor, ref vOwner);
        }
        #endregion Preparacion

        #region Trabajos
        [Fact]
        public void ProviderDataIsWrittenAndReadBack()
        {
            KNmPdfna vCliente = Conectar("ana");
            int vErrores;
            int vRecs;
            object vOwner = null;
            object vParams = new object[] { "x" };

            Assert.Equal(DBNull.Value, vCliente.AS_ApplyUpdates("Lectura", new object[] { "a", "b", "c" }, 0, out vErrores, ref vOwner));
            // Count 2 of the three rows gives the first two, and RecsOut reports 2.
            Assert.Equal(new object[] { "a", "b" }, vCliente.AS_GetRecords("Lectura", 2, out vRecs, 0, null, ref vParams, ref vOwner));
            Assert.Equal(2, vRecs);
            Assert.Equal("", vParams);
            Assert.Contains("Lectura", ((string)vCliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "x" }, Parametros(vCliente, "Lectura"));
            // Row 2 is a zero-based index, so it yields the third row, "c".
            Assert.Equal("c", vCliente.AS_RowRequest("Lectura", 2, 0, ref vOwner));
            Assert.Equal(new object[] { 1, "y" }, vCliente.AS_DataRequest("Lectura", new object[] { 1, "y" }));

            vParams = new object[] { 7 };
            vCliente.AS_Execute("Lectura", "UPDATE", ref vParams, ref vOwner);
            Assert.Equal(new object[] { 7 }, Parametros(vCliente, "Lectura"));
            Assert.Contains("AS_Execute Lectura UPDATE", consola.ToString());
        }

        [Fact]
        public void ProgramCallsReachTheSession()
        {
            KNmPdfna vCliente = Conectar("ana");
            object vDataOut;
            string vError;

            vCliente.AsignaEmpresa(new object[] { "E01" });
            // Generic returns the input length, 1. Its output is the session's user and company
            // followed by the input.
            Assert.Equal(1, vCliente.Generic(new object[] { "g" }, out vDataOut));
            Assert.Equal(new object[] { "ana", "E01", "g" }, vDataOut);
            Assert.InRange(vCliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            vCliente.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "", "", out vDataOut);
            Assert.Equal(new object[] { "programas/P01.exe" }, vDataOut);
            Assert.Equal(3, vCliente.GenerarRMT(new object[] { 1, 2, 3 }));
            vCliente.ActualizarSalidas("P01");
            Assert.Contains("ActualizarSalidas P01 ana", consola.ToString());
            Assert.Equal(0, vCliente.EjecutarSQL(new object[] { "SELECT 1", 5 }, out vDataOut, out vError));
            // EjecutarSQL returns the first item and the count of the remaining items: {"SELECT
            // 1", 5} gives {"SELECT 1", 1}.
            Assert.Equal(new object[] { "SELECT 1", 1 }, vDataOut);
            Assert.Equal("", vError);
        }

        [Fact]
        public void DisposeReleasesTheChannel()
        {
            // A client that was never pointed at a server must dispose without throwing.
            new KNmPdfna().Dispose();
            KNmPdfna vCliente = Conectar("ana");
            vCliente.Dispose();
            // After Dispose, a call is expected to surface as COMException whose message names
            // ObjectDisposedException.
            COMException vError = Assert.Throws<COMException>(() => vCliente.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", vError.Message);
        }
        #endregion Trabajos

        #region Reglas y errores
        [Fact]
        public void ArgumentsAreShapedAsTheServiceExpects()
        {
            KNmPdfna vCliente = Conectar("ana");
            int vErrores;
            int vRecs;
            object vOwner = null;
            object vDataOut;
            vCliente.AS_ApplyUpdates("Argumentos", "unico", 0, out vErrores, ref vOwner);

            object vParams = DBNull.Value;
            vCliente.AS_GetRecords("Argumentos", -1, out vRecs, 0, null, ref vParams, ref vOwner);
            // DBNull.Value passed as Params is expected to reach the server as {""}.
            Assert.Equal(new object[] { "" }, Parametros(vCliente, "Argumentos"));
            vParams = 5;
            vCliente.AS_GetRecords("Argumentos", -1, out vRecs, 0, null, ref vParams, ref vOwner);
            // A scalar 5 is expected to arrive wrapped as {5}.
            Assert.Equal(new object[] { 5 }, Parametros(vCliente, "Argumentos"));

            // AS_DataRequest echoes its Data, so this shows DBNull.Value arriving as {""}.
            Assert.Equal(new object[] { "" }, vCliente.AS_DataRequest("Argumentos", DBNull.Value));
            Assert.Equal(1, vCliente.Generic(DBNull.Value, out vDataOut));
            // Index 2 follows the user and the company. The company is unset in this session, and
            // the DBNull input appears as "".
            Assert.Equal("", ((object[])vDataOut)[2]);
            // A string where an array is expected must fail as COMException.
            Assert.Throws<COMException>(() => vCliente.GenerarRMT("no es arreglo"));
        }

        [Fact]
        public void ServerErrorsReachTheCaller()
        {
            KNmPdfna vCliente = new KNmPdfna();
            vCliente.Set_Appserver(servidor, Servicio);
            object vDataOut;
            string vError;
            // An empty user is refused through the return value 1 and the error text, not through
            // an exception.
            Assert.Equal(1, vCliente.ProgramLogin(new object[] { "" }, out vDataOut, out vError));
            Assert.Equal("Usuario requerido", vError);

            int vRecs;
            object vParams = DBNull.Value;
            object vOwner = null;
            COMException vFalla = Assert.Throws<COMException>(() => vCliente.AS_GetRecords("NoExiste", -1, out vRecs, 0, null, ref vParams, ref vOwner));
            Assert.Equal("Proveedor no encontrado: NoExiste", vFalla.Message);

            host.Close();
            // With the host closed, login is expected to report failure through its result and a
            // non-empty error, without throwing.
            Assert.Equal(1, vCliente.ProgramLogin(new object[] { "ana" }, out vDataOut, out vError));
            Assert.NotEmpty(vError);
        }

        [Fact]
        public void LostConnectionLogsInAgainWhereTheCodeReconnects()
        {
            KNmPdfna vReconecta = Conectar("ana");
            KNmPdfna vInformaInactividad = Conectar("luis");
            int vErrores;
            int vRecs;
            object vOwner = null;
            object vParams = DBNull.Value;
            object vDataOut;
            vReconecta.AS_ApplyUpdates("Reconexion", new object[] { "r1", "r2" }, 0, out vErrores, ref vOwner);

            ReiniciarServidor();

            Assert.Equal(new object[] { "r1", "r2" }, vReconecta.AS_GetRecords("Reconexion", -1, out vRecs, 0, null, ref vParams, ref vOwner));
            vReconecta.Generic(new object[0], out vDataOut);
            Assert.Equal("ana", ((object[])vDataOut)[0]);

            // The other client, calling AS_GetProviderNames, is instead expected to fail with the
            // inactivity message.
            COMException vError = Assert.Throws<COMException>(() => vInformaInactividad.AS_GetProviderNames());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", vError.Message);
        }

        [Fact]
        public void ReconnectRaisesTheRefusedLogin()
        {
            KNmPdfna vCliente = new KNmPdfna();
            vCliente.Set_Appserver(servidor, Servicio);
            object vDataOut;
            string vError;
            vCliente.ProgramLogin(new object[] { "" }, out vDataOut, out vError);

            ReiniciarServidor();

            COMException vFalla = Assert.Throws<COMException>(() => vCliente.EjecutarSQL(new object[] { "SELECT 1" }, out vDataOut, out vError));
            Assert.Equal("Usuario requerido", vFalla.Message);
        }
        #endregion Reglas y errores
    }
}
