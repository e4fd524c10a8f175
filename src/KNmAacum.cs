/*
 * Exposes a COM server that forwards every call to a WCF service channel, turning COM variants
 * into object arrays and service failures into COMException. Set_Appserver must run first: it
 * builds the channel and remembers the host and port, and ProgramLogin remembers its own input. On
 * a CommunicationException, most AS_ members and EjecutarSQL call InicializaServer, which rebuilds
 * the channel, replays the remembered login and then retries the call once. Dispose closes the
 * channel, or aborts it if it has faulted.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using ValreviaDiscovery;
namespace KNmAacumBD
{
    /// <summary>
    /// Registered with a fixed class GUID and ProgId. AutoDual exposes the public members to COM as
    /// a dual interface, and the AS_ members implement Midas.IAppServer.
    /// </summary>
    [Guid("34BA4512-D733-4257-97DD-8B13861268C4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmAacumBD.KNmAacum")]
    [ComVisible(true)]
    public class KNmAacum : IKNmAacum, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. A call before that raises a NullReferenceException, which
        /// the catch blocks turn into a COMException.
        /// </summary>
        private ServiceReference.IKNmAacumWCF com = null;
        /// <summary>
        /// g_data_in holds the last ProgramLogin input so InicializaServer can replay the login;
        /// g_data_out only receives that replay's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror receives the replayed login's error text; g_host and g_port are the values
        /// last passed to Set_Appserver.
        /// </summary>
        private string g_Txterror, g_host, g_port;
        /// <summary>
        /// Tells the user the inactivity time was exceeded and to log in again. It is appended to
        /// the exception type name when most calls time out, and also on communication failure in
        /// Generic, BuscarFechaServidor, ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT
        /// and AsignaEmpresa.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object OleRetVal;
            try
            {
                OleRetVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant.
                if (OleRetVal == null) return DBNull.Value; return OleRetVal;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // InicializaServer throws a COMException if the replayed login returns 1. Any
                // exception from here or from the retried call is raised inside a catch clause, so
                // the sibling handlers do not catch it and it reaches the caller as thrown.
                InicializaServer();
                OleRetVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (OleRetVal == null) return DBNull.Value; return OleRetVal;
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Normalises the arguments to the shapes the contract declares, a string and an object
        /// array, before forwarding the record request.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
                                    ref object Params, ref object OwnerData)
        {

            if (CommandText == null) CommandText = "";
            // A Null variant becomes an empty string, which the next step wraps as the one-element
            // array {""}.
            if (Params is DBNull) { Params = ""; }
            object[] aParams;
            // An array is passed through unchanged; any other value, e.g. the integer 5, becomes
            // the one-element array {5}.
            if ((Params is object[]) && !(Params is DBNull)) aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }
            try
            {
                
                // aParams is passed by ref, but whatever the service writes back is not copied
                // into Params.
                object OleRetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // On success, Params goes back to COM as an empty string.
                Params = "";
                return OleRetVal;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object OleRetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return OleRetVal;
            }
            catch (TimeoutException ex)
            {
                // Unlike the other methods, a timeout here also leads to a reconnect and one retry
                // rather than a COMException.
                InicializaServer();
                object OleRetVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return OleRetVal;
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Data must be an object array or a Null variant; a Null variant is sent as the
        /// one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aParams;
            if (!(Data is DBNull))
                aParams = (object[])Data;
            else
            {
                aParams = new object[1];
                aParams[0] = "";
            }
            try
            { return com.AS_DataRequest(ProviderName, aParams); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                // Reconnects and retries once after a communication failure, as the other AS_
                // members do.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aParams);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the service's provider names, with one reconnect and retry on communication
        /// failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Unlike the other AS_ members, a communication failure here is not retried; it surfaces
        /// as a COMException carrying the failure's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Communication and timeout failures do not throw here. They return 0, set p_data_out to
        /// the boxed integer 0 and put the failure text in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so InicializaServer can replay this login after a
                // reconnect even if this attempt fails.
                g_data_in = p_data_in;
                // p_data_in must be an object array; any other type fails the cast and is reported
                // as a COMException.
                object[] parametros = (object[])p_data_in;
                object[] pData;
                int x = com.ProgramLogin(parametros, out pData, out p_txtError);
                p_data_out = pData;
                return x;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        /// <summary>
        /// A Null variant input is sent as {""}. Communication failures are not retried; they
        /// surface as a COMException built from the type name and the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros = new object[] { "" };
            if (!(pDataIN is DBNull))
                parametros = (object[])pDataIN;
            try
            {
                object[] pData;
                int x = com.Generic(parametros, out pData);
                pDataOUT = pData;
                return x;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the server's date and time. Failures other than service faults surface as a
        /// COMException prefixed with the exception type name and two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try { return com.BuscarFechaServidor(); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Sends the program code to the service; nothing comes back, and failures are reported as
        /// in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try { com.ActualizarSalidas(pStCodProg); }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// pArrPrograma must be an object array; the service's output array is handed back through
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] param = (object[])pArrPrograma;
                object[] pData;
                com.BuscarPathProgramaArreglo(param, pStParams, pStTipUsua, pStCodUsua, out pData);
                pDataOUT = pData;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Casts the input to an object array and returns the service's integer result unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aParams = (object[])pDataIN;
                return com.GenerarRMT(aParams);
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aParams = (object[])pDataIN;
                com.AsignaEmpresa(aParams);
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Returns the service's status and hands back the output rows and error text. Like most
        /// AS_ members, it reconnects and retries once on communication failure.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] aParams = (object[])pDataIN;
                object[] pDataTmp; 
                int x = com.EjecutarSQL(aParams, out pDataTmp, out pStError);
                pDataOUT = pDataTmp;
                return x;
            }
            catch (System.ServiceModel.FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) 
            {
                InicializaServer();
                // The input is cast again because the try block's locals are out of scope in this
                // handler.
                object[] aParams = (object[])pDataIN;
                object[] pDataTmp;
                int x = com.EjecutarSQL(aParams, out pDataTmp, out pStError);
                pDataOUT = pDataTmp;
                return x;
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
 
        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the stored login on the
        /// new channel. A login result of 1 is thrown with the login's error text. A communication
        /// failure during the replay makes ProgramLogin return 0, so it does not throw here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror); 
        }

        /// <summary>
        /// Stores the two values as host and port, then replaces com with the Channel of a new
        /// ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA; g_port = valueB;
            com = new ServiceWrapper<KNmAacumBD.ServiceReference.IKNmAacumWCF>(valueA, valueB).Channel;
       }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel throws on Close, so it is aborted instead; any other state
                // is closed normally.
                if (((System.ServiceModel.IClientChannel)com).State == CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else ((System.ServiceModel.ICommunicationObject)com).Close();

            }
        }

    }
}
