// Stand-in for the Kactus app server, the host program of IKNmNcclaWCF, which can't be had here.
// It hosts the contract with Mono's ServiceHost over net.tcp, one instance per session, and answers
// each call from what it was sent. Start: mono KNmNcclaWCF.exe [port] [service]
// Mono's listener drops a connection that arrives while it is still closing the previous session,
// so a client that opens sessions one after another waits a moment between them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmNcclaBD.ServiceReference;

namespace KNmNcclaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServidorKactus : IKNmNcclaWCF
    {
        private String usuario;
        private Dictionary<String, List<String>> registros = new Dictionary<String, List<String>>();

        private void Entrar(String operacion, params Object[] datos)
        {
            Console.WriteLine(operacion + " " + String.Join(" ", datos));
            if (usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private List<String> Registros(String proveedor)
        {
            if (!registros.ContainsKey(proveedor))
            {
                registros[proveedor] = new List<String>();
            }
            return registros[proveedor];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            String usu = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            String clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            Console.WriteLine("ProgramLogin " + usu);
            if (usu == "" || clave == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = usu;
            pDataOUT = new object[] { usu };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Entrar("AS_ApplyUpdates", ProviderName, Delta);
            Registros(ProviderName).Add(Convert.ToString(Delta));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Entrar("AS_GetRecords", ProviderName, Count);
            List<String> lista = Registros(ProviderName);
            List<String> sal = Count < 0 ? lista : lista.Take(Count).ToList();
            RecsOut = sal.Count;
            return String.Join("\n", sal);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Entrar("AS_DataRequest", ProviderName);
            return String.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Entrar("AS_GetProviderNames");
            return String.Join(",", registros.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Entrar("AS_GetParams", ProviderName);
            return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Entrar("AS_RowRequest", ProviderName, Row);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Entrar("AS_Execute", ProviderName, CommandText);
            Params = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Entrar("Generic", String.Join(",", pDataIN));
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Entrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Entrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Entrar("BuscarPathProgramaArreglo", String.Join(",", pArrPrograma), pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Entrar("GenerarRMT", String.Join(",", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Entrar("AsignaEmpresa", String.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            String sentencia = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Entrar("EjecutarSQL", sentencia);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono's own faults lack RelatesTo, so the .NET client never matches them to its request.
    public class ManejadorErrores : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault mensaje = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, mensaje, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    public static class Program
    {
        public static void Main(String[] args)
        {
            String puerto = args.Length > 0 ? args[0] : "8090";
            String servicio = args.Length > 1 ? args[1] : "KNmNcclaWCF";
            String direccion = "net.tcp://127.0.0.1:" + puerto + "/" + servicio;

            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKNmNcclaWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
            {
                despachador.ErrorHandlers.Add(new ManejadorErrores());
            }
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
