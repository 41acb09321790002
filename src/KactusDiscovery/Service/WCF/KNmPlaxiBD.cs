/*
 * Exposes a WCF service to COM clients by having KNmPlaxi forward each MIDAS IAppServer call and
 * each IKNmPlaxi call to an IKNmPlaxiWCF channel held in com. Set_Appserver builds that channel
 * and must run first. ProgramLogin stores its input so that InicializaServer can rebuild the
 * channel and replay the same login after a dropped connection. Every forwarder turns WCF failures
 * into COMException. Some forwarders also retry once after a CommunicationException, and timeouts
 * are handled per method: retried, reinitialized without retry, or reported at once. Dispose
 * closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;
using KNmPlaxiBD.ServiceReference;
using System.ServiceModel;

namespace KNmPlaxiBD
{
    /// <summary>
    /// The fixed CLSID and ProgId register the class for COM, and AutoDual exposes its public
    /// methods on a dual interface. Adding, removing or reordering public members therefore changes
    /// the layout that early-bound COM clients rely on.
    /// </summary>
    [ComVisible(true)]
    [Guid("50F67D49-D637-42B9-9398-052D11C73733")]
    [ProgId("KNmPlaxiBD.KNmPlaxi")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmPlaxi : IKNmPlaxi, IAppServer, IDisposable
    {
        
        /// <summary>
        /// Channel to the WCF service, null until Set_Appserver runs. A forwarding call made before
        /// that throws NullReferenceException inside its try, and the general catch reports it as a
        /// COMException.
        /// </summary>
        IKNmPlaxiWCF com = null;
        /// <summary>
        /// Fixed user-facing text asking the user to log in again after inactivity. Timeout
        /// handlers, and some connection-loss handlers, append it to the exception type name in
        /// place of the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        //DCOM
        object g_data_in;
        /// <summary>
        /// g_data_in holds the last ProgramLogin input, while g_data_out and g_Txterror receive the
        /// outputs of the login replayed by InicializaServer. g_Txterror also becomes the text of
        /// its COMException.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        //WCF

        string g_host;
        /// <summary>
        /// Host and service name from the last Set_Appserver call, which InicializaServer reuses to
        /// rebuild the channel.
        /// </summary>
        string g_serviceName;
        #region MIDAS.IAppServer Members
        /**************************************************************/
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            
            // The catch order matters: FaultException derives from CommunicationException, so it
            // is caught first, and server-side faults are reported without reconnecting.
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed back as DBNull.Value, so the COM caller gets a database
                // null rather than a null reference.
                if (data == null)
                    return DBNull.Value;
                return data;
            }
            catch (FaultException e)
            {
                // For a fault raised by the service, only its message reaches the COM caller.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                // Single retry on the rebuilt channel. If this call throws, the exception leaves
                // the catch block unwrapped, because sibling catch clauses never handle exceptions
                // thrown inside a catch. InicializaServer itself may throw first if the replayed
                // login returns 1.
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    return DBNull.Value;
                return data;
            }
            catch (System.TimeoutException e)
            {
                /*Inicializar sin reintentar: el servidor pudo haber aplicado los cambios*/
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (Exception e)
            {
                // Other errors carry the exception type name followed directly by its message,
                // with no separator, e.g. "System.InvalidCastException" + "Specified cast is not
                // valid."
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull parameter becomes "", which is not an object[], so the next step wraps it
            // into the one-element array {""}.
            if (Params is System.DBNull)
                Params = "";
            
            
            object[] gParams;
            // An object[] is passed on as is; any other value is wrapped in a one-element array,
            // e.g. 5 becomes {5}.
            if ((Params is object[]) && !(Params is System.DBNull)) 
            {
                //------------------------------
                gParams = (object[])Params;

            }
            else
            {
                gParams = new object[1];
                gParams[0] = Params;
            }

            //------------------------------
            try
            {
                // gParams is passed by ref, but the caller's Params is then set to "". The caller
                // therefore never sees parameter values the service writes back.
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref gParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                // One retry on the rebuilt channel; if it throws, the exception propagates
                // unwrapped.
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref gParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (System.TimeoutException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                // Unlike AS_ApplyUpdates, a timeout here is retried once after reinitializing.
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref gParams, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public object AS_DataRequest(string ProviderName, object Data)
        {
            //-------------------------

            object[] gData;
            // Any non-DBNull Data is cast to object[]. The cast sits outside the try, so a value
            // of another type throws InvalidCastException directly instead of a COMException.
            if (!(Data is System.DBNull))
            {
                gData = (object[])Data;
            }
            else 
            {
                // DBNull is replaced by the one-element array {""}.
                gData = new object[1];
                gData[0] = "";
            }
            //------------------------------

            try
            {
                return com.AS_DataRequest(ProviderName, gData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                // One retry after reinitializing; a second failure propagates unwrapped.
                return com.AS_DataRequest(ProviderName, gData);
            }
            catch (System.TimeoutException e)
            {
                // Timeouts are neither retried nor reinitialized here: the caller gets the type
                // name followed by the fixed re-login text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName +Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                // Same single retry after reinitializing as the other read calls.
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by ref, so the value the service returns reaches the COM
                // caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                // A second failure after reinitializing propagates unwrapped.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are forwarded unchanged, and OwnerData comes back by ref.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Inicializar y reintentar*/
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the read calls, a lost connection here is neither reinitialized nor
                // retried; only its message is reported.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion


        #region IKNmPlaxi Members


        
        /// <summary>
        /// Must run before any other member. It stores host and service for later reinitialization
        /// and replaces com with a new channel built by ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string host, string serviceName)
        {

            g_host = host;
            g_serviceName = serviceName;
            com = new ServiceWrapper<IKNmPlaxiWCF>(host, serviceName).Channel;
        }

        /**************************************************************/
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call so that InicializaServer can repeat this
                // same login on a rebuilt channel.
                g_data_in = p_data_in;
                object[] local_data_out;
                // The service's integer result is returned unchanged; InicializaServer treats 1 as
                // a rejected login.
                int level = com.ProgramLogin((object[])p_data_in, out local_data_out, out p_txtError);
                p_data_out = local_data_out;
                return level;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                /*Modifico el metodo de control de login una vez que se detecta que el servicio
                 * WCF esta fuera de linea.*/
                p_data_out = 0;
                // Connection failures and timeouts do not throw here. The caller gets 0, with
                // p_data_out holding the boxed integer 0 and the exception message as error text.
                // Because 0 is not 1, a replayed login in InicializaServer that hits such a
                // failure does not throw, and the caller's retry then runs.
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                /*Modifico el metodo de control de login una vez que se detecta que el servicio
                 * este timeout.*/
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Any other error is reported with its message only, without the type name.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        /**************************************************************/
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] gData;
            // DBNull input becomes {""}. Anything else is cast to object[] outside the try, so a
            // non-array value surfaces as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                gData = new object[1];
                gData[0] = "";
            }
            else
            {
                gData = (object[])pDataIN;
            }

            try
            {
                object[] local_data_out;
                int p_stOut = com.Generic(gData, out local_data_out);
                pDataOUT = local_data_out;
                return p_stOut;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No retry in this method: connection loss and timeout both report the type name
                // plus the fixed re-login text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /**************************************************************/
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, type name and text are separated by two spaces, e.g.
                // "System.ServiceModel.CommunicationException" + "  " + the fixed text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /**************************************************************/
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        /**************************************************************/
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] local_data_out;
                // The cast is inside the try, so a non-array pArrPrograma ends in the general
                // catch as a COMException. pDataOUT receives the service's array.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out local_data_out);
                pDataOUT = local_data_out;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /**************************************************************/
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As above, a wrong argument type is cast inside the try and reported through the
                // general catch.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /**************************************************************/
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Nothing comes back from the service. Success is silent, and every failure
                // becomes a COMException without a retry.
                com.AsignaEmpresa((object[])pDataIN);
                
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /**************************************************************/
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) 
        {
            try
            {
                object[] local_data_out;
                // pStError is filled directly by the service's out parameter, and the integer
                // result is returned unchanged.
                int p_stOut = com.EjecutarSQL((object[])pDataIN, out local_data_out, out pStError);
                pDataOUT = local_data_out;
                
                return p_stOut;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e) 
            {
                //Reintento
                InicializaServer();
                object[] local_data_out;
                // One retry on the rebuilt channel. If it throws, or the replayed login returns 1,
                // the exception propagates from this catch unwrapped.
                int p_stOut = com.EjecutarSQL((object[])pDataIN, out local_data_out, out pStError);
                pDataOUT = local_data_out;

                return p_stOut;
            }
            catch (System.TimeoutException e)
            {
                //Sin reintento: el servidor pudo haber ejecutado la sentencia
                InicializaServer();
                // The channel is rebuilt before throwing, so the next call starts on a fresh,
                // logged-in channel.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /**************************************************************/
        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion
        private void InicializaServer()
        {
            // Reconnects by building a new channel from the stored host and service, then
            // replaying the stored login on it. This requires an earlier Set_Appserver; without an
            // earlier ProgramLogin the replay sends a null input.
            Set_Appserver(g_host, g_serviceName);
            // Any other result, including 0 from a failed replay, lets the caller go on. Either
            // way, g_data_out and g_Txterror are overwritten with the replay's outputs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) //1 es cuando el login es incorrecto
            {
                throw new COMException(g_Txterror);
            }
            
        }
        /**************************************************************/
        public void Dispose()
        {
            // Does nothing if Set_Appserver never ran. A faulted channel is aborted because Close
            // on a faulted WCF channel throws; otherwise it is closed gracefully.
            if(com!=null)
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
