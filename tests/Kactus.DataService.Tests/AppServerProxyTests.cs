using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace Kactus.DataService.Tests
{
    /// <summary>
    /// Each test gets its own stand-in server on a free loopback port and a proxy used as the COM
    /// client uses it: Set_Appserver, then ProgramLogin, then the call under test.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// Not readonly: the restart test swaps in a new host, so that Dispose stops the live one.
        /// </summary>
        private AppServer.Host server = new AppServer.Host();
        private readonly AppServerProxy proxy = new AppServerProxy();
        /// <summary>
        /// Shared OwnerData slot for the ref parameters; it starts null.
        /// </summary>
        private object owner;

        public AppServerProxyTests()
        {
            server.Start(0);
            proxy.Set_Appserver("localhost:" + server.Port, "KNmDefSPWCF");
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "kactus" }, out _, out _));
        }

        public void Dispose()
        {
            try
            {
                proxy.Dispose();
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Asserts code 0; row 0 of the result is the column names, so callers index [1] for the
        /// first data row.
        /// </summary>
        private object[] Sql(string sql)
        {
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { sql }, out object filas, out _));
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_GivesUserAndCompany_OrCodeAndTextForWrongClave_OrFailsOnTimeout()
        {
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "nomina", "clave2" }, out object datos,
                out string error));
            // pDataOUT is the matching USUARIOS row, user then company.
            Assert.Equal(new object[] { "nomina", "002" }, datos);
            Assert.Equal("", error);

            Assert.Equal(1, proxy.ProgramLogin(new object[] { "nomina", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            // A server that accepts the connection and never answers makes the login time out.
            var mudo = new TcpListener(IPAddress.Loopback, 0);
            mudo.Start();
            try
            {
                proxy.Set_Appserver("localhost:" + ((IPEndPoint)mudo.LocalEndpoint).Port, "KNmDefSPWCF");
                // Reads the private com field as IClientChannel to cut OperationTimeout to one
                // second, because the listener below is started but never accepts, so no reply
                // ever comes and the test would otherwise wait for the default timeout.
                var canal = (IClientChannel)typeof(AppServerProxy)
                    .GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
                canal.OperationTimeout = TimeSpan.FromSeconds(1);
                Assert.Throws<COMException>(() => proxy.ProgramLogin(new object[] { "admin", "kactus" }, out _,
                    out _));
            }
            finally
            {
                mudo.Stop();
            }
        }

        [Fact]
        public void ReadCalls_ReturnTheProvidersData()
        {
            // Provider names are the table names, sorted by name and joined with commas.
            Assert.Equal("EMPLEADOS,PROGRAMAS,SALIDAS,USUARIOS", proxy.AS_GetProviderNames());
            Assert.Equal(new object[] { "codigo", "nombre", "cargo" }, proxy.AS_GetParams("EMPLEADOS", ref owner));

            object parametros = DBNull.Value;
            var filas = (object[])proxy.AS_GetRecords("EMPLEADOS", 2, out int leidas, 0, null, ref parametros,
                ref owner);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { 1L, "Ana Gómez", "Analista" }, filas[1]);
            Assert.Equal(3, filas.Length);
            Assert.Equal("", parametros);

            // Row 3 is matched against the first column, codigo; the missing cargo stays null.
            Assert.Equal(new object[] { 3L, "Marta Ruiz", null }, proxy.AS_RowRequest("EMPLEADOS", 3, 0, ref owner));
            Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void WriteCalls_ChangeTheProvidersRows()
        {
            object delta = new object[] { new object[] { 4, "Sara Díaz", "Auxiliar" } };
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("EMPLEADOS", delta, 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            // An empty CommandText selects the whole table: 3 seeded rows plus the insert give 4.
            proxy.AS_GetRecords("EMPLEADOS", -1, out int leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(4, leidas);

            parametros = 2;
            proxy.AS_Execute("EMPLEADOS", "DELETE FROM EMPLEADOS WHERE codigo > ?1", ref parametros, ref owner);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void EjecutarSQL_ReturnsRows_OrCodeAndTextForBadSql()
        {
            object[] filas = Sql("SELECT nombre FROM EMPLEADOS ORDER BY codigo");
            Assert.Equal(new object[] { new object[] { "nombre" }, new object[] { "Ana Gómez" },
                new object[] { "Luis Pérez" }, new object[] { "Marta Ruiz" } }, filas);

            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT FROM" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void UtilityCalls_DoTheirWorkOnTheServer()
        {
            // Generic echoes its input and returns its length; DBNull.Value goes out as one empty
            // string, so 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out object eco));
            Assert.Equal(new object[] { "" }, eco);
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            proxy.ActualizarSalidas("NM001");
            // The row carries the logged-in user, admin.
            Assert.Equal(new object[] { "admin", "NM001" }, Sql("SELECT usuario, programa FROM SALIDAS")[1]);
            proxy.AsignaEmpresa(new object[] { "009" });
            Assert.Equal(new object[] { "009" }, Sql("SELECT empresa FROM USUARIOS WHERE usuario = 'admin'")[1]);

            proxy.BuscarPathProgramaArreglo(new object[] { "NM001", "XX" }, "", "", "admin", out object rutas);
            // A code with no PROGRAMAS row yields an empty string.
            Assert.Equal(new object[] { @"C:\Kactus\Nomina\NM001.exe", "" }, rutas);
            Assert.Equal(2, proxy.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void ServerRestart_FailsUtilityCallsAndExecute_ButDataCallsReconnectAndLogInAgain()
        {
            int puerto = server.Port;
            server.Stop();
            server = new AppServer.Host();
            // A new host on the same port has a fresh database and no logged-in session; the old
            // connection was closed by Stop.
            server.Start(puerto);

            // Utility calls on the broken channel throw rather than reconnect.
            var ex = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
            Assert.Contains("por favor ingrese nuevamente", ex.Message);
            object parametros = null;
            Assert.Throws<COMException>(() => proxy.AS_Execute("EMPLEADOS", "DELETE FROM EMPLEADOS", ref parametros,
                ref owner));

            parametros = DBNull.Value;
            // Data calls reconnect and log in again, then read the 3 seeded rows of the fresh
            // database.
            proxy.AS_GetRecords("EMPLEADOS", -1, out int leidas, 0, null, ref parametros, ref owner);
            Assert.Equal(3, leidas);
        }

        [Fact]
        public void Failures_ReachTheCallerAsComExceptions()
        {
            object parametros = DBNull.Value;
            var ex = Assert.Throws<COMException>(() => proxy.AS_GetRecords("NADA", -1, out _, 0, null,
                ref parametros, ref owner));
            // The FaultException text reaches the caller unchanged.
            Assert.Equal("Proveedor desconocido: NADA", ex.Message);

            ex = Assert.Throws<COMException>(() => proxy.AS_DataRequest("EMPLEADOS", 5));
            // A non-array argument fails with InvalidCastException, whose type name leads the COM
            // message.
            Assert.StartsWith("System.InvalidCastException", ex.Message);
            ex = Assert.Throws<COMException>(() => proxy.Generic(5, out _));
            Assert.StartsWith("System.InvalidCastException", ex.Message);
        }

        [Fact]
        public void CallAfterDispose_FailsAsComException()
        {
            proxy.Dispose();
            var ex = Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[] { "a" }));
            Assert.StartsWith("System.ObjectDisposedException", ex.Message);
        }
    }
}
