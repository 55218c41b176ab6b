/*
 * Exposes a set of remote operations to COM clients by forwarding each call over a WCF channel
 * typed by IKNmPdfnaWCF. Set_Appserver must run first, because it creates the channel in com that
 * every other method uses. ProgramLogin remembers its input so that InicializaServer can rebuild
 * the channel from the stored endpoint and log in again. Several methods do this after a
 * CommunicationException or TimeoutException and then retry the call once. Arguments arrive as
 * COM-style objects, where DBNull or a single value is reshaped into the object[] the contract
 * needs, and service failures reach the COM caller as COMException. Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmPdfnaBD
{
    #region Interface

    /// <summary>
    /// COM interface with a fixed GUID, so early-bound COM clients rely on this GUID and on the
    /// order of these members staying the same.
    /// </summary>
    [Guid("035FC71B-22EF-422D-821D-D2FCBD1C1A33")]
    [ComVisible(true)]
    public interface IKNmPdfna
    {
        /// <summary>
        /// ACT: 0902
        /// </summary>
        void Set_Appserver(string servidor, string servicio);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        DateTime BuscarFechaServidor();
        /// <summary>
        /// ACT: 0902
        /// </summary>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        int GenerarRMT(object pDataIN);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// ACT: 0902
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);


    }

    #endregion

    /// <summary>
    /// The AutoDual class interface lets COM clients see every public member, including the
    /// Midas.IAppServer methods below. The ProgId lets late-bound clients create the object by
    /// name.
    /// </summary>
    [Guid("57947FDE-7E92-400A-A3D1-E6F6CB4BB2A5")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmPdfnaBD.KNmPdfna")]
    public class KNmPdfna : IKNmPdfna, Midas.IAppServer, IDisposable
    {

        #region   Constructor
        /// <summary>
        /// Leaves com null until Set_Appserver runs. A call made before that fails inside the try
        /// blocks and reaches the caller as a COMException naming NullReferenceException.
        /// </summary>
        public KNmPdfna()
        {
        }
        #endregion Constructor

        #region Atributos
        /// <summary>
        /// Set_Appserver and Dispose cast this proxy to IClientChannel, so whatever Set_Appserver
        /// stores here must also implement that interface.
        /// </summary>
        KNmPdfnaBD.ServiceReference.IKNmPdfnaWCF com;
        /// <summary>
        /// User-facing inactivity text, shown after the exception type name whenever a
        /// communication or timeout failure is reported instead of retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion Atributos

        #region Conexion al WCF
        /// <summary>
        /// Replays the last login on a new channel built from the endpoint Set_Appserver saved. It
        /// depends on Set_Appserver and ProgramLogin having run earlier. A second connection
        /// failure comes back from ProgramLogin as 1 plus a message, not as an exception, so this
        /// method turns it into a COMException carrying that message.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);

            // ProgramLogin writes g_data_in back with the same value and puts its outputs in
            // g_data_out and g_Txterror. Only the error text is used, when the result is 1.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }
        #endregion Conexiona al WCF 

        #region Tentativos
        /// <summary>
        /// Holds the error text from the last replayed login, which InicializaServer puts into its
        /// COMException.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Holds the input of the last ProgramLogin call, so that a reconnect logs in with the same
        /// data the client first gave.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login. The value is not returned to the COM client.
        /// </summary>
        private object g_data_out;
        #endregion Tentativos

        #region cambio appserver
        //Variables globales utilizadas por el metodo
        private string g_servidor;
        private string g_servicio;


        /// <summary>
        /// Cambia la direccion a la que apunta el appserver
        /// </summary>
        /// <param name="servidor">informacion requerida por el appserver</param>
        /// <param name="servicio"></param>

        //se agrega servidor en la cadena, en produccion apuntaria al url del webservice
        public void Set_Appserver(string servidor, string servicio)
        {
            // The endpoint values are kept so InicializaServer can build a new channel after a
            // lost connection. Each call here aborts and replaces the channel in use.
            g_servidor = servidor;
            g_servicio = servicio;
            // Abort is used instead of Close because Close throws on a faulted channel, and the
            // old channel may be faulted after a lost connection.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<ServiceReference.IKNmPdfnaWCF>(servidor, servicio).Channel;
        }
        #endregion cambio appserver

        #region Appserver
        /// <summary>
        /// A FaultException comes from the service itself and goes straight to the caller. A
        /// CommunicationException or TimeoutException means the channel is gone, so the method
        /// reconnects and calls once more. FaultException derives from CommunicationException, so
        /// its catch must stay above the CommunicationException catch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vResultado;
            try
            {
                vResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                vResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vResultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // A null result would reach COM as an empty variant. DBNull.Value marshals as a null
            // variant instead.
            if (vResultado == null)
            {
                return DBNull.Value;
            }
            return vResultado;
        }

        /// <summary>
        /// The contract needs Params as object[], so the method reshapes it first. DBNull becomes
        /// the one-element array {""}, a single value such as 5 becomes {5}, and an existing array
        /// is passed on unchanged. A null CommandText is sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] vParams;
            if (Params is object[])
            {
                vParams = (object[])Params;
            }
            else
            {
                vParams = new object[] { Params };
            }

            object vResultado;
            try
            {
                // vParams is passed by ref, so the service may replace it. Only the copy inside
                // this method sees that change.
                vResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                vResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vResultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

            // The caller always gets Params back as an empty string, whatever the service returned
            // in vParams.
            Params = "";
            return vResultado;
        }

        /// <summary>
        /// Data must be DBNull or an object[]. DBNull is sent as {""}. Any other type fails the
        /// cast before the try, so the InvalidCastException reaches the caller without being turned
        /// into a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vData;
            if (Data is DBNull)
            {
                vData = new object[] { "" };
            }
            else
            {
                vData = (object[])Data;
            }

            // Only a CommunicationException leads to a reconnect and retry here. A timeout is
            // reported with the inactivity message.
            try
            {
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: reconnect and retry on a communication failure, and the
        /// inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects only on a CommunicationException, and OwnerData is passed by ref on both the
        /// first call and the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as-is, without the DBNull or array reshaping the other methods do. The
        /// error handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication failure is reported with its own message, and a
        /// timeout with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion Appserver

        #region Metodos programa
        /// <summary>
        /// The return value 1 is the failure signal InicializaServer checks for. Communication and
        /// timeout failures are returned that way, with the message in p_txtError, instead of being
        /// thrown.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input is kept for later replays even if this login
                // fails.
                g_data_in = p_data_in;
                object[] vDataOut;
                // The cast needs p_data_in to be an object[] or null. Any other type throws an
                // InvalidCastException, which the final catch turns into a COMException.
                int vResultado = com.ProgramLogin((object[])p_data_in, out vDataOut, out p_txtError);
                p_data_out = vDataOut;
                return vResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On failure p_data_out is a boxed integer 0, not an array, so callers should
                // check the return value before reading it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}, and any other non-array value fails the cast before the
        /// try. Generic never reconnects: communication and timeout failures both give the
        /// inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vDataIn;
            if (pDataIN is DBNull)
            {
                vDataIn = new object[] { "" };
            }
            else
            {
                vDataIn = (object[])pDataIN;
            }

            try
            {
                object[] vDataOut;
                int vResultado = com.Generic(vDataIn, out vDataOut);
                pDataOUT = vDataOut;
                return vResultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime. This method and the ones below up to EjecutarSQL never
        /// reconnect, and they put two spaces between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// One-way in effect: pStCodProg is forwarded and nothing comes back except possible
        /// errors.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma sits inside the try, so a value that is not an array reaches
        /// the caller as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] vDataOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out vDataOut);
                pDataOUT = vDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[] or null, and the service's integer result is returned
        /// unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same cast and error handling as GenerarRMT, but with no return value.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this method reconnects and retries once after a communication
        /// failure or a timeout. Every path that reaches the end has assigned vDataOut and pStError
        /// through the service call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] vDataOut;
            int vResultado;
            try
            {
                vResultado = com.EjecutarSQL((object[])pDataIN, out vDataOut, out pStError);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                vResultado = com.EjecutarSQL((object[])pDataIN, out vDataOut, out pStError);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vResultado = com.EjecutarSQL((object[])pDataIN, out vDataOut, out pStError);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

            // Copied out only after the call or its retry has succeeded. If both fail, an
            // exception leaves the method before this line.
            pDataOUT = vDataOut;
            return vResultado;
        }
        #endregion Metodos programa

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// A faulted channel can only be aborted, because Close would throw. Any other state gets a
        /// normal Close. When Set_Appserver never ran, com is null and nothing happens.
        /// </summary>
        public void Dispose()
        {

            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }

        }



    }
}
