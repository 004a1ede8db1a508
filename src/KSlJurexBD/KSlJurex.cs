/*
 * Forwards each call from a COM client to a sessionful WCF service channel and turns WCF failures
 * into COMException. Set_Appserver builds the channel and saves the server and port, and
 * ProgramLogin saves its input array. InicializaServer reuses the saved values to build a new
 * channel and log in again. On a CommunicationException several methods call it and retry the call
 * once, while the others only rethrow a message built from the exception type and the inactivity
 * text. Set_Appserver must run before any other member, because com starts out null, and a
 * reconnect repeats the login only with whatever ProgramLogin last received.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;

namespace KSlJurexBD
{
    /// <summary>
    /// AutoDual makes COM generate a class interface with every public member, so COM clients can
    /// also call the IAppServer and Dispose methods on this object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("KSlJurexBD.KSlJurex")]
    [Guid("3A7AA0FD-D058-40CD-9D6B-3A57897119A0")]
    public class KSlJurex : IKSlJurex, IAppServer, IDisposable
    {

        /// <summary>
        /// Null until Set_Appserver runs, and replaced each time InicializaServer reconnects. While
        /// it is null, calls inside the try blocks fail with NullReferenceException, which reaches
        /// the caller through the general catch as a COMException.
        /// </summary>
        private ServiceReference.IKSlJurexWCF com = null;

        /// <summary>
        /// Text for communication and timeout failures, added after the exception's full type name.
        /// The IAppServer methods and Generic append it with no separator; the later methods put
        /// two spaces before it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// g_data_in holds the last ProgramLogin input, and g_servidor and g_puerto hold the last
        /// Set_Appserver arguments; InicializaServer reads all three. g_data_out and g_Txterror
        /// only receive the output of that repeated login.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Rebuilds the channel from the saved server and port, then logs in again with the saved
        /// input. ProgramLogin returns 0 for communication and timeout failures, so only a service
        /// result of exactly 1 makes this throw, with the service's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            int r = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            if (r == 1)
                throw new COMException(g_Txterror);
        }
        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The catch order matters: FaultException derives from CommunicationException, so it
            // must come first, or service faults would trigger a reconnect and retry instead of
            // being reported.
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant instead of an empty one.
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // The call is retried once on the new channel. An exception thrown inside this
                // catch block is not handled by the sibling catches, so a second failure leaves
                // the method as the raw WCF exception.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException Ex)
            {
                // A timeout reconnects but does not retry, so the caller gets the inactivity
                // message and must send the updates again.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service needs a string and an object[], so a null CommandText becomes "". Params
            // of DBNull becomes "", and any non-array value is then wrapped in a one-element
            // array. For example, DBNull gives new object[] { "" }, while object[] { 1, 2 } is
            // passed through unchanged.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] GetRecordsParams;
            if (Params is object[])
                GetRecordsParams = (object[])Params;
            else
            {
                GetRecordsParams = new object[1];
                GetRecordsParams[0] = Params;
            }

            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref GetRecordsParams, ref OwnerData);
                // Params is reset to "" after the call, so values the service writes back into
                // GetRecordsParams are not returned to the caller.
                Params = "";
                return result;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref GetRecordsParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and retries the read once.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref GetRecordsParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataRequestData;
            // Any Data other than DBNull must already be an object[]. The cast runs before the try
            // block, so a cast failure is not converted to a COMException.
            if (!(Data is DBNull))
                DataRequestData = (object[])Data;
            else
            {
                DataRequestData = new object[1];
                DataRequestData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataRequestData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry-once path as the other IAppServer reads.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataRequestData);
            }
            catch (TimeoutException Ex)
            {
                // A timeout neither reconnects nor retries, so the channel stays as it is.
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once; a timeout below only reports the inactivity
                // message.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once with the same OwnerData reference.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once; a timeout neither reconnects nor retries.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }

        }

        #endregion IAppServer Members

        #region IKSlJurex Members
        // Metodo Asignar Server
        public void Set_Appserver(string servidor, string puerto)
        {
            // The server and port are saved before the channel is built, so InicializaServer can
            // later rebuild it with the same endpoint.
            this.g_servidor = servidor;
            this.g_puerto = puerto;
            // Assigning here replaces the reference to any earlier channel.
            com = new ServiceWrapper<ServiceReference.IKSlJurexWCF>(servidor, puerto).Channel;
        }

        //Metodo de login del programa
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast, so a later reconnect repeats the login with
                // the same data even if this call fails.
                g_data_in = p_data_in;
                object[] sParam = (object[])p_data_in;

                object[] rParam;
                int result = com.ProgramLogin(sParam, out rParam, out p_txtError);

                p_data_out = rParam;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Communication and timeout failures return 0 with p_data_out set to the integer 0
                // and the exception text in p_txtError. A COM caller can only tell these apart
                // from a service result of 0 by the error text.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.Message);
            }
        }

        //Metodo que ejecuta funciones sql
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] sParam;

            // A DBNull input is sent as a one-element array holding "", because the service
            // contract needs an object[]. The cast in the else branch runs outside the try block.
            if (pDataIN is DBNull)
            {
                sParam = new object[1];
                sParam[0] = "";
            }
            else
            {
                sParam = (object[])pDataIN;
            }

            try
            {
                object[] rParam;

                int result = com.Generic(sParam, out rParam);
                pDataOUT = rParam;

                return result;
            }
            catch (FaultException ex)
            {              
                throw new COMException(ex.Message );
            }
            catch (CommunicationException Ex)
            {              
                throw new COMException(Ex.GetType ().FullName + Message);
            }
            catch (TimeoutException Ex)
            {                
                throw new COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {               
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        //Metodo para obtener la fecha del servidor
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // There is no reconnect path; every failure becomes a COMException.
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {               
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {             
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The COM caller passes the program code straight through to the service.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {               
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {               
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        //Buscar ubicacion del programa en el arbol
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so a non-array argument is reported as a
                // COMException naming InvalidCastException.
                object[] sParam = (object[])pArrPrograma;

                object[] rParam;
                com.BuscarPathProgramaArreglo(sParam, pStParams, pStTipUsua, pStCodUsua, out rParam);
                
                pDataOUT = rParam;              
            }
            catch (FaultException Ex)
            {               
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {               
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {               
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {               
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        //Metodo generar reporte rmt
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's integer result is returned unchanged to the COM caller.
                object[] pArrParam = (object[])pDataIN;
                               
                return com.GenerarRMT(pArrParam);
            }
            catch (FaultException Ex)
            {                
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {             
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {               
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        //Metodo asignar empresa a programa
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, a non-array input is reported through the general catch.
                object[] pArrParam = (object[])pDataIN;
                com.AsignaEmpresa(pArrParam);                
            }            
            catch (FaultException Ex)
            {                
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {               
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {                
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {            
            try
            {
                // A non-array input fails the cast inside the try block and goes to the general
                // catch without a reconnect.
                object[] sParam = (object[])pDataIN;
                object[] rParam;

                int result = com.EjecutarSQL(sParam, out rParam, out pStError);

                pDataOUT = rParam;

                return result;
            }
            catch (FaultException ex)
            {  
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, then repeats the query once with the same input. If the retry fails,
                // the exception leaves this catch block unconverted.
                InicializaServer();
                object[] param = (object[])pDataIN;
                object[] r_Param;

                int r_result = com.EjecutarSQL(param, out r_Param, out pStError);

                pDataOUT = r_Param;

                return r_result;
            }
            catch (TimeoutException Ex)
            {
                // A timeout rebuilds the session for later calls but does not repeat the query.
                InicializaServer();
                throw new COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {              
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        #endregion

        #region SERVICE
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // WCF throws when Close is called on a faulted channel, so a faulted channel is
            // aborted instead. Any other state gets an orderly Close. The cast assumes the channel
            // object also implements IClientChannel.
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }

        #endregion IDisposable Members
    }
}
