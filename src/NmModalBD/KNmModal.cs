/*
 * Lets COM clients call a WCF service through the IKNmModalWCF channel held in com. Each method
 * turns COM variants (DBNull, single values) into the object arrays the contract expects, forwards
 * the call, and turns failures into COMException. Set_Appserver must run first: it builds the
 * channel and stores host and port. ProgramLogin stores its input so that InicializaServer can
 * rebuild the channel and log in again with it. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL use that reconnect to retry
 * once after a CommunicationException. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmModalBD.ServiceReference;
using Midas;

namespace KNmModalBD
{
    /// <summary>
    /// The fixed Guid and ProgId are how COM callers find and create this class. AutoDual generates
    /// a class interface, so every public method, including the IAppServer provider calls, is
    /// reachable from COM.
    /// </summary>
    [ComVisible(true)]
    [Guid("68E89483-27db-419f-ad82-429d131a9d8c")]
    [ProgId("KNmModalBD.KNmModal")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmModal : IKNmModal, IAppServer, IDisposable
    {
        /// <summary>
        /// Added after the exception type name when a call times out, and also for communication
        /// failures in Generic and the methods after it. The COM caller then sees this inactivity
        /// notice instead of the transport detail.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Stays null until Set_Appserver runs. A call before then throws NullReferenceException
        /// inside the try, and the general catch reports it as a COMException.
        /// </summary>
        private IKNmModalWCF com;
        /// <summary>
        /// Login payload from the most recent ProgramLogin call. InicializaServer sends it again
        /// after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer repeats; nothing in this class
        /// reads it afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the repeated login. It becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, used again by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a Null variant
        /// rather than an Empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, logs in again and repeats the call once. An exception thrown inside
                // this catch block is not handled by the catches that follow, so a second failure
                // reaches the COM caller unwrapped.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Adapts COM input before forwarding. A null CommandText becomes "", a DBNull Params
        /// becomes "", and a non-array Params is wrapped in a one-element array. For example,
        /// Params = 5 sends {5}, and DBNull sends {""}. After a successful call Params is always
        /// set to "", so values the service writes back into paramArray never reach the caller.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] paramArray;
            // An object[] is passed through as it is, so a COM array of variants keeps its
            // elements.
            if (Params is object[])
                paramArray = (object[]) Params;
            else
            {
                paramArray = new object[1];
                paramArray[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray,
                    ref OwnerData);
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
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also triggers a reconnect and one retry
                // instead of the inactivity message.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data is cast to object[] before the try. Any other type therefore throws
        /// InvalidCastException to the caller, not a COMException. DBNull becomes {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            if (Data is DBNull == false)
                data = (object[]) Data;
            else
            {
                data = new object[1];
                data[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_ApplyUpdates: service faults pass only their message,
        /// communication failures reconnect once, and timeouts get the inactivity text.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference both ways, including on the retry after a reconnect.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// There is no retry here. A communication failure becomes a COMException carrying only its
        /// own message.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// g_data_in is set before the call, so whatever this call receives, even if the login
        /// fails, is what InicializaServer sends later. The cast to object[] is inside the try, so
        /// a non-array input ends up as a COMException with the exception's message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] par_out = null;
                var result = com.ProgramLogin((object[]) p_data_in, out par_out, out p_txtError);
                p_data_out = par_out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures and timeouts do not throw. They return 1 with the error text
                // and a boxed 0 in p_data_out, and InicializaServer checks for that 1 to detect a
                // failed login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}. Any other value is cast to object[] outside the try, so a
        /// wrong type is not wrapped in a COMException. Communication failures are not retried;
        /// they are reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _in;
            if (pDataIN is DBNull)
            {
                _in = new object[1];
                _in[0] = "";
            }
            else
            {
                _in = (object[]) pDataIN;
            }
            try
            {
                object[] _out = null;
                var result = com.Generic(_in, out _out);
                pDataOUT = _out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the ones below separate the exception type name from the text with two
        /// spaces, and none of them except EjecutarSQL reconnects.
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a non-array argument reaches the caller
        /// as a COMException prefixed with InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _out = null;
                com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _out);
                pDataOUT = _out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[]) pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// On a communication failure, the input is cast again and the call repeated on the rebuilt
        /// channel. pDataOUT and pStError then come from that second call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _out = null;
                var result = com.EjecutarSQL((object[]) pDataIN, out _out, out pStError);
                pDataOUT = _out;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] _out = null;
                var result = com.EjecutarSQL((object[]) pDataIN, out _out, out pStError);
                pDataOUT = _out;
                return result;
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The order matters: the channel is rebuilt first so that the login runs over it. Only a
        /// return value of 1 counts as failure, and any other value lets the calling method go on
        /// with its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Because the call goes through ProgramLogin, a transport failure or timeout during
            // the new login shows up as result 1, not as an exception.
            var result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (result == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Host and port are stored before the channel is created, so a later reconnect targets
        /// this same endpoint. Only the wrapper's Channel is kept in com.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            var wrapper = new ServiceWrapper<IKNmModalWCF>(host, port);
            com = wrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When com is non-null it is cast to IClientChannel. In WCF, Close on a faulted channel
        /// throws, so a faulted channel is aborted and any other state is closed.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel) com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel) com).Abort();
                }
                else
                {
                    ((IClientChannel) com).Close();
                }
            }
        }
    }

    /// <summary>
    /// Lists the login and business operations that COM sees under their own Guid; KNmModal
    /// implements them alongside IAppServer.
    /// </summary>
    [ComVisible(true)]
    [Guid("388F0610-FF5F-4C3E-9BC0-0455F9DB7F95")]
    public interface IKNmModal
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
