/*
 * Exposes a remote data service to COM clients by forwarding each call to a sessionful WCF channel
 * typed as IKNmPefieWCF. Set_Appserver must run first to create that channel, and ProgramLogin
 * stores its input so that a later reconnect can replay the same login. On a
 * CommunicationException, the AS_ provider calls other than AS_Execute, and EjecutarSQL, call
 * InicializaServer to rebuild the channel and log in again, then retry once. COM Variants arrive
 * as object and are cast or wrapped into object[] before forwarding. Most handlers rethrow service
 * and transport errors as COMException so the COM client sees a failed call.
 */
using System;
using System.Runtime.InteropServices;
using KNmPefieBD.ServiceReference;
using System.ServiceModel;

namespace KNmPefieBD
{
    /// <summary>
    /// AutoDual makes COM generate a dual class interface from this class's public members, so the
    /// AS_ calls are reachable alongside IKNmPefie.
    /// </summary>
    [Guid("A77470E8-AF07-4CEA-9B34-A211DD0ED369")]
    [ProgId("KNmPefieBD.KNmPefie")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KNmPefie : IKNmPefie, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy for the current session. It is null until Set_Appserver runs, and each
        /// Set_Appserver call, including those made by InicializaServer, replaces it. Dispose casts
        /// it to IClientChannel.
        /// </summary>
        IKNmPefieWCF com;
       
        /// <summary>
        /// User-facing text shown for connection failures and timeouts instead of the exception's
        /// own message. In most methods it follows the exception type name directly, with no
        /// separator; from BuscarFechaServidor on, two spaces are inserted.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// g_data_in holds the last input passed to ProgramLogin so InicializaServer can replay it,
        /// and g_data_out receives the replayed login's output.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_servidor and g_servicio are the endpoint last given to Set_Appserver. g_Txterror
        /// receives the replayed login's error text.
        /// </summary>
        string g_Txterror, g_servidor, g_servicio;

        /// <summary>
        /// Rebuilds the session after a transport failure: it creates a fresh channel on the stored
        /// endpoint, then logs in again with the stored input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // Only a result of 1 throws here. When the replayed login itself hits a communication
            // failure or timeout, ProgramLogin returns 0, so nothing is thrown and the caller's
            // retry proceeds on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        // ACTUALIZAR CONNECTION STRING AL MOMENTO DE EJECUTAR...
        public void Set_Appserver(string servidor, string servicio)
        {
            // The endpoint is stored before the channel is built so InicializaServer can rebuild
            // the same connection later.
            g_servidor = servidor;
            g_servicio = servicio;
            com = new KactusDiscovery.ServiceWrapper<IKNmPefieWCF>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Provider calls forwarded from the COM client. Service faults become COMExceptions, and
        /// communication failures and timeouts trigger one reconnect, re-login and retry. A timeout
        /// in AS_ApplyUpdates reconnects but is reported without a retry, because the server may
        /// already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;

            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a
                // Variant null.
                return (resultado != null) ? resultado : DBNull.Value;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry runs inside the catch clause, so an exception it throws is not handled
                // by the sibling catch clauses and reaches the caller unconverted.
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (resultado != null) ? resultado : DBNull.Value;
            }
            catch (TimeoutException err)
            {
                InicializaServer();
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                // Also covers calls made before Set_Appserver, when com is still null.
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object resultado;
            object[] parametros;

            // A null CommandText is replaced by an empty string before it is forwarded.
            if (CommandText == null)
                CommandText = "";

            // The contract takes ref object[], so Params is normalized to an array. For example,
            // DBNull becomes "" and then { "" }, a scalar 5 becomes { 5 }, and an existing array
            // is passed through as is.
            if (Params is DBNull)
                Params = "";

            if (Params is object[])
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // On every successful path Params is reset to "" for the caller. The values
                // returned through parametros are not copied back.
                Params = "";
                return resultado;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and retries the call.
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] datos;

            // Any value other than DBNull is cast to object[]. The cast runs outside the try, so a
            // non-array value reaches the caller as an InvalidCastException rather than a
            // COMException.
            if (!(Data is DBNull))
                datos = (object[])Data;

            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                datos = new object[1];
                datos[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException err)
            {
                // No reconnect happens on a timeout here. If the channel has faulted, the next
                // call on it fails with a CommunicationException and reconnects then.
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs on the fresh channel after the re-login.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Returns whatever the retried call returns; its exceptions propagate unconverted.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                // The same reconnect-and-retry path as the other provider calls, with OwnerData
                // passed by reference again.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // AS_Execute is the only provider call whose communication failure is reported
                // with its own message, with no reconnect or retry.
                throw new COMException(err.Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so a later reconnect replays
                // it even if this login fails.
                g_data_in = p_data_in;
                // A non-array input, including DBNull, fails this cast and is reported through the
                // final catch as a COMException.
                object[] data_in = (object[])p_data_in;
                object[] data_out;

                int res = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return res;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // Communication failures and timeouts do not throw here. They return 0, with the
                // exception message as error text and a boxed 0 as output, which is what keeps
                // InicializaServer from throwing during a reconnect.
                p_data_out = 0;
                p_txtError = err.Message;
                return 0;
            }
            catch (TimeoutException err)
            {
                p_data_out = 0;
                p_txtError = err.Message;
                return 0;
            }
            catch (Exception err)
            {
                throw new COMException(err.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // Si el dato es DBNull, lo convierto en un string vacío para que lo lea el objeto .Net
            if (pDataIN is DBNull)
            {
                // A DBNull input is sent as { "" }. Any other value is cast outside the try, so a
                // non-array input escapes as an InvalidCastException.
                data_in = new object[1];
                data_in[0] = "";
            }
            else
                data_in = (object[])pDataIN;

            try
            {
                object[] data_out;
                int res = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return res;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // Generic never reconnects; both transport failures are reported with the
                // inactivity text.
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // From here on, the type name and the text are separated by two spaces.
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array input is reported as a COMException
                // through the final catch.
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast sits inside the try, so a bad input surfaces as a COMException.
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, this forwards the array with no reconnect on transport
                // failures.
                object[] data_in = (object[])pDataIN;
                com.AsignaEmpresa(data_in);

            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;

                // pStError is passed straight through from the service.
                int res = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return res;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                // Among the non-provider calls only this handler retries after the reconnect. The
                // cast is repeated because the try-block locals are out of scope here.
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;

                int res = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return res;
            }
            catch (TimeoutException err)
            {
                // The server may still complete the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Releases the current channel. Abort is used when the channel has faulted, because Close
        /// on a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast succeeds because WCF channel proxies implement IClientChannel.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
