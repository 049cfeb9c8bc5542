/*
 * Tests KNmPefie end to end over net.tcp against ServidorKNmPefie, hosted in the same process.
 * Each test instance first finds a free loopback port, hosts the service there through
 * Programa.Hospedar, and then points the client at it with Set_Appserver. The helpers Ingresar,
 * Actualizar and Leer leave their out and ref results in the shared fields, so each assertion
 * reads what the call just before it produced. Service faults are expected to reach the test as
 * COMException carrying the fault text. ReiniciarServidor rehosts on the same port to cut the
 * client's session, and ServidorLento delays the server's console output to force a client
 * timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPefieServer;
using Xunit;

namespace KNmPefieBD.Tests
{
    /// <summary>
    /// Drives KNmPefie as the COM client does, against the stand-in service hosted in-process on a
    /// free loopback port of each test's own.
    /// </summary>
    public class KNmPefieTests : IDisposable
    {
        /// <summary>
        /// Kept for the test's whole life so that ReiniciarServidor can rehost on the port the
        /// client already targets.
        /// </summary>
        readonly int puerto;
        /// <summary>
        /// Not readonly because ReiniciarServidor replaces it.
        /// </summary>
        ServiceHost host;
        readonly KNmPefie kactus = new KNmPefie();
        /// <summary>
        /// Receivers for the out and ref arguments the helpers pass. propietario starts as null and
        /// goes as OwnerData in every provider call.
        /// </summary>
        object salida, propietario;
        string error;
        /// <summary>
        /// errores receives ErrorCount from Actualizar, and registros receives RecsOut from Leer.
        /// </summary>
        int errores, registros;

        public KNmPefieTests()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped again right after its
            // port is read, so that the host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Programa.Hospedar(puerto);
            kactus.Set_Appserver("localhost:" + puerto, "KNmPefie");
        }

        public void Dispose()
        {
            // The client is released before the host. Abort drops the host at once instead of
            // waiting for open sessions to close, as Close would.
            kactus.Dispose();
            host.Abort();
        }

        /// <summary>
        /// The service accepts any non-empty user and password, so passing "" as clave is how a
        /// test gets result 1.
        /// </summary>
        int Ingresar(string clave = "clave")
        {
            return kactus.ProgramLogin(new object[] { "ana", clave }, out salida, out error);
        }

        /// <summary>
        /// MaxErrors is 0, but the service only counts rows with an empty key into errores and
        /// never compares that count with MaxErrors.
        /// </summary>
        object Actualizar(string proveedor, string filas)
        {
            return kactus.AS_ApplyUpdates(proveedor, filas, 0, out errores, ref propietario);
        }

        /// <summary>
        /// Count -1 asks for every matching row. The service filters keys by the prefix taken from
        /// the first Params element, so "" matches all rows.
        /// </summary>
        object Leer(string proveedor, object parametros)
        {
            return kactus.AS_GetRecords(proveedor, -1, out registros, 0, "", ref parametros, ref propietario);
        }

        // The server goes away and comes back on the same port, with none of the old sessions.
        void ReiniciarServidor()
        {
            // The row store is a static field, so rows survive the restart. sesionIniciada lives
            // in the per-session service instance, so the client's login does not.
            host.Abort();
            host = Programa.Hospedar(puerto);
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroConDatosOUnoConError()
        {
            // An empty password gives 1 plus the error text. A valid login gives 0, with the user
            // name echoed back in salida.
            Assert.Equal(1, Ingresar(""));
            Assert.Equal("Usuario o clave inválidos", error);
            Assert.Equal(0, Ingresar());
            Assert.Equal(new object[] { "ana" }, salida);
        }

        [Fact]
        public void Generic_DevuelveResultadoYDBNullLlegaComoVacio()
        {
            Ingresar();
            Assert.Equal(2, kactus.Generic(new object[] { "a", "b" }, out salida));
            Assert.Equal(new object[] { "a", "b" }, salida);
            // The test requires DBNull.Value, passed as pDataIN, to reach the service as a
            // one-element array holding "", so Generic returns 1.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            // Client and server share one clock here, so a one-minute window on either side is
            // enough.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RequiereSesionIniciada()
        {
            // Before login, Registrar throws a FaultException. The test requires the client to
            // turn it into a COMException with the same message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => kactus.ActualizarSalidas("NOM001")).Message);
            Ingresar();
            kactus.ActualizarSalidas("NOM001");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            Ingresar();
            kactus.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", "ana", out salida);
            Assert.Equal(new object[] { "NOM001.exe", "NOM002.exe" }, salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultadoDelServicio()
        {
            Ingresar();
            Assert.Equal(3, kactus.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_UsaLaEmpresaAsignadaYRechazaLaSentenciaVacia()
        {
            Ingresar();
            // The company is stored in the session's service instance, and EjecutarSQL echoes it
            // back together with the statement.
            kactus.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "E01", "SELECT 1" }, salida);
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void Catalogo_ListaElProveedorYCuentaSusFilas()
        {
            Ingresar();
            // The row store is shared by every test in the process, so the provider list is
            // checked with Contains, not Equal. The count of 2 holds as long as no other test
            // writes rows for Cargos.
            Actualizar("Cargos", "C1;Jefe\nC2;Analista");
            Assert.Contains("Cargos", ((string)kactus.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, kactus.AS_GetParams("Cargos", ref propietario));
        }

        [Fact]
        public void Proveedor_EscribeLeeYBorraFilasPorClave()
        {
            Ingresar();
            // The rows go in as E2 then E1. The service does not return a value here, yet the test
            // requires DBNull.Value at the client.
            Assert.Equal(DBNull.Value, Actualizar("Empleados", "E2;Luis\nE1;Ana"));
            Assert.Equal(0, errores);
            // The store's SortedDictionary uses an ordinal comparer, so the rows come back in key
            // order, E1 then E2, joined by "\n".
            Assert.Equal("E1;Ana\nE2;Luis", Leer("Empleados", new object[] { "" }));
            Assert.Equal(2, registros);
            Assert.Equal("E2;Luis", kactus.AS_RowRequest("Empleados", "E2", 0, ref propietario));
            // E9 is not in the store, so the ContainsKey filter drops it and only Ana's row comes
            // back.
            Assert.Equal("E1;Ana", kactus.AS_DataRequest("Empleados", new object[] { "E1", "E9" }));
            object parametros = "";
            // The service treats CommandText as the key of the row to delete.
            kactus.AS_Execute("Empleados", "E1", ref parametros, ref propietario);
            // A key that is not found gives null from the service, and the test requires plain
            // null here, not DBNull.
            Assert.Null(kactus.AS_RowRequest("Empleados", "E1", 0, ref propietario));
        }

        [Fact]
        public void Dispose_CierraElCanalYToleraElServidorCaido()
        {
            Ingresar();
            // After Dispose, calls must fail with a COMException until Set_Appserver is called
            // again. A second Dispose after the host is gone must not throw.
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.GenerarRMT(new object[] { "a" }));
            kactus.Set_Appserver("localhost:" + puerto, "KNmPefie");
            Ingresar();
            host.Abort();
            kactus.Dispose();
        }

        [Fact]
        public void AS_GetRecords_EnvuelveParamsEscalarYLoDevuelveVacio()
        {
            Ingresar();
            Actualizar("Areas", "A1;Ventas\nB1;Compras");
            object parametros = "A";
            // The service reads Params[0], so the scalar "A" has to arrive as an array; it matches
            // A1 but not B1. CommandText may be null. Afterwards, the test requires parametros to
            // have been replaced by "".
            Assert.Equal("A1;Ventas", kactus.AS_GetRecords("Areas", -1, out registros, 0, null, ref parametros, ref propietario));
            Assert.Equal("", parametros);
            // With DBNull as Params, every row of Areas must come back, so the prefix that reaches
            // the service must match all keys.
            Assert.Equal("A1;Ventas\nB1;Compras", Leer("Areas", DBNull.Value));
        }

        [Fact]
        public void FallosDelServicio_LleganComoCOMExceptionConSuTexto()
        {
            Ingresar();
            object parametros = "";
            // No test ever writes rows for NoExiste. Proveedor therefore throws before any other
            // argument is used, which is why DBNull is harmless as Data.
            Action[] llamadas =
            {
                () => Leer("NoExiste", ""),
                () => kactus.AS_DataRequest("NoExiste", DBNull.Value),
                () => kactus.AS_GetParams("NoExiste", ref propietario),
                () => kactus.AS_RowRequest("NoExiste", "x", 0, ref propietario),
                () => kactus.AS_Execute("NoExiste", "x", ref parametros, ref propietario),
            };
            foreach (Action llamada in llamadas)
                Assert.Equal("Proveedor desconocido: NoExiste", Assert.Throws<COMException>(llamada).Message);
        }

        // Stands for a slow server: the stand-in writes each call's name before doing it, and this
        // writer holds up the first line it gets for one second.
        class ServidorLento : StringWriter
        {
            /// <summary>
            /// Set to 1 so that only the first WriteLine on this writer is held up.
            /// Interlocked.Exchange keeps that true even when several threads write at once.
            /// </summary>
            int retenidas = 1;

            public override void WriteLine(string value)
            {
                if (Interlocked.Exchange(ref retenidas, 0) == 1)
                    Thread.Sleep(1000);
                // The line is still written after the delay, so no output is lost.
                base.WriteLine(value);
            }
        }

        [Fact]
        public void ConexionPerdida_ReconectaEIngresaDeNuevo()
        {
            // Each first call after a restart must throw, and the next must succeed. EjecutarSQL
            // needs a session, so that second call only works after the client logs in again. The
            // final Leer must succeed right away and find T1, because the store outlives restarts.
            Ingresar();
            ReiniciarServidor();
            // Under Mono a lost connection shows as a timeout: the call reconnects and reports it.
            Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            ReiniciarServidor();
            Assert.Throws<COMException>(() => Actualizar("Turnos", "T1;Noche"));
            Assert.Equal(DBNull.Value, Actualizar("Turnos", "T1;Noche"));
            ReiniciarServidor();
            Assert.Equal("T1;Noche", Leer("Turnos", "T"));
        }

        [Fact]
        public void TiempoAgotado_NoReenviaLaSentenciaNiLaActualizacion()
        {
            Ingresar();
            TextWriter consola = Console.Out;
            // The client's private field com holds the channel, whose OperationTimeout the test
            // lowers.
            FieldInfo canal = typeof(KNmPefie).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            Action[] llamadas =
            {
                () => kactus.EjecutarSQL(new object[] { "INSERT 1" }, out salida, out error),
                () => Actualizar("Turnos", "T2;Dia"),
            };
            try
            {
                // Each pass gets a new writer, because the first writer's delay has already been
                // used. The field is read anew each pass, so the timeout applies to the channel
                // the client holds just before that call. The test requires the COMException
                // message to start with the timeout's type name.
                foreach (Action llamada in llamadas)
                {
                    // The client waits 300 ms, so the call times out after the server has taken it.
                    Console.SetOut(new ServidorLento());
                    ((IContextChannel)canal.GetValue(kactus)).OperationTimeout = TimeSpan.FromMilliseconds(300);
                    Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(llamada).Message);
                }
            }
            finally
            {
                // Console.Out is process-wide, and the hosted service writes to it too. Without
                // this, later tests would keep writing into a ServidorLento.
                Console.SetOut(consola);
            }
        }

        [Fact]
        public void ConexionPerdida_ProgramLoginDevuelveCeroConElError()
        {
            // After a lost connection, login must still return 0, but with a non-empty error, and
            // salida must be the integer 0 rather than an array.
            Ingresar();
            ReiniciarServidor();
            Assert.Equal(0, Ingresar());
            Assert.NotEmpty(error);
            Assert.Equal(0, salida);
        }

        [Fact]
        public void ConexionPerdida_AS_ExecuteYBuscarFechaServidorNoReconectan()
        {
            // BuscarFechaServidor needs no session on the server, so its exception here can only
            // come from the lost connection. The test requires the client not to reconnect for
            // either call.
            Ingresar();
            ReiniciarServidor();
            object parametros = "";
            Assert.Throws<COMException>(() => kactus.AS_Execute("Cargos", "C9", ref parametros, ref propietario));
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
