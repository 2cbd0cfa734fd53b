/*
 * Exercises the KSoLanvimex client against the stub AppServer, which AppServerFixture runs as a
 * separate mono process shared by every test in the class. Tests that need a session go through
 * Conectar. Tests that stop, pause or restart the process leave it running again on the same port
 * before they end, so later tests still find a server. Server faults, timeouts and lost
 * connections are expected to reach the caller as COMException, while a refused login comes back
 * as return code 1 with a message.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoLanvimexBD;
using Xunit;

namespace LanvimexKSoLanvimex.Tests
{
    public class KSoLanvimexTests : IClassFixture<AppServerFixture>
    {
        private readonly AppServerFixture servidor;

        public KSoLanvimexTests(AppServerFixture servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The server rejects most calls until ProgramLogin has stored a user, and it answers 0 to
        /// any non-empty first element.
        /// </summary>
        private KSoLanvimex Conectar()
        {
            var cliente = new KSoLanvimex();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            return cliente;
        }

        // Acorta la espera de respuesta del canal, para que una llamada al servidor pausado agote el tiempo.
        private static void AcortarEspera(KSoLanvimex cliente)
        {
            // Reads the client's private field com by reflection and sets the channel's per-call
            // timeout to one second. This is shorter than the 2000 ms pauses the tests use, so the
            // call gives up while the process is still stopped.
            var canal = typeof(KSoLanvimex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYRechazaUsuarioVacio()
        {
            using var cliente = new KSoLanvimex();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out var datos, out var error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out _, out error));
            Assert.Equal("Usuario o clave no válidos", error);

            cliente.Dispose();
            // With the process stopped, login must fail as code 1 with a non-empty error rather
            // than throw; Iniciar then restarts the server on the same port for the tests that
            // follow.
            servidor.Detener();
            using var sinServidor = new KSoLanvimex();
            sinServidor.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(1, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out _, out error));
            Assert.NotEmpty(error);
            servidor.Iniciar();
        }

        [Fact]
        public void AS_ApplyUpdates_GetRecords_GetProviderNames()
        {
            using var cliente = Conectar();
            // A new provider name on each run keeps the two rows asserted below apart from rows
            // stored by other tests, since the server keeps rows in a table shared by all
            // sessions.
            var proveedor = "prv" + Guid.NewGuid().ToString("N");
            object owner = null;
            // The server returns null here, and the client is expected to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates(proveedor, "uno", 0, out var errores, ref owner));
            Assert.Equal(0, errores);
            cliente.AS_ApplyUpdates(proveedor, new object[] { "dos", 2 }, 0, out _, ref owner);

            object parametros = DBNull.Value;
            // A Count of -1 skips the server's Take, so both stored rows come back in the order
            // they were applied: the string, then the nested array, with cuantos 2.
            var filas = cliente.AS_GetRecords(proveedor, -1, out var cuantos, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { "uno", new object[] { "dos", 2 } }, filas);
            Assert.Equal(2, cuantos);
            Assert.Equal("", parametros);
            Assert.Contains(proveedor, ((string)cliente.AS_GetProviderNames()).Split(','));

            // A second session with the one-second timeout. Pausing the process makes its call
            // expire, and the timeout must arrive as a COMException carrying the inactivity
            // message.
            using (var lento = Conectar())
            {
                AcortarEspera(lento);
                var reanudado = servidor.Pausar(2000);
                var ex = Assert.Throws<COMException>(() => lento.AS_ApplyUpdates(proveedor, "tres", 0, out _, ref owner));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
                reanudado.Wait();
            }
            cliente.Dispose();
            servidor.Reiniciar();
        }

        [Fact]
        public void AS_Execute_GetParams_DataRequest_RowRequest()
        {
            using var cliente = Conectar();
            object parametros = new object[] { "p", 1 }, owner = null;
            cliente.AS_Execute("exec", "UPDATE", ref parametros, ref owner);
            Assert.Equal(new object[] { "p", 1 }, cliente.AS_GetParams("exec", ref owner));
            Assert.Equal(new object[] { "dato" }, cliente.AS_DataRequest("exec", new object[] { "dato" }));
            // DBNull.Value sent as Data is expected to reach the server as an array holding one
            // empty string, which the server echoes back.
            Assert.Equal(new object[] { "" }, cliente.AS_DataRequest("exec", DBNull.Value));
            Assert.Equal("fila", cliente.AS_RowRequest("exec", "fila", 0, ref owner));
        }

        [Fact]
        public void Generic_DevuelveLoEnviadoYConDBNullEnviaVacio()
        {
            using var cliente = Conectar();
            Assert.Equal(0, cliente.Generic(new object[] { "x", 1 }, out var salida));
            Assert.Equal(new object[] { "x", 1 }, salida);
            cliente.Generic(DBNull.Value, out salida);
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            using var cliente = Conectar();
            // The server runs on this machine, so its DateTime.Now must fall within a minute
            // either side of the local clock.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_AsignaEmpresa_LleganAlServidor()
        {
            using var cliente = Conectar();
            cliente.ActualizarSalidas("PROG01");
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            // The server writes these calls to its console, and EsperarLinea polls the captured
            // lines up to 300 times at 50 ms, about 15 seconds.
            Assert.True(servidor.EsperarLinea("ActualizarSalidas PROG01"));
            Assert.True(servidor.EsperarLinea("AsignaEmpresa EMP01"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GenerarRMT()
        {
            using var cliente = Conectar();
            cliente.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "A", "ana", out var rutas);
            // The server appends a space and pStParams to each element, so "P1" becomes "P1 -x";
            // GenerarRMT returns the array length, here 3.
            Assert.Equal(new object[] { "P1 -x", "P2 -x" }, rutas);
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElErrorDelServidor()
        {
            using var cliente = Conectar();
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out var salida, out var error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.Equal("Sentencia vacía", error);

            AcortarEspera(cliente);
            var reanudado = servidor.Pausar(2000);
            var ex = Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "UPDATE" }, out _, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            reanudado.Wait();
            servidor.Reiniciar();
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMException()
        {
            using var cliente = new KSoLanvimex();
            cliente.Set_Appserver("localhost", servidor.Puerto);
            // Without ProgramLogin the server throws a FaultException, and the client must surface
            // it as a COMException with the server's message unchanged.
            var ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "x" }, out _));
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void ConexionPerdida_AvisaInactividadOReconectaEIniciaSesion()
        {
            using var cliente = Conectar();
            servidor.Reiniciar();
            // After the restart, the session behind the old channel is gone, so the first call
            // fails with the inactivity message.
            var ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            object parametros = DBNull.Value, owner = null;
            // This call must succeed, which needs the client to connect and log in again, because
            // the new server rejects calls without a session. The restarted process holds no rows,
            // so provider vacio gives an empty array and 0.
            Assert.Equal(new object[0], cliente.AS_GetRecords("vacio", -1, out var cuantos, 0, "", ref parametros, ref owner));
            Assert.Equal(0, cuantos);
        }

        [Fact]
        public void Dispose_CierraLaConexion()
        {
            var cliente = Conectar();
            cliente.Dispose();
            // Once disposed, the client must not reach the server, and the call fails as a
            // COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
