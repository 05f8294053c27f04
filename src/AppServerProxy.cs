/*
 * Exposes a WCF data service to COM clients by converting COM-style arguments such as DBNull and
 * loose objects into the object[] shapes the service contract declares, forwarding each call over
 * the channel in com, and reporting failures as COMException. Set_Appserver creates the channel
 * and records the server and service names, and ProgramLogin records the login payload. Together
 * these let InicializaServer rebuild the channel and log in again. The AS_ methods other than
 * AS_Execute do that once on a CommunicationException and then repeat the call. Dispose closes or
 * aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Kactus.DataService
{
    /// <summary>
    /// Registered for COM under a fixed class GUID and ProgID; AutoDual generates a dual class
    /// interface, so both late-bound and early-bound COM clients can reach the public methods.
    /// </summary>
    [ComVisible(true)]
    [Guid("C378F2B3-ED13-431B-B30F-1BF557449798")]
    [ProgId("KNmDefSPBD.KNmDefSP")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The current service channel, replaced by Set_Appserver and cast to IClientChannel for
        /// state checks, Abort and Close. It is null until Set_Appserver runs, so a call made
        /// earlier fails, and most methods report that failure as a COMException.
        /// </summary>
        ServiceReference.IAppServerService com;

        /// <summary>
        /// Fixed user-facing text placed after the exception type name for timeouts and, in the
        /// methods that do not retry, for communication failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login payload from the last ProgramLogin call, which InicializaServer replays after a
        /// reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; nothing else in this class reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// fails.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and service names from the last Set_Appserver call, reused to rebuild the
        /// channel.
        /// </summary>
        string g_servidor;
        string g_servicio;


        /// <summary>
        /// Recovers from a broken channel by building a fresh one with the saved names and logging
        /// in again with the saved payload. The contract requires a session, and a new channel
        /// starts without one. A non-zero login result is treated as failure. Set_Appserver and
        /// ProgramLogin must have run earlier on this object.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        /// <summary>
        /// Sends a delta of changes to the named provider. A null service result becomes
        /// DBNull.Value, so the COM caller receives a null variant instead of an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                object ObjetoADevolver = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                    ref OwnerData);
                if (ObjetoADevolver == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ObjetoADevolver;
                }
            }
            catch (FaultException ex)
            {
                // A service fault already carries the server's message, so only that message is
                // passed on, without the exception type name.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The call is repeated once after reconnecting. An exception from the reconnect or
                // from the second call is not handled by this method's other catch blocks, so it
                // leaves with its original type.
                InicializaServer();
                object ObjetoADevolver = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,
                    ref OwnerData);
                if (ObjetoADevolver == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return ObjetoADevolver;
                }
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                // Any other failure, such as an invalid cast, is reported as the exception type
                // name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Fetches records from a provider after normalising the COM arguments. A null command
        /// becomes an empty string, and Params is always sent as an object[] because the contract
        /// declares it that way.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull becomes an empty string, which the next step wraps, so a DBNull Params is
            // sent as {""}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] miarreglo;

            // An array is passed through unchanged; any other value is wrapped in a one-element
            // array, so Params = 5 is sent as {5}.
            if (Params is object[])
            {
                miarreglo = (object[])Params;
            }
            else
            {
                miarreglo = new object[1];
                miarreglo[0] = Params;
            }

            try
            {
                object ObjetoADevolver = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref miarreglo, ref OwnerData);
                // The caller's Params is reset to an empty string, and whatever the service wrote
                // back into miarreglo is not returned to the caller.
                Params = "";
                return ObjetoADevolver;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object ObjetoADevolver = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,
                    ref miarreglo, ref OwnerData);
                Params = "";
                return ObjetoADevolver;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be an object[] or DBNull. DBNull is sent as {""}. Any other type fails the
        /// cast and is reported by the general handler, with InvalidCastException in the message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so the reconnect handler can resend the array that was
            // already built.
            object[] miarreglo = null;
            try
            {
                if (!(Data is DBNull))
                {
                    miarreglo = (object[])Data;
                }
                else
                {
                    miarreglo = new object[1];
                    miarreglo[0] = "";
                }

                return com.AS_DataRequest(ProviderName, miarreglo);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, miarreglo);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same reconnect-and-retry-once pattern as the other AS_ methods, with no
        /// argument conversion.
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so any change the service makes, including on the
        /// retried call, reaches the COM caller.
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication failure here is not retried; it is
        /// reported with the exception's own message.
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IAppServerProxy Members

        /// <summary>
        /// Replaces the channel; the previous one, faulted on a reconnect, is aborted so its session
        /// is not leaked.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            var wrapper = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerService>(servidor, servicio);
            com = wrapper.Channel;
        }

        /// <summary>
        /// Logs in over the current channel and returns the service's result code, which
        /// InicializaServer treats as failure when non-zero. The payload is saved before the cast
        /// so a later reconnect can replay it. p_data_in must be an object[]; otherwise the cast
        /// fails and a COMException with the cast message is thrown.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] arreglo = (object[])p_data_in;
                object[] arregloSalida;
                int ObjetoADevolver = com.ProgramLogin(arreglo, out arregloSalida, out p_txtError);
                p_data_out = arregloSalida;
                return ObjetoADevolver;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(ex.Message);
                }
                else
                {
                    throw new COMException(ex.Message);
                }
            }
            catch (TimeoutException ex)
            {
                // Thrown like the other failures: returning 0 would report a login that never happened.
                throw new COMException(ex.Message);
            }
            catch (Exception ex)
            {
                // Every login failure carries only the exception message, without the type name
                // used elsewhere.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// General-purpose call that takes an object[] payload, with DBNull sent as {""}. A
        /// communication failure is not retried and is reported with the fixed inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            try
            {
                object[] arreglo;
                if (pDataIN is DBNull)
                {
                    arreglo = new object[1];
                    arreglo[0] = "";
                }
                else
                {
                    arreglo = (object[])pDataIN;
                }

                object[] arregloSalida;
                int ObjetoADevolver = com.Generic(arreglo, out arregloSalida);
                pDataOUT = arregloSalida;
                return ObjetoADevolver;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Failures are not retried, and errors other than
        /// faults are reported as the type name, two spaces and a message.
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The service's output array is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arreglo = (object[])pArrPrograma;
                object[] arregloSalida;
                com.BuscarPathProgramaArreglo(arreglo, pStParams, pStTipUsua, pStCodUsua, out arregloSalida);
                pDataOUT = arregloSalida;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[]. Unlike Generic, this method does not convert DBNull, so a
        /// DBNull argument fails the cast.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                return com.GenerarRMT(arreglo);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                com.AsignaEmpresa(arreglo);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code, with its error text in pStError. Only thrown
        /// exceptions become COMExceptions; an error the service reports through the code and
        /// pStError is simply passed back to the caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arreglo = (object[])pDataIN;
                object[] arregloSalida;
                int ObjetoADevolver = com.EjecutarSQL(arreglo, out arregloSalida, out pStError);
                pDataOUT = arregloSalida;
                return ObjetoADevolver;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted; otherwise Close ends
        /// the session normally.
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
