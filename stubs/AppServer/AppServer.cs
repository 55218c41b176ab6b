// Stand-in for the application server, which these machines lack. It is not the real server:
// it keeps its data in memory and computes each answer from the call's input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPdfnaBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Servicio de prueba del appserver. Cada sesion guarda su usuario y su empresa; las filas de
    /// los proveedores son comunes a todas las sesiones.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPdfnaWCF
    {
        #region Atributos
        private static readonly Dictionary<string, List<object>> Filas = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object[]> Parametros = new Dictionary<string, object[]>();
        private string usuario;
        private string empresa;
        #endregion Atributos

        #region Arranque
        /// <summary>
        /// Abre el servicio en net.tcp://servidor/servicio, la direccion que arma ServiceWrapper.
        /// </summary>
        public static ServiceHost Start(string servidor, string servicio)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmPdfnaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + "/" + servicio);
            KnownTypesOperationBehavior.Apply(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("Escuchando en net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
        #endregion Arranque

        #region Appserver
        /// <summary>
        /// Devuelve las filas del proveedor, o una falla si no existe.
        /// </summary>
        private static List<object> Proveedor(string ProviderName)
        {
            List<object> filas;
            if (!Filas.TryGetValue(ProviderName, out filas))
            {
                throw new FaultException("Proveedor no encontrado: " + ProviderName);
            }
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Filas)
            {
                if (!Filas.ContainsKey(ProviderName))
                {
                    Filas[ProviderName] = new List<object>();
                }
                Filas[ProviderName].AddRange(Delta as object[] ?? new object[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Filas)
            {
                List<object> filas = Proveedor(ProviderName);
                object[] vResultado = filas.Take(Count <= -1 ? filas.Count : Count).ToArray();
                Parametros[ProviderName] = Params;
                RecsOut = vResultado.Length;
                return vResultado;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (Filas)
            {
                return string.Join(",", Filas.Where(f => f.Value.Count > 0).Select(f => f.Key));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Filas)
            {
                Proveedor(ProviderName);
                object[] vParams;
                Parametros.TryGetValue(ProviderName, out vParams);
                return vParams;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Filas)
            {
                List<object> filas = Proveedor(ProviderName);
                int vFila = Convert.ToInt32(Row);
                if (vFila < 0 || vFila >= filas.Count)
                {
                    throw new FaultException("Fila no encontrada: " + Row + " en " + ProviderName);
                }
                return filas[vFila];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Filas)
            {
                Proveedor(ProviderName);
                Parametros[ProviderName] = Params as object[] ?? new object[] { Params };
            }
            Console.WriteLine("AS_Execute " + ProviderName + " " + CommandText);
        }
        #endregion Appserver

        #region Metodos programa
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = (string)pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " " + usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)("programas/" + p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacia";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], pDataIN.Length - 1 };
            pStError = "";
            return 0;
        }
        #endregion Metodos programa
    }
}
