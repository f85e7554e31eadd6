/*
 * Exposes a COM-visible class that forwards IAppServer data calls and a set of login, query and
 * utility calls to a session-based WCF service, turning COM variants into object arrays on the way
 * in. Set_Appserver must run first to build the channel held in com, and ProgramLogin should
 * follow, because it records the login payload that InicializaServer replays when a call
 * reconnects. The service methods turn WCF faults and other failures into COMException, so the COM
 * caller gets an error text. Some methods reconnect and retry once on communication or timeout
 * errors; others report the fixed inactivity text in Message. Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KSoTComiBD
{

    /// <summary>
    /// The fixed GUID and ProgId are what COM clients register and create against. AutoDual exposes
    /// a dual class interface, so both early- and late-bound callers see the public members.
    /// </summary>
    [Guid("A98C79DB-56AE-4269-B711-BEBE894B014B")]
    [ProgId("KSoTComiBD.KSoTComi")]
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class KSoTComi : Midas.IAppServer, IKSoTComi, IDisposable
    {

        /// <summary>
        /// Proxy to the WCF service. It stays null until Set_Appserver runs, so any earlier call
        /// fails with a NullReferenceException that the general catch clauses wrap in a
        /// COMException.
        /// </summary>
        ServiceReference.IKSoTComiWCF com;
        /// <summary>
        /// Login payload last passed to ProgramLogin, kept so InicializaServer can log in again on
        /// a new channel.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when
        /// InicializaServer fails.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, kept so InicializaServer can rebuild
        /// the channel.
        /// </summary>
        string g_servidor;
        string g_puerto;
        /// <summary>
        /// Fixed user-facing text appended to the exception type name when a call times out or, in
        /// several methods, loses communication.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does no setup; the object cannot serve calls until Set_Appserver has been called.
        /// </summary>
        public KSoTComi()
        {


        }
        /// <summary>
        /// Rebuilds the channel from the stored server and port, then replays the stored login.
        /// ProgramLogin returns 1 instead of throwing on communication or timeout failures, so an
        /// unreachable server ends up here as a COMException carrying that exception's message.
        /// Only a result of exactly 1 counts as failure.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin also stores g_data_in again, so the replay leaves the saved payload
            // unchanged.
            int intRespuesta = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (intRespuesta == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            // Replaces the proxy in com, so later calls use the new channel.
            com = new KactusDiscovery.ServiceWrapper<KSoTComiBD.ServiceReference.IKSoTComiWCF>(servidor, puerto).Channel;


        }

        /// <summary>
        /// Retries once after InicializaServer on a communication or timeout error. The retry runs
        /// inside a catch block, so if it throws, the sibling catch clauses do not handle it and
        /// the exception reaches the COM caller unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop hands to the caller as a
                // null variant rather than an empty object reference.
                if (Result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return Result;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException. This clause must stay ahead
                // of the CommunicationException clause, or server-side faults would trigger a
                // reconnect and a repeated apply.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and logs in again, then repeats the same call. OwnerData and
                // ErrorCount come from the retry.
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return Result;
                }
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return Result;
                }
            }
            catch (Exception Gex)
            {
                // Prefixes the type name with no separator. For example, a call made before
                // Set_Appserver gives "System.NullReferenceException" immediately followed by its
                // message.
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Normalises COM inputs before forwarding: a null command becomes empty, and Params always
        /// reaches the service as an object array. Retries once on communication or timeout errors,
        /// like AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes "", which the next step wraps into the one-element array {
            // "" }.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] ParamArray;
            // An array is passed through as is; any other single value, such as 5, is wrapped as {
            // 5 }.
            if (Params is Object[])
            {
                ParamArray = (Object[])Params;
            }
            else
            {
                ParamArray = new object[1] { Params };
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamArray, ref OwnerData);
                // The caller's Params always comes back as an empty string. Values the service
                // writes into ParamArray are not copied back out.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamArray, ref OwnerData);
                Params = "";
                return result;
            }

            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Forwards a data request. Unlike AS_GetRecords, it retries only on communication errors;
        /// timeouts are reported with the inactivity text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] ParamArray;
            // The cast runs before the try block. A Data value that is neither DBNull nor an
            // object array throws InvalidCastException without being wrapped in a COMException.
            if (!(Data is System.DBNull))
                ParamArray = (Object[])Data;
            else
                ParamArray = new object[1] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, ParamArray);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ParamArray);
            }
            catch (TimeoutException Tex)
            {
                // No retry here. The text is the exception type name followed directly by Message,
                // with no separator.
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting on a communication error; a timeout is reported with the
        /// inactivity text.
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
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetProviderNames, with OwnerData passed through by reference.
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
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetProviderNames; Row is forwarded without conversion.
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
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Never reconnects or retries. Communication errors return their own message, and timeouts
        /// return the inactivity text.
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
            catch (CommunicationException Cex)
            {
                throw new COMException(Cex.Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel and returns the service's result code. Communication and
        /// timeout failures become a return of 1 with the exception message in p_txtError instead
        /// of an exception, which InicializaServer relies on.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {


            try
            {

                // The payload is saved before the cast, so a later reconnect replays this input
                // even if this call fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the general catch
                // turns into a COMException carrying only the message.
                object[] objBDIN = (object[])p_data_in;

                object[] objBDOUT;

                int IntRtdo;

                IntRtdo = com.ProgramLogin(objBDIN, out objBDOUT, out p_txtError);

                p_data_out = objBDOUT;
                
                return IntRtdo;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Cex)
            {
                // p_data_out receives a boxed 0 rather than an array on failure, so callers should
                // check the return code before reading it.
                p_data_out = 0;
                p_txtError = Cex.Message;
                return 1;
            }
            catch (TimeoutException Tex)
            {
                p_data_out = 0;
                p_txtError = Tex.Message;
                return 1;
            }
            
            catch (Exception Gex)
            {
                throw new COMException(Gex.Message);
            }
        }

        /// <summary>
        /// Runs a generic service request. DBNull input becomes { "" }, and any other input must be
        /// an object array. The cast happens outside the try block, so a wrong type is not wrapped.
        /// There is no retry on any failure.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] objDataIN;
            if (pDataIN is System.DBNull)
                objDataIN = new object[1] { "" };
            else
                objDataIN = (object[])pDataIN;
            try
            {

                object[] objBDOUT;

                int IntRtdo;

                IntRtdo = com.Generic(objDataIN, out objBDOUT);
                pDataOUT = objBDOUT;
                return IntRtdo;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Cex)
            {
                // Communication errors are reported with the inactivity text rather than their own
                // message.
                throw new COMException(Cex.GetType().FullName + Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + Message);
            }

            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + Gex.Message);
            }


        }

        /// <summary>
        /// Returns the service's date without retrying. Its error texts separate the type name from
        /// the message with two spaces, for example "System.TimeoutException" followed by two
        /// spaces and Message.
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
            catch (CommunicationException Cex)
            {
                throw new COMException(Cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + "  " + Gex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code without retrying, using the same two-space error format as
        /// BuscarFechaServidor.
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
            catch (CommunicationException Cex)
            {
                throw new COMException(Cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + "  " + Gex.Message);
            }
        }

        /// <summary>
        /// Casts pArrPrograma to an object array inside the try block, so a wrong type becomes a
        /// COMException. The array the service returns is handed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] objBDIN = (object[])pArrPrograma;
                object[] objBDOUT;

                com.BuscarPathProgramaArreglo(objBDIN, pStParams, pStTipUsua, pStCodUsua, out objBDOUT);
                pDataOUT = objBDOUT;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Cex)
            {
                throw new COMException(Cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + "  " + Gex.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and returns the service's integer result. There is no
        /// retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                object[] objDataIN = (object[])pDataIN;
                return com.GenerarRMT(objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Cex)
            {
                throw new COMException(Cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + "  " + Gex.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and forwards it. There is no retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] objDataIN = (object[])pDataIN;
                com.AsignaEmpresa(objDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Cex)
            {
                throw new COMException(Cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Tex)
            {
                throw new COMException(Tex.GetType().FullName + "  " + Message);
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + "  " + Gex.Message);
            }

        }

        /// <summary>
        /// Retries once after reconnecting on communication or timeout errors, redoing the cast and
        /// the call. A retry that fails escapes these catch clauses unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                // A non-array input throws InvalidCastException, which reaches the general catch
                // and is reported with its type name and two spaces.
                object[] objDataIN = (object[])pDataIN;

                object[] objBDOUT;

                int IntRtdo;

                IntRtdo = com.EjecutarSQL(objDataIN, out objBDOUT, out pStError);
                pDataOUT = objBDOUT;
                return IntRtdo;


            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] objDataIN = (object[])pDataIN;
                object[] objBDOUT;
                int IntRtdo;
                IntRtdo = com.EjecutarSQL(objDataIN, out objBDOUT, out pStError);
                pDataOUT = objBDOUT;
                return IntRtdo;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] objDataIN = (object[])pDataIN;
                object[] objBDOUT;
                int IntRtdo;
                IntRtdo = com.EjecutarSQL(objDataIN, out objBDOUT, out pStError);
                pDataOUT = objBDOUT;
                return IntRtdo;
            }
            catch (Exception Gex)
            {
                throw new COMException(Gex.GetType().FullName + "  " + Gex.Message);
            }
        }


        #region "dispose"

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Releases the channel if Set_Appserver ever created one. The proxy is cast to
        /// IClientChannel, so this relies on the wrapper returning a WCF client channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }

        }
        #endregion
    }

    /// <summary>
    /// COM-visible interface with a fixed GUID, listing the calls the class offers beyond
    /// IAppServer. Its signatures must match the class methods for COM callers bound to this
    /// interface.
    /// </summary>
    [Guid("4A77157E-555B-4138-8C3A-0CB5A38E07FC"), ComVisible(true)]

    public interface IKSoTComi
    {
        void Set_Appserver(String servidor, string puerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
