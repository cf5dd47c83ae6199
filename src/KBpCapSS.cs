/*
 * Exposes a remote application server to COM clients. Each COM call has its variants unpacked into
 * the array shapes the WCF contract IKBpCapSSWCF expects, is forwarded over the channel held in
 * com, and has its failures turned into COMException. Set_Appserver must run before any member
 * reaches the server, since it records host and port and opens the channel. ProgramLogin records
 * its input so that, after some failures, InicializaServer can reopen the channel, replay that
 * login and repeat the call once. Which operations retry, on which failures, and what text the
 * COMException carries all differ from method to method.
 */
using System;
using KactusDiscovery;
using KBpCapSSBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KBpCapSSBD
{
    #region INTERFACE KBpCapSS

    /// <summary>
    /// COM clients find this interface by its fixed GUID. As a dual interface by default, its slots
    /// follow the declaration order, so reordering or inserting members changes the layout that
    /// already compiled clients call.
    /// </summary>
    [ComVisibleAttribute(true)]
    [GuidAttribute("A6B64A6A-35EB-4A36-840E-D64F962629A6")]
    public interface IKBpCapSS
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                       string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);

        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
    #endregion
    /// <summary>
    /// COM clients create this class through the ProgId and GUID. AutoDual also publishes a class
    /// interface built from the public members, so adding, removing or reordering public members
    /// changes that interface as well.
    /// </summary>
    [ComVisible(true)]
    [Guid("39A23F88-4BCF-4688-8ED6-FE11D8B37135")]
    [ProgId("KBpCapSSBD.KBpCapSS")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBpCapSS : IKBpCapSS, Midas.IAppServer, IDisposable
    {
        
        #region Midas.IAppServer Members
        /// <summary>
        /// Appended to the exception type name when a timeout, or in several methods a
        /// communication failure, ends a call. It tells the user the inactivity time was exceeded
        /// and to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// This is the WCF channel proxy. It is replaced on every Set_Appserver and every
        /// reconnect, and the earlier channel is closed, or aborted, at that point.
        /// </summary>
        private IKBpCapSSWCF com = null;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can repeat the same login
        /// after reconnecting. It is null until ProgramLogin has run at least once.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out data and error text of the login that InicializaServer replays; it reads both to
        /// decide whether to throw.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Reconnect-and-relogin step run inside the catch blocks that retry. Set_Appserver closes
        /// the old channel and opens a new one, then ProgramLogin replays g_data_in. If this
        /// throws, the calling catch block never reaches its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // A return of 1 from ProgramLogin counts as a failed login, and so does the 0 with
            // out data 0 that it returns when the link itself fails: either surfaces its error
            // text as a COMException. Any other result lets the retry go ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }
        /// <summary>
        /// Stores the host and port so InicializaServer can rebuild the same channel later.
        /// </summary>
        public void Set_Appserver(string host, string port) 
        {
            g_host = host;
            g_port = port;
            // Closes or aborts the previous channel before com is overwritten; on the first call
            // com is null, so nothing happens.
            Dispose();
            // Built from the host and port just stored, so every reconnect targets the server last
            // set here.
            com = new ServiceWrapper<IKBpCapSSWCF> (host, port).Channel;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) 
        {
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so it must be caught ahead
                // of it. A fault is an error the server itself reported; it is passed on with its
                // own message and never retried.
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // After reconnecting, the same call runs once more. Anything that retry throws
                // leaves the method directly, because the sibling catch clauses below do not cover
                // code inside this one.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException exception)
            {
                // A timeout is not retried: the request may have reached the server already, and
                // a retry would apply the same delta a second time.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                // Any other failure, such as com still being null before Set_Appserver, is
                // reported as the exception type name joined to its message.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }

        }

        /// <summary>
        /// Normalises COM input before the call: a null CommandText becomes "", and Params becomes
        /// the object[] the contract needs. Unlike most members here, it reconnects and retries on
        /// a timeout as well as on a communication failure.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) 
        {

                if (CommandText == null)
                    CommandText = "";

                // DBNull is first turned into "", so the branch below wraps it. For example,
                // DBNull gives {""}, an object[] {1, 2} passes unchanged, and a single value 5
                // gives {5}.
                if (Params is DBNull)
                    Params = "";
                        
                object[] _params;
                if (Params is object[] && !(Params is DBNull))
                    _params = (object[]) Params;
                else
                {
                    _params = new object[1];
                    _params[0] = Params;
                }
 
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                // Params is reset to "" after every successful call, so the caller never receives
                // the array the server hands back through _params.
                Params = "";
                return result;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // A timeout is handled the same way as a lost link: reconnect, log in again, then
                // run the request once more.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]; DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data) 
        {
            object[] _Data; 
            // This conversion runs before the try, so a value of any other type throws
            // InvalidCastException straight to the caller without being wrapped in a COMException.
            if (Data is DBNull)
            {
                _Data = new object[1];
                _Data[0] = "";
            }
            else
                _Data = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Retried once on a lost link only; a timeout below ends the call with the
                // inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }
        
        /// <summary>
        /// Takes no arguments to prepare. A communication failure reconnects and retries once;
        /// every other failure becomes a COMException.
        /// </summary>
        public object AS_GetProviderNames() 
        {
            try { return com.AS_GetProviderNames(); }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }
        
        /// <summary>
        /// OwnerData is passed by reference to the channel, so the server's value reaches the
        /// caller, on the retried call too.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) 
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref  OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }
        
        /// <summary>
        /// Row is forwarded as received, with no DBNull conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) 
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }
        
        /// <summary>
        /// Never retried: a communication failure becomes a COMException carrying only its message,
        /// exactly as a fault does.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) 
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }
        #endregion

        #region IKBpCapSS Members
        /// <summary>
        /// Logs in and returns the server's result code. A lost link or timeout does not throw
        /// here: it returns 0, sets p_data_out to the boxed int 0 and puts the exception message in
        /// p_txtError. That is the shape InicializaServer checks for.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the input is kept even when the login
                // then fails. Each later reconnect replays it.
                g_data_in = p_data_in;
                // A non-array input fails this cast and is reported through the last catch as a
                // COMException holding the cast message.
                var p_data = (object[])p_data_in;
                object[] p_datao;
                var result = com.ProgramLogin(p_data, out p_datao, out p_txtError);
                p_data_out = p_datao;
                return result;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0; 
            }
            catch (TimeoutException  exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                // Unlike the other members, only the message is passed on here, without the
                // exception type name.
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}. Any other non-array value fails the cast before the try. No
        /// failure is retried: both a lost link and a timeout end with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;
            if (pDataIN is DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
                _pDataIN = (object[])pDataIN;

            try
            {
                object[] _pDataOUT;
                var result = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time with no retry. From here on, messages separate the
        /// type name from the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// pDataOUT is set only when the remote call returns. Every failure path throws, so no out
        /// value is left for the caller to read.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                              string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var parPrograma = (object[])pArrPrograma;
                object[] p_dataOUT;
                com.BuscarPathProgramaArreglo(parPrograma, pStParams, pStTipUsua, pStCodUsua, out p_dataOUT);
                pDataOUT = p_dataOUT;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }

        }

        /// <summary>
        /// The cast sits inside the try, so a non-array input ends as a COMException through the
        /// last catch. A null input passes the cast unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                var p_data = (object[])pDataIN;
                return com.GenerarRMT(p_data);

            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        
        /// <summary>
        /// Same shape as GenerarRMT, but with no result to return.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                var p_data = (object[])pDataIN;
                com.AsignaEmpresa(p_data);
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a lost link; the server's code, out data and error text
        /// come back unchanged.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                var p_data = (object[])pDataIN;
                object[] p_datao;
                var result = com.EjecutarSQL(p_data, out p_datao, out pStError);
                pDataOUT = p_datao;
                return result;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                // The input is cast again because p_data from the try block is out of scope in
                // this catch clause.
                var p_data = (object[])pDataIN;
                object[] p_datao;
                var result = com.EjecutarSQL(p_data, out p_datao, out pStError);
                pDataOUT = p_datao;
                return result;
            }
            catch (TimeoutException exception)
            {
                // A timeout is not retried: the server may have run the statement already.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        
        /// <summary>
        /// Like ProgramLogin, a lost link or timeout returns 0 with the message in pStError instead
        /// of throwing. A caller can tell this case from a server reply because pDataOut then holds
        /// an int rather than an array.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                var p_data = (object[])pDataIn;
                object[] p_datao;
                var result = com.Procesar(p_data, out p_datao, out pStError);
                pDataOut = p_datao;
                return result;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                pDataOut = 0;
                pStError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                pDataOut = 0;
                pStError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        
        /// <summary>
        /// Reconnects and retries once on both a lost link and a timeout, the same way as
        /// AS_GetRecords.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                var p_data = (object[])pDataIn;
                object[] p_datao;
                var result = com.Progreso(p_data, out p_datao, out pStError);
                pDataOut = p_datao;
                return result;
            }
            catch (FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                var p_data = (object[])pDataIn;
                object[] p_datao;
                var result = com.Progreso(p_data, out p_datao, out pStError);
                pDataOut = p_datao;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var p_data = (object[])pDataIn;
                object[] p_datao;
                var result = com.Progreso(p_data, out p_datao, out pStError);
                pDataOut = p_datao;
                return result;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        
        #endregion

        void OnChannelFaulted(object sender, EventArgs e)
        {}

        /// <summary>
        /// Set_Appserver calls this before opening each new channel. com is not cleared here, so it
        /// keeps referring to the closed channel until Set_Appserver replaces it.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The proxy from the wrapper also implements IClientChannel. A faulted channel
                // must be aborted, because Close on it throws, and so must one whose link dropped.
                var channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        // If Close fails on the link, Abort releases the channel at once without
                        // the closing exchange.
                        channel.Abort();
                    }
                }
            }
        }
    }
}
