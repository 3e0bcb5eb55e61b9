/*
 * Exposes a session-based WCF service to COM: each public method forwards to an IKNmFaPGeWCF
 * channel and turns WCF faults, timeouts and other exceptions into COMException. Set_Appserver
 * must run first, as it builds the channel and keeps its two endpoint values; ProgramLogin keeps
 * its input so InicializaServer can rebuild the channel and log in again. The AS_ methods except
 * AS_Execute, and EjecutarSQL, take that path to repeat a call once after a
 * CommunicationException; the others report the failure. Several methods turn DBNull or boxed COM
 * values into object arrays before sending, and Dispose releases the channel.
 */
namespace KNmFaPGeBD
{
    using System;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using Midas;
    using KNmFaPGeBD.ServiceReference;

    /// <summary>
    /// AutoDual gives COM clients a dual class interface over the public members, and the ProgId
    /// lets them create the object by name; the Guid fixes the class identity clients register
    /// against.
    /// </summary>
    [Guid("184FA12A-FD28-4B6F-9BF4-937C070E9A6A"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmFaPGeBD.KNmFaPGe")]
    public class KNmFaPGe : IAppServerBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a forwarding call made earlier fails with a
        /// NullReferenceException, which the general handlers wrap in a COMException.
        /// </summary>
        private IKNmFaPGeWCF channel = null;
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer after a reconnect; the
        /// two fields below receive that replay's outputs.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, kept so InicializaServer can build an
        /// identical channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to the exception type name when a timeout, and in some methods a communication
        /// failure, is reported; the text tells the user the inactivity time was exceeded and to
        /// log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// On a dropped channel, reconnects and applies the same delta once more. A timeout is
        /// reported instead, as the server may have applied the delta already.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // rather than Empty.
                return ((result == null) ? DBNull.Value : result);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // ahead of the reconnecting one; a fault means the server answered, and only its
                // message is passed on.
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and logs in again before repeating the call; the repeated call sits
                // outside the try, so an exception it throws reaches the caller unwrapped.
                this.InicializaServer();
                object result = this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ((result == null) ? DBNull.Value : result);
            }
            catch (System.TimeoutException exception)
            {
                // The type name and message are joined with no separator, e.g.
                // "System.TimeoutException" followed directly by the Message text.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataArray = null;
            try
            {
                // DBNull is replaced by a one-element array holding an empty string, so the
                // service always gets an array; any other non-array value fails the cast and ends
                // in the general handler.
                if (!(Data is DBNull))
                {
                    dataArray = (object[])Data;
                }
                else
                {
                    dataArray = new object[] { "" };
                }
                // ProviderName and the array go through unchanged, and the service's result is
                // returned as it comes.
                return this.channel.AS_DataRequest(ProviderName, dataArray);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // dataArray was set before the first call, so the retry sends the same converted
                // array.
                return this.channel.AS_DataRequest(ProviderName, dataArray);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                // Any other exception, such as an invalid cast of an argument, surfaces as a
                // COMException prefixed with its type name.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AS_ methods, this one never reconnects: a
                // CommunicationException is reported with its own message, and retrying or logging
                // in again is left to the caller.
                this.channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // OwnerData is passed by reference again, so the value the retry leaves is what
                // the caller receives.
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // The provider list comes back as a single object and is handed to COM without
                // conversion.
                return this.channel.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-repeat path as AS_ApplyUpdates; the provider list is fetched
                // again over the new session.
                this.InicializaServer();
                return this.channel.AS_GetProviderNames();
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // CommandText and Params are normalized before the try, so a retry below reuses the
            // same values; null text becomes an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params is shaped into an array: DBNull becomes {""}, an existing object[] is sent as
            // is, and any other value is wrapped, e.g. 5 becomes {5}. The same array is reused if
            // the call is repeated.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] paramsArray;
            if (Params is object[])
            {
                paramsArray = (object[])Params;
            }
            else
            {
                paramsArray = new object[] { Params };
            }
            try
            {
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                // Params is reset to an empty string after a successful call. The values the
                // service returns by ref in paramsArray are not passed back to the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other methods, a timeout here is also treated as a lost session: the
                // channel is rebuilt and the fetch repeated instead of reporting the inactivity
                // message.
                this.InicializaServer();
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The row request is repeated once over the rebuilt session, with the same Row and
                // OwnerData.
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        #region implementacion de la interface
        /// <summary>
        /// Aborts the broken channel and rebuilds it with the last endpoint values, then replays the
        /// last login input.
        /// The contract requires a session, so a new channel has no login state until ProgramLogin
        /// runs again. A login result of 1 is raised as a COMException carrying the server's error
        /// text.
        /// </summary>
        private void InicializaServer()
        {
            ((System.ServiceModel.IClientChannel)this.channel).Abort();
            // Rebuilds the channel from the stored endpoint values, which also replaces the
            // channel the caller's retry will use.
            this.Set_Appserver(this.g_valueA, this.g_valueB);
            // ProgramLogin returns 0 when its own call fails on communication or timeout, so only
            // a result of 1 from the server stops the caller's retry here.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any service method, and again to point the object at different
        /// endpoint values.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // The channel comes from ServiceWrapper built with the two values; only this method
            // assigns it, and InicializaServer aborts the old one before calling here.
            this.channel = new ServiceWrapper<IKNmFaPGeWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // No reconnect is tried here: communication failures and timeouts are both
                // reported with the inactivity message, joined to the type name by two spaces.
                return this.channel.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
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
                // Same error mapping as BuscarFechaServidor; a lost session is not rebuilt, so the
                // caller sees the inactivity message.
                this.channel.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                // pArrPrograma must hold an object[]; any other value fails the cast and is
                // reported by the general handler. The returned array is handed back boxed as
                // object for COM.
                this.channel.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            try
            {
                object[] dataIn;
                // DBNull becomes a one-element array with an empty string, as in AS_DataRequest;
                // there is no reconnect in this method.
                if (pDataIN is DBNull)
                {
                    dataIn = new object[] { "" };
                }
                else
                {
                    dataIn = (object[])pDataIN;
                }
                object[] dataOut;
                int result = this.channel.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // Here the type name and Message are joined without the two-space separator used
                // by neighbouring methods.
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The call's int result is returned unchanged; pDataIN must hold an object[] or
                // the cast fails into the general handler.
                return this.channel.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast and error mapping as GenerarRMT; nothing is returned, so only an
                // exception signals failure.
                this.channel.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                // pStError is filled directly by the service call, and the result array is boxed
                // back into pDataOUT.
                int result = this.channel.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and logs in again, then repeats the statement once with the same
                // input; a failure of the repeat propagates unwrapped.
                this.InicializaServer();
                object[] dataOut;
                int result = this.channel.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (System.TimeoutException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a rejected or failed login is what
                // InicializaServer replays later.
                this.g_data_in = p_data_in;
                object[] dataOut;
                int result = this.channel.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException exception)
            {
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
            catch (System.ServiceModel.CommunicationException exception)
            {
                // Communication failures and timeouts do not throw: the caller gets 0, the message
                // in p_txtError and a boxed 0 rather than an array in p_data_out.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (System.TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                // Other exceptions lose their type name here, unlike the general handlers of the
                // other methods.
                throw new System.Runtime.InteropServices.COMException(exception.Message);
            }
        }

        public void Dispose()
        {
            // Nothing to release when Set_Appserver never ran.
            if (this.channel != null)
            {
                // A faulted WCF channel cannot be closed gracefully, as Close would throw, so it
                // is aborted instead.
                if (((System.ServiceModel.IClientChannel)this.channel).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.channel).Abort();
                    return;
                }
                ((System.ServiceModel.IClientChannel)this.channel).Close();
            }
        }
        #endregion
    }
}
