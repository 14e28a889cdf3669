using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KNmPaipsBD.Tests
{
    /// <summary>
    /// Drives every job through KNmPaips as a client program would, against the stand-in
    /// application server started on a free port with a fresh database.
    /// </summary>
    public class KNmPaipsTests
    {
        /// <summary>
        /// Seconds of idleness after which the server drops a connection; Esperar derives its wait
        /// from this value, so the two must stay tied.
        /// </summary>
        const int Inactividad = 2;

        static KNmPaips Crear()
        {
            // A GUID-named file never exists yet, so Iniciar builds a new database from datos.sql
            // and no test sees another test's rows.
            string archivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var paips = new KNmPaips();
            // Port 0 lets the listener take a free port; Iniciar returns the real one, which is
            // passed as text.
            paips.Set_Appserver("localhost", AppServer.Program.Iniciar(0, archivo, Inactividad).ToString());
            return paips;
        }

        static KNmPaips Conectar()
        {
            var paips = Crear();
            // Every test built on Conectar starts from a logged-in session, so Comprobar lets its
            // calls through.
            Assert.Equal(0, paips.ProgramLogin(new object[] { "admin", "admin123" }, out _, out _));
            return paips;
        }

        static void Esperar()
        {
            // (2 + 1) * 1000 = 3000 ms, one second past the server's read timeout, so the
            // connection is gone before the next call.
            Thread.Sleep((Inactividad + 1) * 1000);
        }

        static object[] Filas(KNmPaips paips, string sql)
        {
            // Servicio.EjecutarSQL returns -1 only when SQLite throws; otherwise it returns a row
            // count or the number of rows affected, both 0 or more.
            Assert.True(paips.EjecutarSQL(new object[] { sql }, out object filas, out _) >= 0);
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_AceptaElParCorrectoYRechazaUnaClaveErrada()
        {
            var paips = Crear();
            Assert.Equal(0, paips.ProgramLogin(new object[] { "admin", "admin123" }, out object datos, out string error));
            // Servicio puts the user name alone into pDataOUT on success.
            Assert.Equal(new object[] { "admin" }, datos);
            Assert.Equal("", error);
            Assert.Equal(1, paips.ProgramLogin(new object[] { "admin", "otra" }, out _, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void Generic_DevuelveLosItemsYSuCuenta()
        {
            var paips = Conectar();
            Assert.Equal(2, paips.Generic(new object[] { "a", 5 }, out object salida));
            Assert.Equal(new object[] { "a", 5 }, salida);
            // The test expects a DBNull argument to reach Generic as a one-item array holding an
            // empty string, which Generic echoes back with a count of 1.
            Assert.Equal(1, paips.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaHoraDelServidor()
        {
            // Client and server run on the same machine and clock, so a five-second window either
            // side is enough.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        }

        [Fact]
        public void ActualizarSalidas_GuardaProgramaUsuarioYEmpresa()
        {
            var paips = Conectar();
            paips.AsignaEmpresa(new object[] { "EMP01" });
            paips.ActualizarSalidas("NOMINA");
            // The fecha column is left out because it holds the server's DateTime.Now.
            Assert.Equal(new object[] { new object[] { "NOMINA", "admin", "EMP01" } }, Filas(paips, "SELECT programa, usuario, empresa FROM salidas"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLasRutas()
        {
            Conectar().BuscarPathProgramaArreglo(new object[] { "NOMINA", "NADA", "CONTAB" }, "", "", "", out object rutas);
            // An unknown code gives an empty string in its place, so the paths stay in step with
            // the codes that were sent.
            Assert.Equal(new object[] { @"C:\Programas\Nomina.exe", "", @"C:\Programas\Contabilidad.exe" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DaLaCuenta()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaConParametrosYConsulta()
        {
            var paips = Conectar();
            Filas(paips, "CREATE TABLE t (a INTEGER, b TEXT)");
            Assert.Equal(1, paips.EjecutarSQL(new object[] { "INSERT INTO t VALUES ($1, $2)", 7, "siete" }, out _, out _));
            // SQLite hands back INTEGER columns as long, so 7L is expected here and the int 7
            // would not compare equal.
            Assert.Equal(new object[] { new object[] { 7L, "siete" } }, Filas(paips, "SELECT a, b FROM t"));
            // The misspelt keyword raises a SqliteException, which EjecutarSQL turns into -1 along
            // with SQLite's message.
            Assert.Equal(-1, paips.EjecutarSQL(new object[] { "SELEC mal" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetRecords_DaLasFilasDeLaTablaYDelComando()
        {
            var paips = Conectar();
            object parametros = DBNull.Value, dueno = null;
            // A Count of -1 means no row limit in Ejecutar, and a null CommandText reads the whole
            // table named by the provider.
            var filas = (object[])paips.AS_GetRecords("programas", -1, out int cuenta, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, cuenta);
            Assert.Equal(new object[] { "NOMINA", @"C:\Programas\Nomina.exe" }, filas[0]);
            // The test expects a DBNull Params to come back as an empty string.
            Assert.Equal("", parametros);
            parametros = new object[] { "CONTAB" };
            // $1 is bound to CONTAB, so only the NOMINA row of the two seeded rows is left.
            filas = (object[])paips.AS_GetRecords("programas", -1, out cuenta, 0, "SELECT ruta FROM programas WHERE codigo <> $1", ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { @"C:\Programas\Nomina.exe" } }, filas);
            // A Count of 1 stops the reader after one row, so cuenta is 1 even though the table
            // holds 2; an empty CommandText counts as no command, as null does.
            paips.AS_GetRecords("programas", 1, out cuenta, 0, "", ref parametros, ref dueno);
            Assert.Equal(1, cuenta);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYDevuelveLasFilasFallidas()
        {
            var paips = Conectar();
            object dueno = null;
            // Servicio returns null when no row fails, and the test expects the client to receive
            // DBNull.Value.
            Assert.Equal(DBNull.Value, paips.AS_ApplyUpdates("programas", new object[] { new object[] { "VENTAS", "v.exe" } }, 0, out int errores, ref dueno));
            Assert.Equal(0, errores);
            var repetida = new object[] { "NOMINA", "n.exe" };
            // NOMINA is already in the table, so its insert fails and only that row comes back,
            // while COMPRAS goes in.
            Assert.Equal(new object[] { repetida }, paips.AS_ApplyUpdates("programas", new object[] { repetida, new object[] { "COMPRAS", "c.exe" } }, 0, out errores, ref dueno));
            Assert.Equal(1, errores);
            // 2 seeded rows + VENTAS + COMPRAS = 4.
            Assert.Equal(4, Filas(paips, "SELECT * FROM programas").Length);
        }

        [Fact]
        public void AS_GetProviderNames_DaLasTablas()
        {
            // The names come back joined by commas and sorted by the ORDER BY.
            Assert.Equal("programas,salidas,usuarios", Conectar().AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_DaLasColumnas()
        {
            object dueno = null;
            Assert.Equal(new object[] { "codigo", "ruta" }, Conectar().AS_GetParams("programas", ref dueno));
        }

        [Fact]
        public void AS_RowRequest_DaLaFilaDeLaClave()
        {
            var paips = Conectar();
            object dueno = null;
            // The lookup uses the first column, codigo, and takes the first item when Row is an
            // array or Row itself otherwise.
            Assert.Equal(new object[] { "CONTAB", @"C:\Programas\Contabilidad.exe" }, paips.AS_RowRequest("programas", new object[] { "CONTAB" }, 0, ref dueno));
            // No row matches, so FirstOrDefault gives null and the test expects null back.
            Assert.Null(paips.AS_RowRequest("programas", "NADA", 0, ref dueno));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLosDatos()
        {
            Assert.Equal(new object[] { 1, "a" }, Conectar().AS_DataRequest("programas", new object[] { 1, "a" }));
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoConSusParametros()
        {
            var paips = Conectar();
            object parametros = new object[] { "NOMINA" }, dueno = null;
            paips.AS_Execute("programas", "DELETE FROM programas WHERE codigo = $1", ref parametros, ref dueno);
            // Deleting NOMINA leaves one of the two seeded rows.
            Assert.Single(Filas(paips, "SELECT * FROM programas"));
        }

        [Fact]
        public void Dispose_CierraElCanalYAbortaUnoFallido()
        {
            var paips = Conectar();
            paips.Dispose();
            // Once Dispose has run, any call on the same object must throw.
            Assert.Throws<COMException>(() => paips.GenerarRMT(new object[0]));
            paips = Conectar();
            Esperar();
            // The server dropped the idle connection, and GenerarRMT does not retry, so it throws;
            // the Dispose that follows must still complete on that failed channel.
            Assert.Throws<COMException>(() => paips.GenerarRMT(new object[0]));
            paips.Dispose();
        }

        [Fact]
        public void UnaLlamadaAntesDeSetAppserver_NombraNullReferenceException()
        {
            // No Set_Appserver call means no channel, and the test expects the
            // NullReferenceException type name inside the COMException message.
            var e = Assert.Throws<COMException>(() => new KNmPaips().Generic(new object[0], out _));
            Assert.Contains(typeof(NullReferenceException).FullName, e.Message);
        }

        [Fact]
        public void UnFalloDelServidor_VuelveComoCOMExceptionYElCanalSigue()
        {
            var paips = Crear();
            var e = Assert.Throws<COMException>(() => paips.GenerarRMT(new object[0]));
            // Comprobar's FaultException text arrives as the exact COMException message.
            Assert.Equal("Debe ingresar primero con ProgramLogin", e.Message);
            // A FaultException leaves the session usable, so a login on the same channel still
            // succeeds.
            Assert.Equal(0, paips.ProgramLogin(new object[] { "admin", "admin123" }, out _, out _));
        }

        [Fact]
        public void TrasLaInactividad_LasLlamadasConReintentoIngresanDeNuevo()
        {
            var paips = Conectar();
            object parametros = DBNull.Value, dueno = null;
            Esperar();
            // After the idle drop, the test expects AS_GetRecords to log in again with the stored
            // credentials and return both seeded rows.
            Assert.Equal(2, ((object[])paips.AS_GetRecords("programas", -1, out _, 0, "", ref parametros, ref dueno)).Length);
            Esperar();
            // A second idle period shows that the retry works again, here through EjecutarSQL.
            Assert.Equal(new object[] { new object[] { "admin" } }, Filas(paips, "SELECT usuario FROM usuarios"));
        }

        [Fact]
        public void TrasLaInactividad_LasLlamadasSinReintentoFallan()
        {
            var paips = Conectar();
            Esperar();
            string inactividad = "El tiempo de inactividad ha sido superado";
            // Generic and BuscarFechaServidor are expected to fail with the idle message rather
            // than retry.
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => paips.Generic(new object[0], out _)).Message);
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => paips.BuscarFechaServidor()).Message);
            object parametros = null, dueno = null;
            var e = Assert.Throws<COMException>(() => paips.AS_Execute("programas", "DELETE FROM programas", ref parametros, ref dueno));
            // AS_Execute also fails, but with a different message.
            Assert.DoesNotContain(inactividad, e.Message);
            Assert.Equal(0, paips.ProgramLogin(new object[] { "admin", "admin123" }, out object datos, out string error));
            // The test expects the next ProgramLogin to succeed while giving 0 in place of the
            // user array and the AS_Execute failure message as its error.
            Assert.Equal(0, datos);
            Assert.Equal(e.Message, error);
        }

        [Fact]
        public void UnReingresoRechazado_LanzaElErrorDelServidor()
        {
            var paips = Conectar();
            // The password changes on the server while the session is open, so the stored admin123
            // no longer matches.
            Filas(paips, "UPDATE usuarios SET clave = 'nueva'");
            Esperar();
            object parametros = DBNull.Value, dueno = null;
            var e = Assert.Throws<COMException>(() => paips.AS_GetRecords("programas", -1, out _, 0, "", ref parametros, ref dueno));
            // The retried login is rejected, and the retrying call throws with the server's login
            // error text.
            Assert.Equal("Usuario o clave incorrectos", e.Message);
        }
    }
}
