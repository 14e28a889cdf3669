// Stand-in for the application server: listens on 127.0.0.1, speaks the .NET Message Framing
// protocol of a net.tcp duplex session with the binary session encoding, and dispatches each
// request to one Servicio per connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using Microsoft.Data.Sqlite;
using KNmPaipsBD.ServiceReference;

namespace KNmPaipsBD.AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int puerto = Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8523,
                args.Length > 1 ? args[1] : "appserver.db",
                args.Length > 2 ? int.Parse(args[2]) : 600);
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + puerto + "/KNmPaipsWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Creates the database from datos.sql when the file does not exist, starts listening and
        /// returns the port (0 takes a free one). A connection idle for segundos is closed.
        /// </summary>
        public static int Iniciar(int puerto, string archivo, int segundos)
        {
            string conexion = new SqliteConnectionStringBuilder { DataSource = archivo }.ToString();
            if (!File.Exists(archivo))
            {
                using var db = new SqliteConnection(conexion);
                db.Open();
                using var comando = db.CreateCommand();
                comando.CommandText = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("datos.sql")).ReadToEnd();
                comando.ExecuteNonQuery();
            }
            var servidor = new TcpListener(IPAddress.Loopback, puerto);
            servidor.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var cliente = servidor.AcceptTcpClient();
                    new Thread(() => Atender(cliente, conexion, segundos)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)servidor.LocalEndpoint).Port;
        }

        static void Atender(TcpClient cliente, string conexion, int segundos)
        {
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (var servicio = new Servicio(conexion))
                {
                    var flujo = cliente.GetStream();
                    flujo.ReadTimeout = segundos * 1000;
                    var lector = new BinaryReader(flujo);
                    var escritor = new BinaryWriter(flujo);
                    // Preamble: version, mode, via, known encoding, then its end.
                    for (byte registro; (registro = lector.ReadByte()) != 0x0C;)
                    {
                        if (registro == 0x00)
                            lector.ReadBytes(2);
                        else if (registro == 0x02)
                            lector.ReadString();
                        else
                            lector.ReadByte();
                    }
                    escritor.Write((byte)0x0B);
                    // Sized envelopes until the end record.
                    while (lector.ReadByte() == 0x06)
                    {
                        var peticion = encoder.ReadMessage(new ArraySegment<byte>(lector.ReadBytes(lector.Read7BitEncodedInt())), buffers);
                        var respuesta = encoder.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                        escritor.Write((byte)0x06);
                        escritor.Write7BitEncodedInt(respuesta.Count);
                        escritor.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                    }
                    escritor.Write((byte)0x07);
                }
                cliente.Close();
            }
            catch (IOException)
            {
                // The client left, or sent nothing for the inactivity time: the connection is
                // aborted, as a WCF server's receive timeout does.
                cliente.Client.Close(0);
            }
        }

        /// <summary>
        /// Finds the contract operation by the request's Action, reads its in and ref parameters,
        /// calls it on the session's Servicio and writes the reply, or a fault with the message of
        /// any exception.
        /// </summary>
        static Message Despachar(Servicio servicio, Message peticion)
        {
            var ns = typeof(IKNmPaipsWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
            // An Action that matches no operation makes Single throw here, outside the try, so no
            // fault is written back; WCF instead answers such a message with an ActionNotSupported
            // fault.
            var operacion = typeof(IKNmPaipsWCF).GetMethods().Single(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            var parametros = operacion.GetParameters();
            var valores = new object[parametros.Length];
            Message respuesta;
            try
            {
                var cuerpo = peticion.GetReaderAtBodyContents();
                cuerpo.ReadStartElement(operacion.Name, ns);
                foreach (var p in parametros.Where(p => !p.IsOut))
                    valores[p.Position] = Serializador(p.ParameterType, p.Name, ns).ReadObject(cuerpo);
                servicio.Comprobar(operacion.Name);
                object resultado;
                try
                {
                    resultado = operacion.Invoke(servicio, valores);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                respuesta = Message.CreateMessage(peticion.Version, operacion.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(operacion.Name + "Response", ns);
                    if (operacion.ReturnType != typeof(void))
                        Serializador(operacion.ReturnType, operacion.Name + "Result", ns).WriteObject(escritor, resultado);
                    foreach (var p in parametros.Where(p => p.ParameterType.IsByRef))
                        Serializador(p.ParameterType, p.Name, ns).WriteObject(escritor, valores[p.Position]);
                    escritor.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                // This stub puts the exception's own message into the fault for every exception,
                // and the session stays open; a WCF service with default settings sends only a
                // generic internal-error text for an exception that is not a FaultException, and
                // it faults the session channel.
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Receiver"), e.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre, string ns)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, ns, new[] { typeof(object[]) });
        }

        class Cuerpo : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }
    }
}
