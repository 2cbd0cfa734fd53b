// Plain stand-in for the Kactus AppServer, which this machine lacks: it hosts IAppServerService
// over net.tcp under Mono and answers from the calls' arguments and what earlier calls stored.
// Usage: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KSoLanvimexBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IAppServerService
    {
        private static readonly Dictionary<string, List<object>> Registros = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        private string usuario;
        private string empresa;

        private void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                    Registros[ProviderName] = new List<object>();
                Registros[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas;
            lock (Registros)
            {
                List<object> lista;
                filas = Registros.TryGetValue(ProviderName, out lista) ? lista.ToArray() : new object[0];
            }
            if (Count >= 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (Registros)
                return string.Join(",", Registros.Where(r => r.Value.Count > 0).Select(r => r.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            object parametros;
            lock (Parametros)
                return Parametros.TryGetValue(ProviderName, out parametros) ? parametros : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            lock (Parametros)
                Parametros[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var user = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
            Console.WriteLine("AsignaEmpresa " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = null;
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono only hands an operation's known types to the serializer for async operations.
    public class SerializadorConTiposConocidos : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operacion;

        public SerializadorConTiposConocidos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
        }
    }

    // Mono's fault replies carry no RelatesTo header, so the .NET client would never match them.
    public class ManejadorErrores : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var ex = error.InnerException ?? error;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), ex.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                                         Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var direccion = "net.tcp://localhost:" + args[0] + "/";
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConTiposConocidos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorErrores());
            host.Open();
            Console.WriteLine("AppServer escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
