/*
 * Exposes a COM class that forwards the IKNmPaips calls and the Midas IAppServer calls to a
 * session-based WCF service through the one channel held in com. Set_Appserver must run first: it
 * stores host and port and creates the channel. ProgramLogin stores its input so that
 * InicializaServer can later rebuild the channel and log in again with the same data. Each method
 * turns COM-style arguments such as DBNull or plain object into the object[] shapes the contract
 * needs, calls the service, and turns failures into COMException. Some methods retry once after
 * re-initialising on communication or timeout errors, and several others report the idle-timeout
 * Message instead.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Xml.Serialization;

using System.Xml.Schema;
using KactusDiscovery;
using System.Runtime.CompilerServices;
using ServiceReference = KNmPaipsBD.ServiceReference;

namespace KNmPaipsBD
{
    [Guid("EC6D2B8F-EC98-43F0-AA25-CFD64F39DA88")]
    [ProgId("KNmPaipsBD.KNmPaips")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPaips : IKNmPaips, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// The channel every call goes through. It is null until Set_Appserver runs, so a call made
        /// earlier fails inside its try and reaches the caller as a COMException.
        /// </summary>
        ServiceReference.IKNmPaipsWCF com;

        /// <summary>
        /// Does nothing, because the channel is built later by Set_Appserver. A public
        /// parameterless constructor lets COM clients create the class by its ProgId.
        /// </summary>
        public KNmPaips()
        {
        }

        //Inicializa el server
        void InicializaServer()
        {
            // Rebuilds the channel from the saved host and port, then replays the last
            // ProgramLogin input so that the new session is logged in before the caller's retry
            // runs.
            Set_Appserver(g_host, g_port);
            // A result of 1 is treated as failure and its error text is thrown. The 0 that
            // ProgramLogin returns on communication or timeout errors does not throw, so the retry
            // that follows still runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #region IAppServer Miembros

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objRes;

            try
            {
                objRes = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop passes as a Null variant
                // rather than Empty.
                if (objRes == null)
                    return DBNull.Value;
                else
                    return objRes;
            }
            catch (System.ServiceModel.FaultException e)
            {
                // Service faults carry their own text, so only the message is passed on, without
                // the type name.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The session is rebuilt and the call made once more. An exception from
                // InicializaServer or from this second attempt is not caught by the sibling
                // handlers, so it leaves the method unwrapped.
                InicializaServer();
                objRes = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRes == null)
                    return DBNull.Value;
                else
                    return objRes;
            }

            catch (TimeoutException)
            {
                InicializaServer();
                objRes = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objRes == null)
                    return DBNull.Value;
                else
                    return objRes;
            }
            catch (Exception e)
            {
                // The type name is joined to the message with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A Null variant becomes "", which then takes the wrapping branch below, so the
            // service receives { "" }.
            if (Params is System.DBNull)
                Params = "";

            object[] aParams;
            if (Params is object[] && !(Params is System.DBNull))
                aParams = (object[])Params;
            else
            {
                // A single value is wrapped. For example, Params = 5 gives aParams = { 5 }, and
                // null gives { null }.
                aParams = new object[1];
                aParams[0] = Params;
            }

            try
            {
                // aParams goes by ref, but whatever the service writes back into it is not handed
                // to the caller; Params is reset to "" instead.
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return res;
            }

            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Both communication and timeout errors lead to a retry on a rebuilt session,
                // using the same aParams.
                InicializaServer();

                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] aData;
            // Data must be DBNull, null or an object[]. The cast runs before the try, so any other
            // type raises InvalidCastException straight to the caller.
            if (!(Data is System.DBNull))
                aData = (object[])Data;
            else
            {
                aData = new object[1];
                aData[0] = "";
            }



            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException e)
            {
                // Timeouts are not retried here. The message is the type name followed by the
                // idle-timeout Message, not the exception's own text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Uses the same handling as AS_DataRequest: one retry after a communication error, and the
        /// idle-timeout text on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                // OwnerData goes by ref through the channel, so values the service returns in it
                // reach the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                // Row is passed on as it is, without the DBNull conversion that AS_DataRequest
                // applies to Data.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Nothing is retried. Communication errors surface with their own message, and timeouts
        /// with the idle-timeout Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        #endregion


        //Metodos
        #region IKNmPaips Members
        object g_data_in;
        /// <summary>
        /// Receives the output of the login replayed by InicializaServer and is not handed to any
        /// caller.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when
        /// InicializaServer throws.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver together with g_port, so that InicializaServer can rebuild the
        /// channel to the same endpoint.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Spanish user-facing text saying the inactivity time was exceeded and asking the user to
        /// log in again. It is appended after the exception type name for communication and timeout
        /// failures.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so InicializaServer replays it even when
                // this login fails.
                g_data_in = p_data_in;
                // The cast sits inside the try, so an input that is not an array reaches the
                // caller as a COMException.
                object[] aux = (object[])p_data_in;
                object[] aux2;
                int res = com.ProgramLogin(aux, out aux2, out p_txtError);
                p_data_out = aux2;
                return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout errors do not throw. The caller gets a result of 0,
                // the exception text in p_txtError, and a boxed integer 0 in p_data_out instead of
                // an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] aux;
            // A Null variant is sent as { "" }. Any other input must be an object[], and because
            // the cast runs outside the try, a wrong type raises InvalidCastException unwrapped.
            if (pDataIN is System.DBNull)
            {
                aux = new object[1];
                aux[0] = "";
            }
            else
                aux = (object[])pDataIN;


            try
            {
                object[] aux2;
                int res = com.Generic(aux, out aux2);
                pDataOUT = aux2;
                return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Neither communication nor timeout errors are retried, and both report the
                // idle-timeout Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From here on, messages put two spaces between the type name and the text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {


            try
            {
                // The program code is forwarded unchanged; only failures are translated.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {


            try
            {
                // The cast sits inside the try, so an input that is not an array is reported as a
                // COMException.
                object[] aux = (object[])pArrPrograma;
                object[] aux2;
                com.BuscarPathProgramaArreglo(aux, pStParams, pStTipUsua, pStCodUsua, out aux2);
                pDataOUT = aux2;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {


            try
            {
                object[] aux = (object[])pDataIN;

                // The service's integer is returned unchanged. No error leads to a retry.
                return com.GenerarRMT(aux);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                object[] aux = (object[])pDataIN;
                // Sends the array and returns nothing. Errors are reported but not retried.
                com.AsignaEmpresa(aux);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            try
            {
                // The cast sits inside the try, so a wrong input type ends in the catch-all
                // COMException rather than a retry.
                object[] aux = (object[])pDataIN;
                object[] aux2;
                int res = com.EjecutarSQL(aux, out aux2, out pStError);
                pDataOUT = aux2;
                return res;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // After re-initialising, the input is cast again and the call repeated once.
                // pDataOUT and pStError then come from this second call.
                InicializaServer();
                object[] aux = (object[])pDataIN;
                object[] aux2;
                int res = com.EjecutarSQL(aux, out aux2, out pStError);
                pDataOUT = aux2;
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] aux = (object[])pDataIN;
                object[] aux2;
                int res = com.EjecutarSQL(aux, out aux2, out pStError);
                pDataOUT = aux2;
                return res;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region IKNmPaips Members

        /// <summary>
        /// Saves the endpoint values so InicializaServer can rebuild the channel, and aborts the
        /// old channel, which may be faulted, before a new one takes its place.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort drops a faulted channel without raising the exception that Close could.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the wrapper's Channel is kept. It must also implement IClientChannel, as the
            // casts in Set_Appserver and Dispose assume.
            com = new ServiceWrapper<ServiceReference.IKNmPaipsWCF>(host, port).Channel;
        }

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Calling Close on a faulted WCF channel throws, so a channel in that state is
                // aborted instead. The field keeps its reference afterwards.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion
    }
}
