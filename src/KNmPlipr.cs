/*
 * Exposes a COM class that forwards data-provider calls (the AS_ methods) and a set of business
 * calls to a WCF session service, all through one client channel held in com. Set_Appserver must
 * run first, because it records the host and port and opens that channel. ProgramLogin records its
 * input, so InicializaServer can later rebuild the channel and log in again with the same data.
 * Each forwarding method reshapes COM-side values (DBNull, single values, boxed arrays) into the
 * object[] forms the contract takes, and maps service failures to COMException. On a
 * CommunicationException some methods reconnect and repeat the call once, while others only report
 * an error text; Dispose closes or aborts the current channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPliprBD.ServiceReference;
using KactusDiscovery;

namespace KNmPliprBD
{
    /// <summary>
    /// The fixed Guid and ProgId let COM clients create this class by name. AutoDual generates a
    /// class interface that supports both early and late binding.
    /// </summary>
    [
        Guid("1B4A3F1B-A4E6-40EA-ABA1-C791B9BB1018"),
        ProgId("KNmPliprBD.KNmPlipr"),
        ComVisible(true),
        ClassInterface(ClassInterfaceType.AutoDual)
    ]
    public class KNmPlipr : IKNmPlipr, IAppServer, IDisposable
    {
        /// <summary>
        /// This is replaced on every Set_Appserver and every reconnect. The old channel is aborted
        /// at that point.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Appended after an exception's full type name when a communication or timeout failure is
        /// reported to COM. The Spanish text tells the user that the idle time was exceeded and
        /// asks them to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the most recent ProgramLogin call, kept so that InicializaServer can send the
        /// same login again after rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the repeated login in InicializaServer and is not read anywhere
        /// else.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the repeated login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Last host and port given to Set_Appserver, reused by InicializaServer to open a fresh
        /// channel to the same endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// com stays null until Set_Appserver runs. Any forwarding call made before then fails
        /// inside its try with a NullReferenceException, which the general catch turns into a
        /// COMException.
        /// </summary>
        public KNmPlipr()
        {

        }

        /// <summary>
        /// Rebuilds the session after a channel failure. Going through Set_Appserver aborts the
        /// current channel and creates a new one, and then the stored login input is sent on the
        /// new session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            // Only a login result of 1 counts as failure here. ProgramLogin also returns 1 when its
            // own call hits a communication error or a timeout.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // g_Txterror holds whatever ProgramLogin set, either the service's own error text
                // or the message of the communication or timeout exception it caught.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Host and port are stored before the channel is touched, so a later reconnect uses the
        /// same endpoint. Abort drops the old channel without a graceful close, which also works
        /// when the channel is faulted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// Sends a change set to the named provider. A null reply becomes DBNull.Value, so the COM
        /// caller receives a database null rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object r;
                r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return r;
                }
            }
            catch (FaultException fe)
            {
                // A FaultException carries the service's own error, so its message is passed on
                // without the type name.
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // The channel is rebuilt and the same delta is sent once more. This retry sits
                // outside the try, so a second failure reaches the caller as the raw exception
                // rather than as a COMException.
                InicializaServer();
                object r;
                r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return r;
                }
            }
            catch (TimeoutException te)
            {
                // The server may have applied the delta already, so it is not sent again.
                InicializaServer();
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose text is the full type name
                // joined directly to the message, with no separator, e.g.
                // "System.InvalidCastException" immediately followed by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before fetching records: a null CommandText becomes "", and Params
        /// is always sent as an object[]. Example: DBNull becomes [""], a scalar 5 becomes [5], and
        /// an existing object[] is sent unchanged.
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


            object[] v_parametros;
            if (Params is object[] && !(Params is DBNull))
            {
                v_parametros = (object[])Params;
            }
            else
            {
                v_parametros = new object[1];
                v_parametros[0] = Params;
            }



            try
            {
                object Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_parametros, ref OwnerData);
                // Params is reset to "" after the call, so whatever the service returns through
                // v_parametros is not handed back to the COM caller; OwnerData is still passed
                // back.
                Params = "";
                return Datos;
            }

            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                object Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_parametros, ref OwnerData);
                Params = "";
                return Datos;
            }
            catch (TimeoutException te)
            {
                // Unlike AS_ApplyUpdates, a timeout here leads to a reconnect and one repeated
                // read. The repeated read is not inside the try, so its own failure is not caught.
                InicializaServer();
                object Datos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_parametros, ref OwnerData);
                Params = "";
                return Datos;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// A DBNull Data is sent as [""]; any other value must already be an object[]. The cast
        /// runs before the try, so another type raises InvalidCastException to the caller
        /// unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] v_parametros;
            if (!(Data is DBNull))
            {
                v_parametros = (object[])Data;
            }
            else
            {
                v_parametros = new object[1];
                v_parametros[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, v_parametros);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, v_parametros);
            }
            catch (TimeoutException te)
            {
                // A timeout is reported without reconnecting, so the next call still goes through
                // the current channel.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Asks the service for its provider list. A communication failure gets one reconnect and
        /// retry, while a timeout gets only an error text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// OwnerData travels both ways by ref, including on the retry after a reconnect.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through as a plain object; the contract's known type object[] lets an
        /// array value be serialized here.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects. A communication failure is
        /// reported as a COMException carrying only that failure's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IKNmPlipr Members

        /// <summary>
        /// p_data_in is stored before the cast, so even a failed attempt becomes the input that
        /// InicializaServer sends again later. A value that is not an object[] gives an
        /// InvalidCastException, which is reported as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] v_parametros = (object[])p_data_in;
                object[] v_resultado;
                int respuesta;

                respuesta = com.ProgramLogin(v_parametros, out v_resultado, out p_txtError);
                p_data_out = v_resultado;
                return respuesta;
            }
            catch (FaultException e)
            {

                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout errors do not throw here. The method returns 1 with
                // the exception text and 0 as output, and this is how InicializaServer recognizes
                // a failed relogin.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1; 
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 1;
            }
            
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes [""], as in AS_DataRequest. The cast of any other input runs before
        /// the try, so a wrong type escapes unwrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] v_parametros;

            if (pDataIN is DBNull)
            {
                v_parametros = new object[1];
                v_parametros[0] = "";
            }
            else 
            {
                v_parametros = (object[])pDataIN;
            }
            try
            {
                int respuesta;
                object[] v_resultado;

                respuesta = com.Generic(v_parametros, out v_resultado);
                pDataOUT = v_resultado;
                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                // No reconnect happens here; both communication and timeout failures report the
                // type name followed by the idle-time text.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Failures other than FaultException are reported as the type name, two spaces, and then
        /// the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program code is passed through unchanged, and errors are mapped as in
        /// BuscarFechaServidor, without reconnecting.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array argument becomes a
        /// COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] v_pArrPrograma = (object[])pArrPrograma;
                object[] v_resultado;

                com.BuscarPathProgramaArreglo(v_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out v_resultado);

                pDataOUT = v_resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result directly; input must be an object[], and errors
        /// never trigger a reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] v_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(v_pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Input must be an object[], cast inside the try; every failure is reported without
        /// reconnecting.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] v_pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(v_pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The service's status code and pStError are passed straight through to the COM caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] v_pDataIN = (object[])pDataIN;
                object[] v_pDataOUT;
                int respuesta;

                respuesta = com.EjecutarSQL(v_pDataIN, out v_pDataOUT, out pStError);

                pDataOUT = v_pDataOUT;
                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // The statement is sent once more on the rebuilt channel. This repeat is outside
                // the try, so a second failure reaches the caller unwrapped.
                InicializaServer();
                object[] v_pDataIN = (object[])pDataIN;
                object[] v_pDataOUT;
                int respuesta;

                respuesta = com.EjecutarSQL(v_pDataIN, out v_pDataOUT, out pStError);

                pDataOUT = v_pDataOUT;
                return respuesta;
            }
            catch (TimeoutException te)
            {
                // The server may have run the statement already, so it is not sent again.
                InicializaServer();
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so Abort is used for it; otherwise Close
        /// ends the session with the server.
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

    #region IKNmPlipr

    /// <summary>
    /// COM interface for login and the business calls. Set_Appserver is listed so COM clients can
    /// reach it, while the AS_ methods come through IAppServer.
    /// </summary>
    [ComVisible(true)]
    [Guid("826CC7B7-FB2D-4973-83BC-E128DCA1118D")]
    public interface IKNmPlipr
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    #endregion

}
