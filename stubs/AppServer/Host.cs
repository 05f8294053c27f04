// Stand-in for the application server's net.tcp host: .NET Message Framing (duplex session) and
// the binary session encoder on a loopback listener, dispatching each request to a per-session
// AppServerService by its Action.
using System;
using System.Collections.Generic;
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
using Kactus.DataService.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Host
    {
        private const string Ns = "http://kactus";

        private TcpListener listener;
        private SqliteConnection db;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();

        /// <summary>
        /// Port actually listened on, so a start on port 0 can be reached.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Creates the in-memory database from kactus.sql, shared by every session of this server,
        /// and starts accepting connections.
        /// </summary>
        public void Start(int port)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var script = new StreamReader(typeof(Host).Assembly.GetManifestResourceStream("kactus.sql")))
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = script.ReadToEnd();
                cmd.ExecuteNonQuery();
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Goes down as a server does: the listener and every open connection are closed.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(c => c.Close());
            }
            lock (db)
            {
                db.Dispose();
            }
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    cliente.NoDelay = true;
                    lock (conexiones)
                    {
                        conexiones.Add(cliente);
                    }
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// One connection is one session: its own service object and session encoder.
        /// </summary>
        private void Atender(TcpClient cliente)
        {
            var servicio = new AppServerService(db);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory()
                .CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (cliente)
                {
                    NetworkStream stream = cliente.GetStream();
                    int tipo;
                    // Version carries two bytes, Mode and Known Encoding one, Via its size and the
                    // address; Preamble End is answered with Preamble Ack.
                    while ((tipo = Leer(stream)) != 0x0C)
                    {
                        stream.ReadExactly(new byte[tipo == 0x00 ? 2 : tipo == 0x02 ? LeerTamano(stream) : 1]);
                    }
                    stream.WriteByte(0x0B);
                    // Sized Envelope records until the client's End record.
                    while (Leer(stream) == 0x06)
                    {
                        int tamano = LeerTamano(stream);
                        byte[] entrada = buffers.TakeBuffer(tamano);
                        stream.ReadExactly(entrada, 0, tamano);
                        Message pedido = encoder.ReadMessage(new ArraySegment<byte>(entrada, 0, tamano), buffers);
                        ArraySegment<byte> salida = encoder.WriteMessage(Despachar(servicio, pedido), int.MaxValue,
                            buffers);
                        var registro = new MemoryStream();
                        registro.WriteByte(0x06);
                        for (tamano = salida.Count; tamano >= 0x80; tamano >>= 7)
                        {
                            registro.WriteByte((byte)(tamano | 0x80));
                        }
                        registro.WriteByte((byte)tamano);
                        registro.Write(salida.Array, salida.Offset, salida.Count);
                        stream.Write(registro.ToArray());
                        buffers.ReturnBuffer(salida.Array);
                    }
                    stream.WriteByte(0x07);
                }
            }
            catch (Exception)
            {
                // The client went away or the server was stopped: the session ends.
            }
            lock (conexiones)
            {
                conexiones.Remove(cliente);
            }
        }

        private static int Leer(Stream stream)
        {
            int valor = stream.ReadByte();
            if (valor < 0)
            {
                throw new EndOfStreamException();
            }
            return valor;
        }

        /// <summary>
        /// Sizes are 7-bit groups, low bits first, the high bit set while more follow.
        /// </summary>
        private static int LeerTamano(Stream stream)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int valor = Leer(stream);
                tamano |= (valor & 0x7F) << desplazamiento;
                if (valor < 0x80)
                {
                    return tamano;
                }
            }
        }

        /// <summary>
        /// Calls the contract method whose Action the request names, with the parameters read from
        /// its body; a FaultException, or any other failure, goes back as a fault with its text.
        /// </summary>
        private Message Despachar(AppServerService servicio, Message pedido)
        {
            MethodInfo metodo = typeof(IAppServerService).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            var args = new object[parametros.Length];
            Message respuesta;
            try
            {
                using (XmlDictionaryReader lector = pedido.GetReaderAtBodyContents())
                {
                    lector.ReadStartElement(metodo.Name, Ns);
                    foreach (ParameterInfo parametro in parametros.Where(p => !p.IsOut))
                    {
                        args[parametro.Position] = Serializador(parametro.ParameterType, parametro.Name)
                            .ReadObject(lector);
                    }
                }
                if (metodo.Name != nameof(IAppServerService.ProgramLogin) && servicio.Usuario == null)
                {
                    throw new FaultException("Debe iniciar sesión");
                }
                object resultado;
                lock (db)
                {
                    resultado = metodo.Invoke(servicio, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
                respuesta = Message.CreateMessage(pedido.Version,
                    metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new Cuerpo(metodo, resultado, args));
            }
            catch (Exception ex)
            {
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), ex.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        /// <summary>
        /// Each part is named after its parameter in the contract's namespace; object[] is the
        /// contract's known type.
        /// </summary>
        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns,
                new[] { typeof(object[]) });
        }

        /// <summary>
        /// Reply body: {Method}Response holding {Method}Result when not void, then each out and ref
        /// parameter in order.
        /// </summary>
        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] args;

            public Cuerpo(MethodInfo metodo, object resultado, object[] args) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                }
                foreach (ParameterInfo parametro in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializador(parametro.ParameterType, parametro.Name)
                        .WriteObject(escritor, args[parametro.Position]);
                }
                escritor.WriteEndElement();
            }
        }
    }
}
