/*
 * Exposes a COM-visible object whose methods forward each call to a WCF service channel (`com`)
 * and turn WCF errors into `COMException`s that COM clients can handle. `Set_Appserver` must run
 * first, because it builds the channel that every other method uses. `ProgramLogin` saves its
 * input so that `InicializaServer` can rebuild the channel from the stored server and service
 * names and log in again. Some methods do this on a `CommunicationException` and then retry the
 * call once: `AS_ApplyUpdates`, `AS_GetRecords`, `AS_DataRequest`, `AS_GetProviderNames`,
 * `AS_GetParams`, `AS_RowRequest` and `EjecutarSQL`. The remaining methods only convert the error.
 * `Dispose` closes or aborts whichever channel is current.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel.Channels;

using KNmNcclaBD.ServiceReference;
using Midas;

namespace KNmNcclaBD
{
    /// <summary>
    /// The fixed GUID is the interface identity that registered COM clients bind to, so changing it
    /// breaks those clients until they are re-registered.
    /// </summary>
    [Guid("DA991B65-1692-4DCA-9CD5-DBE573B559AD")]
    [ComVisibleAttribute(true)]
    public interface IKNmNccla
    {
        void Set_Appserver(String pStServidor, String pStServicio);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// `AutoDual` publishes a class interface usable by both early- and late-bound COM clients, and
    /// the ProgId is the name such clients use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisibleAttribute(true)]
    [Guid("6EBED357-F616-47E0-944C-71F2D5C710CB"), ProgId("KNmNcclaBD.KNmNccla")]
    public class KNmNccla : IKNmNccla, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel proxy for every remote call. It stays null until `Set_Appserver` runs and is
        /// replaced each time `Set_Appserver` or `InicializaServer` runs.
        /// </summary>
        IKNmNcclaWCF com;
        /// <summary>
        /// The login input from the last `ProgramLogin` call, kept so `InicializaServer` can replay
        /// the same login on a new channel. `g_data_out` and `g_Txterror` receive that replayed
        /// login's outputs.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private String g_Txterror;

        /// <summary>
        /// Server and service names recorded by `Set_Appserver`, which `InicializaServer` reuses to
        /// rebuild the channel.
        /// </summary>
        private String g_Servidor;
        private String g_Servicio;

        /// <summary>
        /// User-facing timeout text appended to the exception type name. Several methods also use
        /// it for communication failures.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmNccla()
        {
        }

        /// <summary>
        /// Rebuilds the channel and repeats the login, so the caller's retry runs on a fresh
        /// session. Only a login result of 1 throws here. On a communication or timeout failure
        /// `ProgramLogin` returns 0, so this method returns quietly and the retry follows anyway.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        #region IKNmNccla Members

        /// <summary>
        /// Each call creates a new channel and replaces the reference in `com`. The names are
        /// stored first so a later reconnect targets the same endpoint.
        /// </summary>
        public void Set_Appserver(String pStServidor, String pStServicio)
        {
            g_Servidor = pStServidor;
            g_Servicio = pStServicio;

            com = new ServiceWrapper<IKNmNcclaWCF>(pStServidor, pStServicio).Channel;
        }

        #endregion

        #region IAppServer Members

        /// <summary>
        /// A null result becomes `DBNull.Value` so the COM caller always gets a value.
        /// `FaultException` must be caught before `CommunicationException` because it derives from
        /// it; `TimeoutException` is a separate branch. The retried call sits outside the try, so
        /// if it fails again the WCF exception reaches the caller unconverted.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object sal;
            try
            {
                sal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (sal == null) return System.DBNull.Value;
                else return sal;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                sal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (sal == null) return System.DBNull.Value;
                else return sal;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Prepares the inputs the contract needs: a non-null command text and an `object[]` of
        /// parameters.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // Turns a null command text into an empty string.
                CommandText = "";
            }
            if (Params == DBNull.Value)
            {
                // Replaces a COM null with an empty string, so the wrapping step below produces
                // `{""}` instead of `{DBNull}`.
                Params = "";
            }
            object[] p;

            // Wraps any non-array value in a one-element array. For example, `Params = 5` becomes
            // `p = {5}`, while a caller's `object[]` is passed through unchanged.
            if (!(Params is object[]) || Params == DBNull.Value)
            {
                p = new object[1];
                p[0] = Params;
            }
            else
            {
                p = (object[])Params;
            }

            object sal;
            try
            {
                sal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // The caller gets an empty string back in `Params`, not the parameter array the
                // service may have updated in `p`.
                Params = "";
                return sal;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                sal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return sal;
            }
            catch (System.TimeoutException e)
            {
                InicializaServer();
                sal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return sal;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// `Data` must be `DBNull` or an `object[]`. The cast runs before the try, so any other
        /// type surfaces as an `InvalidCastException` rather than a `COMException`.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;

            if (Data != DBNull.Value)
            {
                p = (object[])Data;
            }
            else
            {
                // A COM null is sent as the one-element array `{""}`.
                p = new object[1];
                p[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as `AS_DataRequest`: a fault becomes a `COMException` with its message, and
        /// a communication failure triggers one reconnect and retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards `OwnerData` by reference, so the caller sees any change the service makes to
        /// it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// `Row` is passed through unchanged. Only a communication failure is retried after
        /// reconnecting.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No reconnect here: a communication failure is reported as a `COMException` carrying only
        /// the WCF message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Returns the service's login result. Communication and timeout failures do not throw;
        /// they return 0 with the error text and `p_data_out` set to 0. `InicializaServer` relies
        /// on this, since it throws only on a result of 1.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so a later reconnect replays it even if this
                // login fails.
                g_data_in = p_data_in;
                Object[] sal;
                // `p_data_in` must be an `object[]`. A wrong type raises `InvalidCastException`
                // inside the try and leaves as a `COMException`.
                Int32 salida = com.ProgramLogin((Object[])p_data_in, out sal, out p_txtError);
                p_data_out = sal;
                return salida;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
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

        /// <summary>
        /// A COM null is sent as `{""}`; anything else must be an `object[]`. That cast happens
        /// before the try, so a wrong type is not converted to a `COMException`.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] p;
            if (pDataIN == DBNull.Value)
            {
                p = new object[1];
                p[0] = "";
            }
            else
            {
                p = (Object[])pDataIN;
            }
            try
            {
                Object[] sal;
                Int32 salida = com.Generic(p, out sal);
                pDataOUT = sal;
                return salida;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Every failure becomes a `COMException` whose type
        /// name and message are separated by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service. Errors are converted the same way as in
        /// `BuscarFechaServidor`, with no retry.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// `pArrPrograma` must be an `object[]`. The cast is inside the try, so a wrong type
        /// becomes a `COMException` naming `InvalidCastException`.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] sal;

                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out sal);
                pDataOUT = sal;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result. The input must be an `object[]`.
        /// </summary>
        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The input must be an `object[]`. Failures are converted without any retry.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result and forwards its output array and error text. Only
        /// a communication failure leads to a reconnect and one retry.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            Object[] p;
            Object[] sal;

            try
            {
                p = (Object[])pDataIN;
                int i = com.EjecutarSQL(p, out sal, out pStError);
                pDataOUT = sal;
                return i;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                p = (Object[])pDataIN;
                int i = com.EjecutarSQL(p, out sal, out pStError);
                pDataOUT = sal;
                return i;
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region IKactusDB Members

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Releases only the current channel. A faulted WCF channel cannot be closed normally
        /// (`Close` would throw), so it is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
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
