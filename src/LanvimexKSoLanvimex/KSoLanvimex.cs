/*
 * Exposes a WCF service to COM clients. The forwarding methods adjust or cast their variant
 * arguments where needed, pass them over the channel held in com, and turn failures into
 * COMException. Set_Appserver must run first to build that channel, and ProgramLogin then records
 * its input in g_data_in. On a CommunicationException, several methods call InicializaServer,
 * which rebuilds the channel from the stored Set_Appserver values, replays the stored login and
 * retries the call once; the others report the error instead. Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;

namespace KSoLanvimexBD
{
    /// <summary>
    /// The fixed Guid and ProgId form the COM identity that clients bind to. AutoDual exposes the
    /// public methods of the class itself as a dual interface, so renaming, reordering or removing
    /// public members changes what COM clients see.
    /// </summary>
    [Guid("A40E986C-53EF-49B7-A357-267F658E9396")]
    [System.Runtime.InteropServices.ProgId("KSoLanvimexBD.KSoLanvimex")]
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    
    public class KSoLanvimex : IKSoLanvimex, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name for timeouts and, in several methods, for
        /// connection failures. The Midas methods and Generic join the two with no separator; the
        /// other methods put two spaces between them.
        /// </summary>
        private readonly String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call, stored before the cast so that InicializaServer can
        /// replay the same login after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of a replayed login and becomes the COMException message when
        /// that replay returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Reconnects after a communication failure by rebuilding the channel and then replaying
        /// the stored login. ProgramLogin returns 1 when its own call fails to connect or times
        /// out. That result is raised as a COMException with the login's error text, so the
        /// caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Builds a fresh channel through ServiceWrapper from the two values and keeps the values
        /// for later reconnects. The com field stays null until this runs, so this call must come
        /// before every other call.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            com = new ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Channel that every method forwards to. A call made while it is null throws
        /// NullReferenceException inside the try, and the final catch reports it as a COMException
        /// named after that type.
        /// </summary>
        private KSoLanvimexBD.ServiceReference.IAppServerService com;

        #region Metodos del AppServer - Midas.IAppServer

        /// <summary>
        /// Catch order matters here. FaultException derives from CommunicationException, so
        /// server-reported faults are caught first and passed on as COMException text without a
        /// reconnect. Only transport failures reach the reconnect branch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object oResult;
            try
            {
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant.
                return (oResult == null) ? DBNull.Value : oResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Retries once after reconnecting. An exception from InicializaServer or from the
                // retried call is thrown from inside this catch, so the later catch clauses do not
                // wrap it and it leaves the method unchanged.
                InicializaServer();
                oResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (oResult == null) ? DBNull.Value : oResult;
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Adjusts COM inputs before forwarding. A null CommandText becomes an empty string, and a
        /// DBNull Params becomes an empty string. Any non-array Params is then wrapped in a
        /// one-element array: DBNull ends up as { "" } and an integer 5 as { 5 }, while an existing
        /// object[] passes through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
                                    ref object Params, ref object OwnerData)
        {
            object oResult;
            CommandText = CommandText ?? "";
            Params = Params is DBNull ? "" : Params;
            object[] oParams = (Params is object[] && !(Params is DBNull)) ? (object[])Params : new[] { Params };

            try
            {
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                // After a successful call, the caller's Params is replaced by an empty string, so
                // values the service wrote back into oParams do not reach COM.
                Params = "";
                return oResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (TimeoutException)
            {
                // Here a timeout also triggers a reconnect and one retry, whereas the other
                // methods report the inactivity message.
                InicializaServer();
                oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref oParams, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DBNull becomes a one-element array holding an empty string, and any other value must
        /// already be an object[]. The cast runs before the try, so a non-array value throws
        /// InvalidCastException without being converted to COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            var oData = !(Data is DBNull) ? (object[])Data : new object[1] { "" };
            
            try
            {
                return com.AS_DataRequest(ProviderName, oData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, oData);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same reconnect-and-retry-once pattern as AS_ApplyUpdates, with no argument
        /// conversion.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so a value the service sets on it reaches the COM
        /// caller on both the first attempt and the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded unconverted, and the reconnect branch repeats the call with the same
        /// Row and RequestType.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This is the only Midas method that does not reconnect on a CommunicationException. It
        /// reports the transport message as a COMException instead.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {   
                throw new System.Runtime.InteropServices.COMException(eCD.Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region Metodos Genericos - KSoLanvimex.IKSoLanvimex

        /// <summary>
        /// Stores the raw input first, so a later reconnect can replay this login even if this
        /// attempt fails. Transport failures and timeouts do not throw. They return 1, with the
        /// exception message in p_txtError and a boxed 0 in p_data_out, and InicializaServer turns
        /// that result into a COMException. Server faults and other errors, including a failed cast
        /// of a non-array input, are thrown as COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_data_in_r = (object[])p_data_in;
                object[] p_data_out_r;
                var resultado = com.ProgramLogin(p_data_in_r, out p_data_out_r, out p_txtError);
                p_data_out = p_data_out_r;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
                p_data_out = 0;
                p_txtError = eCD.Message;
                return 1;
            }
            catch (TimeoutException to)
            {
                p_data_out = 0;
                p_txtError = to.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes { "" }. The cast sits outside the try, so a non-array input throws
        /// InvalidCastException directly. Connection failures and timeouts are not retried, and
        /// both are reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN,out object pDataOUT)
        {
            object[] oDataIN = pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;
            try
            {
                object[] oDataOUT;
                var resultado = com.Generic(oDataIN, out oDataOUT);
                pDataOUT = oDataOUT;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
                throw new System.Runtime.InteropServices.COMException(eCD.GetType().FullName + Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date with no reconnect. Every failure becomes a COMException, and
        /// non-fault errors put two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
               throw new System.Runtime.InteropServices.COMException(eCD.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the code as given. Connection failures and timeouts are reported with the
        /// inactivity text instead of triggering a reconnect.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
                throw new System.Runtime.InteropServices.COMException(eCD.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast runs inside the try, so a non-array pArrPrograma reaches the last catch and is
        /// reported as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] oArrPrograma = (object[])pArrPrograma;
                object[] oDataOUT;
                com.BuscarPathProgramaArreglo(oArrPrograma, pStParams, pStTipUsua, pStCodUsua, out oDataOUT);
                pDataOUT = oDataOUT;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
                throw new System.Runtime.InteropServices.COMException(eCD.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Works like BuscarPathProgramaArreglo: the cast sits inside the try, failures are not
        /// retried, and the service's int result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] oDataIN = (object[])pDataIN;
                return com.GenerarRMT(oDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
                throw new System.Runtime.InteropServices.COMException(eCD.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast and the call share one try, so a bad input and a failed call both surface as a
        /// COMException; nothing is retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] oDataIN = (object[])pDataIN;
                com.AsignaEmpresa(oDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException eCD)
            {
                throw new System.Runtime.InteropServices.COMException(eCD.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a CommunicationException. The input is cast again in the
        /// catch because the first cast's result is not definitely assigned there. The retry's out
        /// values and return code replace those of the failed attempt.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] oDataIN, oDataOUT;
            int ret;
            try
            {
                oDataIN = (object[]) pDataIN;
                ret = com.EjecutarSQL(oDataIN, out oDataOUT, out pStError);
                pDataOUT = oDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                oDataIN = (object[])pDataIN;
                ret = com.EjecutarSQL(oDataIN, out oDataOUT, out pStError);
                pDataOUT = oDataOUT;
                return ret;
            }
            catch (TimeoutException to)
            {
                throw new System.Runtime.InteropServices.COMException(to.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        private void OnChannelFaulted(Object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing if Set_Appserver never ran. Close on a faulted channel throws, so a Faulted
        /// channel is aborted, and any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com == null) return;
            if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
            {
                ((IClientChannel)com).Abort();
            }
            else
                ((IClientChannel)com).Close();
        }
    }
}
