/*
 * Drives the KNmFaPGe bridge, through its own methods and through its IAppServer interface,
 * against the server process that ServidorFixture starts, and checks each answer against what
 * Servidor computes from the call. The server refuses every call but ProgramLogin until a session
 * has logged in, so the tests log in first, mostly through Ingresar, and dispose the bridge at the
 * end. KNmFaPGeTests shares one running server among its tests, so rows and commands that one test
 * leaves in a provider stay there for the others. ReconexionTests gets its own fixture, and so its
 * own process and port, because it kills, restarts and pauses that process.
 */
namespace KNmFaPGeBD.Tests
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Midas;
    using Xunit;

    /// <summary>
    /// Each job of the bridge, called as the COM client calls it, against the stand-in server.
    /// </summary>
    public class KNmFaPGeTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;

        /// <summary>
        /// xUnit hands every test of this class the same ServidorFixture instance, created once
        /// before the first of them runs.
        /// </summary>
        public KNmFaPGeTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Creates the bridge, points it at the server and logs in as ana.
        /// </summary>
        internal static KNmFaPGe Ingresar(string puerto)
        {
            KNmFaPGe bridge = new KNmFaPGe();
            bridge.Set_Appserver("localhost", puerto);
            object datos;
            string error;
            // Fails the calling test at once when login does not return 0, so callers can rely on
            // a logged-in session.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return bridge;
        }

        [Fact]
        public void ProgramLoginAcceptsAUserAndRefusesAnEmptyPassword()
        {
            KNmFaPGe bridge = new KNmFaPGe();
            bridge.Set_Appserver("localhost", this.servidor.Puerto);
            object datos;
            string error;
            // The server refuses a login whose user or password is null or empty, answering 1 with
            // its message in pStError; the same bridge can still log in afterwards.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Falta el usuario o la clave", error);
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // A good login is answered with a one-element array holding the user name.
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            bridge.Dispose();
        }

        [Fact]
        public void ServiceFaultsComeBackAsComExceptionWithTheirText()
        {
            KNmFaPGe bridge = new KNmFaPGe();
            bridge.Set_Appserver("localhost", this.servidor.Puerto);
            // No login yet, so the server's session check throws a FaultException; the bridge is
            // expected to turn it into a COMException whose Message is the fault's text,
            // unchanged.
            COMException antes = Assert.Throws<COMException>(() => bridge.AS_GetProviderNames());
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", antes.Message);
            bridge.Dispose();
            bridge = Ingresar(this.servidor.Puerto);
            object ownerData = null;
            // Nada is not one of the providers the fixture names on the command line (Clientes and
            // Pedidos), so the lookup faults even though the session has logged in.
            COMException proveedor = Assert.Throws<COMException>(() => bridge.AS_GetParams("Nada", ref ownerData));
            Assert.Equal("El proveedor Nada no existe", proveedor.Message);
            bridge.Dispose();
        }

        [Fact]
        public void AppliedRowsAreReadBackWithTheParamsReset()
        {
            IAppServer bridge = Ingresar(this.servidor.Puerto);
            object ownerData = null;
            int errores;
            // The server's AS_ApplyUpdates returns null, so this asserts that the bridge hands it
            // back as DBNull.Value; the array's two elements are stored as two separate rows.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Pedidos", new object[] { "uno", 2 }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            int registros;
            // Count -1 asks for every row; with Count 1 the server would send only the first.
            object filas = bridge.AS_GetRecords("Pedidos", -1, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { "uno", 2 }, (object[])filas);
            Assert.Equal(2, registros);
            // The server sends Params back unchanged, yet the bridge is expected to give an empty
            // string here in place of the DBNull.Value passed in.
            Assert.Equal("", parametros);
            ((IDisposable)bridge).Dispose();
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            IAppServer bridge = Ingresar(this.servidor.Puerto);
            // The expected order is the order in which the fixture passes the providers on the
            // command line.
            Assert.Equal(new object[] { "Clientes", "Pedidos" }, (object[])bridge.AS_GetProviderNames());
            object parametros = new object[] { 7 };
            object ownerData = null;
            bridge.AS_Execute("Clientes", "UPDATE CLIENTES SET ACTIVO = 1", ref parametros, ref ownerData);
            // AS_Execute only stores the command text and Params as a pair on the provider, and
            // AS_GetParams returns that pair, so this reads back what was just sent.
            object[] comando = (object[])bridge.AS_GetParams("Clientes", ref ownerData);
            Assert.Equal("UPDATE CLIENTES SET ACTIVO = 1", comando[0]);
            Assert.Equal(new object[] { 7 }, (object[])comando[1]);
            // The server echoes Data, so this asserts that DBNull.Value reaches it as an array
            // holding one empty string.
            Assert.Equal(new object[] { "" }, (object[])bridge.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal(new object[] { "a", 1 }, (object[])bridge.AS_DataRequest("Clientes", new object[] { "a", 1 }));
            Assert.Equal("fila", bridge.AS_RowRequest("Clientes", "fila", 1, ref ownerData));
            ((IDisposable)bridge).Dispose();
        }

        [Fact]
        public void ApplicationCallsReachTheServer()
        {
            KNmFaPGe bridge = Ingresar(this.servidor.Puerto);
            object salida;
            // Generic echoes its input and returns its length, 2 here; EjecutarSQL runs the same
            // code, so it returns 1 for its one-element array, with an empty error.
            Assert.Equal(2, bridge.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, (object[])salida);
            string error;
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
            Assert.Equal("", error);
            // The server appends the three strings to the program array, giving four elements.
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001" }, "p", "A", "ana", out salida);
            Assert.Equal(new object[] { "NM001", "p", "A", "ana" }, (object[])salida);
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
            // The server answers with its own clock; both processes run on this machine, so a
            // minute either way is room enough.
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            bridge.AsignaEmpresa(new object[] { "E01" });
            bridge.ActualizarSalidas("NM001");
            // ActualizarSalidas returns nothing, so the test waits for the line the server prints
            // for each call before invoking it, which shows the user from the login and the
            // company that AsignaEmpresa set.
            this.servidor.EsperarLinea("ActualizarSalidas usuario=ana empresa=E01 pStCodProg=NM001");
            bridge.Dispose();
        }

        [Fact]
        public void ANonArrayArgumentIsReportedAsInvalidCast()
        {
            KNmFaPGe bridge = Ingresar(this.servidor.Puerto);
            // The server's GenerarRMT takes an array; a string is expected to come back as a
            // COMException whose message begins with the .NET exception's type name.
            COMException error = Assert.Throws<COMException>(() => bridge.GenerarRMT("x"));
            Assert.StartsWith("System.InvalidCastException", error.Message);
            bridge.Dispose();
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmFaPGe bridge = Ingresar(this.servidor.Puerto);
            bridge.Dispose();
            object salida;
            // After Dispose the bridge is expected to report the closed channel as a COMException
            // naming ObjectDisposedException rather than open a new one.
            COMException error = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out salida));
            Assert.StartsWith("System.ObjectDisposedException", error.Message);
        }

        [Fact]
        public void WithTheServerDownLoginReturnsZeroAndCallsReportInactivity()
        {
            // PuertoLibre releases the port it found, so nothing listens there unless another
            // process takes it in the meantime.
            string puerto = ServidorFixture.PuertoLibre();
            KNmFaPGe bridge = new KNmFaPGe();
            bridge.Set_Appserver("localhost", puerto);
            object datos;
            string error;
            // With no server, login is still expected to return 0, with datos set to the number 0
            // and the port named in the error text; the failure shows only on the next call, as
            // the inactivity message.
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.Contains(puerto, error);
            COMException excepcion = Assert.Throws<COMException>(() => bridge.Generic(new object[] { 1 }, out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", excepcion.Message);
            bridge.Dispose();
        }
    }

    /// <summary>
    /// Stops and restarts its own server, apart from the other tests.
    /// </summary>
    public class ReconexionTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;

        public ReconexionTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ADroppedChannelIsRebuiltWithTheLoginReplayed()
        {
            KNmFaPGe bridge = KNmFaPGeTests.Ingresar(this.servidor.Puerto);
            this.servidor.Detener();
            this.servidor.Iniciar();
            object parametros = DBNull.Value;
            object ownerData = null;
            int registros;
            // Killing and restarting the process drops the session and its login on the server,
            // which answers AS_GetRecords only for a logged-in session, so this empty array shows
            // that the bridge built a new channel and logged in again as ana; Clientes has no rows
            // in the new process.
            Assert.Equal(new object[0], (object[])bridge.AS_GetRecords("Clientes", -1, out registros, 0, null, ref parametros, ref ownerData));
            this.servidor.Detener();
            this.servidor.Iniciar();
            object salida;
            string error;
            // A second restart checks that the rebuild works more than once; EjecutarSQL returns
            // the length of its one-element array.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            bridge.Dispose();
        }

        /// <summary>
        /// The paused server still applies a call that timed out once it resumes, so the bridge
        /// must report the timeout, not send the call again. Mono may leave a session opened before
        /// it has tried to answer such a call on the closed connection unanswered; it tells that try
        /// by a "Dropped Connection" line, so each step waits for that line.
        /// </summary>
        [Fact]
        public async Task AnUpdateOrStatementThatTimesOutIsNotSentAgain()
        {
            KNmFaPGe bridge = KNmFaPGeTests.Ingresar(this.servidor.Puerto);
            object ownerData = null;
            int errores;
            Task reanudado = this.Pausar(bridge);
            // One second after sending, while the server is still stopped, the call times out on
            // the bridge's side.
            COMException excepcion = Assert.Throws<COMException>(() => bridge.AS_ApplyUpdates("Pedidos", new object[] { "uno" }, 0, out errores, ref ownerData));
            Assert.StartsWith("System.TimeoutException", excepcion.Message);
            await reanudado;
            this.servidor.EsperarLinea("Dropped Connection");
            object parametros = DBNull.Value;
            int registros;
            // The server applied the timed-out update once it resumed; a single "uno" shows the
            // update was sent once, where a resent call would have added a second row.
            Assert.Equal(new object[] { "uno" }, (object[])bridge.AS_GetRecords("Pedidos", -1, out registros, 0, null, ref parametros, ref ownerData));
            reanudado = this.Pausar(bridge);
            object salida;
            string error;
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "UPDATE PEDIDOS SET ESTADO = 2" }, out salida, out error));
            await reanudado;
            // Lines are counted from the last Iniciar, so the second pause waits for a second
            // Dropped Connection line.
            this.servidor.EsperarLinea("Dropped Connection", 2);
            bridge.Dispose();
        }

        /// <summary>
        /// Makes the bridge's channel time out after one second, and pauses the server for three.
        /// </summary>
        private Task Pausar(KNmFaPGe bridge)
        {
            // Reads the bridge's private channel field by reflection; if that field is renamed,
            // GetField returns null and this line throws. Only this bridge's channel gets the
            // shorter timeout.
            IContextChannel canal = (IContextChannel)typeof(KNmFaPGe).GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            // STOP freezes the server process so the call gets no reply; the returned task
            // completes once CONT has been sent three seconds later, two seconds after the bridge
            // has timed out.
            this.servidor.Senal("STOP");
            return Task.Delay(3000).ContinueWith(tarea => this.servidor.Senal("CONT"));
        }
    }
}
