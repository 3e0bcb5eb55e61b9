// Stand-in for the application server, which is a whole host program of its own and can't be had
// here: a plain console program, run with mono, that serves IKNmFaPGeWCF over net.tcp so that the
// bridge's code runs. Mono's formatter loses the operations' known types and turns faults into
// dropped replies, so the host serves the raw messages and reads and writes their parts itself.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using System.Xml;
    using KNmFaPGeBD.ServiceReference;

    /// <summary>
    /// The one message-level operation that receives every call of <see cref="IKNmFaPGeWCF"/>.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IMensajes
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Call(Message request);
    }

    /// <summary>
    /// Reads each request by the parameters of its <see cref="IKNmFaPGeWCF"/> operation, invokes the
    /// session's <see cref="Servidor"/> and writes the answer as the client's contract expects it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Despachador : IMensajes
    {
        private static readonly string Ns = typeof(IKNmFaPGeWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Type[] Conocidos = new Type[] { typeof(object[]) };
        private readonly Servidor servidor = new Servidor();

        public Message Call(Message request)
        {
            string action = request.Headers.Action;
            string nombre = action.Substring(action.LastIndexOf('/') + 1);
            MethodInfo metodo = typeof(IKNmFaPGeWCF).GetMethod(nombre);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            List<string> recibidos = new List<string>();
            XmlDictionaryReader reader = request.GetReaderAtBodyContents();
            reader.ReadStartElement(nombre, Ns);
            for (int i = 0; i < parametros.Length; i++)
            {
                if (!parametros[i].IsOut)
                {
                    reader.MoveToContent();
                    valores[i] = Serializador(parametros[i], parametros[i].Name).ReadObject(reader);
                    recibidos.Add(parametros[i].Name + "=" + Texto(valores[i]));
                }
            }
            Console.WriteLine("{0} usuario={1} empresa={2} {3}", nombre, this.servidor.Usuario, this.servidor.Empresa, string.Join(" ", recibidos));
            object resultado;
            try
            {
                resultado = metodo.Invoke(this.servidor, valores);
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException)
            {
                return Message.CreateMessage(request.Version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), e.InnerException.Message), null);
            }
            return Message.CreateMessage(request.Version, action + "Response", new Respuesta(metodo, valores, resultado));
        }

        private static DataContractSerializer Serializador(ParameterInfo parametro, string nombre)
        {
            Type tipo = parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
            return new DataContractSerializer(tipo, nombre, Ns, Conocidos);
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
            {
                return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            }
            return valor == null ? "null" : Convert.ToString(valor, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The body of an answer: NameResult when the operation returns a value, then each ref and
        /// out parameter by name.
        /// </summary>
        private class Respuesta : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object[] valores;
            private readonly object resultado;

            public Respuesta(MethodInfo metodo, object[] valores, object resultado) : base(true)
            {
                this.metodo = metodo;
                this.valores = valores;
                this.resultado = resultado;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(this.metodo.Name + "Response", Ns);
                if (this.metodo.ReturnType != typeof(void))
                {
                    Serializador(this.metodo.ReturnParameter, this.metodo.Name + "Result").WriteObject(writer, this.resultado);
                }
                ParameterInfo[] parametros = this.metodo.GetParameters();
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (parametros[i].ParameterType.IsByRef)
                    {
                        Serializador(parametros[i], parametros[i].Name).WriteObject(writer, this.valores[i]);
                    }
                }
                writer.WriteEndElement();
            }
        }
    }

    public static class Program
    {
        /// <summary>
        /// AppServer.exe PORT PROVIDER...: serves net.tcp://localhost:PORT/IKNmFaPGeWCF until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            foreach (string proveedor in args.Skip(1))
            {
                Servidor.Proveedores[proveedor] = new Proveedor();
            }
            string direccion = "net.tcp://localhost:" + args[0] + "/" + typeof(IKNmFaPGeWCF).Name;
            ServiceHost host = new ServiceHost(typeof(Despachador));
            host.AddServiceEndpoint(typeof(IMensajes), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
