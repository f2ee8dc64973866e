/*
 * Tests run the KNmNccla client against the stub Kactus server, which one ServidorKactus fixture
 * runs as a mono process for the whole class. Each test gets its own client from Conectar, which
 * points it at the fixture's loopback port and logs in as juan unless asked not to. Server errors,
 * timeouts and calls on a disposed client all reach the test as COMException. AgotarTiempo and the
 * restart test change the shared process, and each leaves it answering again before it ends.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmNcclaBD.Tests
{
    public class KNmNcclaTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;

        public KNmNcclaTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        private KNmNccla Conectar(bool iniciarSesion = true)
        {
            // El servidor de stubs/ pierde la conexión que llega mientras cierra la sesión anterior.
            Thread.Sleep(200);
            KNmNccla kactus = new KNmNccla();
            kactus.Set_Appserver("127.0.0.1:" + servidor.Puerto, "KNmNcclaWCF");
            Object datos;
            String error;
            if (iniciarSesion)
            {
                Assert.Equal(0, kactus.ProgramLogin(new Object[] { "juan", "secreto" }, out datos, out error));
            }
            return kactus;
        }

        // Con el servidor detenido, la llamada enviada agota el tiempo de espera del canal.
        private void AgotarTiempo(KNmNccla kactus, Action llamada)
        {
            // "com" is a private field of KNmNccla read by reflection and cast to IContextChannel,
            // so its OperationTimeout can be cut to one second and the test need not wait out the
            // binding's longer default.
            IContextChannel canal = (IContextChannel)typeof(KNmNccla).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            // The process is stopped, not killed, so the connection stays open and the call simply
            // gets no answer.
            servidor.Pausar(true);
            try
            {
                // Assert.Throws checks the exact type, so the timeout must surface as COMException
                // and not as a WCF TimeoutException.
                Assert.Throws<COMException>(llamada);
            }
            finally
            {
                // Resuming in finally keeps the process answering for later tests even when the
                // assertion fails.
                servidor.Pausar(false);
            }
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElError()
        {
            using KNmNccla kactus = Conectar(false);
            Object datos;
            String error;
            // An empty key makes the stub return 1 with its message in pStError, and the session
            // stays without a user.
            Assert.Equal(1, kactus.ProgramLogin(new Object[] { "juan", "" }, out datos, out error));
            Assert.Equal("Usuario o clave vacíos", error);
            Assert.Equal(0, kactus.ProgramLogin(new Object[] { "juan", "secreto" }, out datos, out error));
            // On success the stub sends back an array holding only the user name.
            Assert.Equal(new Object[] { "juan" }, (Object[])datos);
        }

        [Fact]
        public void LlamadasMidas_LleganAlProveedor()
        {
            using KNmNccla kactus = Conectar();
            int errores, registros;
            Object owner = null;
            Object parametros = DBNull.Value;
            // The stub returns null from AS_ApplyUpdates, and the test expects the client to hand
            // it on as DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("Empleados", "1;Ana", -1, out errores, ref owner));
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("Empleados", "2;Luis", -1, out errores, ref owner));
            Assert.Equal(0, errores);

            // A Count of -1 takes every record, joined with "\n" in the order they were applied,
            // and a null CommandText is accepted.
            Assert.Equal("1;Ana\n2;Luis", kactus.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(2, registros);
            // The stub leaves Params unchanged, yet the test expects "" back for the DBNull.Value
            // it sent, so Params is reset before the next call.
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // Count 1 keeps only the first record, so RecsOut is 1.
            Assert.Equal("1;Ana", kactus.AS_GetRecords("Empleados", 1, out registros, 0, "", ref parametros, ref owner));
            Assert.Equal(1, registros);

            // Provider names come back joined with commas, hence Contains rather than Equal.
            Assert.Contains("Empleados", (String)kactus.AS_GetProviderNames());
            Assert.Equal("", kactus.AS_DataRequest("Empleados", DBNull.Value));
            // The stub answers AS_GetParams with the provider's record count, 2 after the two
            // updates.
            Assert.Equal(2, kactus.AS_GetParams("Empleados", ref owner));
            // The stub echoes the row it receives.
            Assert.Equal("fila", kactus.AS_RowRequest("Empleados", "fila", 0, ref owner));
            kactus.AS_Execute("Empleados", "SELECT 1", ref parametros, ref owner);
            // AS_Execute overwrites Params with the command text.
            Assert.Equal("SELECT 1", parametros);

            // Agotado el tiempo, el servidor pudo haber aplicado los cambios: no se reenvían.
            AgotarTiempo(kactus, () => kactus.AS_ApplyUpdates("Empleados", "3;Eva", -1, out errores, ref owner));
        }

        [Fact]
        public void LlamadasKactus_RespondenYDisposeCierra()
        {
            // There is no using block here because the test disposes the client itself and then
            // checks a call made after that.
            KNmNccla kactus = Conectar();
            Object sal;
            Assert.Equal(2, kactus.Generic(new Object[] { "a", "b" }, out sal));
            Assert.Equal(new Object[] { "a", "b" }, (Object[])sal);
            // The window allows a minute either way, since the stub reports its own clock on the
            // same machine.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            kactus.BuscarPathProgramaArreglo(new Object[] { "nomina" }, "", "A", "juan", out sal);
            // The stub appends ".exe" to each program name.
            Assert.Equal(new Object[] { "nomina.exe" }, (Object[])sal);
            // GenerarRMT returns the number of items sent, 3 here.
            Assert.Equal(3, kactus.GenerarRMT(new Object[] { 1, 2, 3 }));
            kactus.AsignaEmpresa(new Object[] { "01" });
            kactus.ActualizarSalidas("NM001");

            kactus.Dispose();
            // A call after Dispose fails as a COMException.
            Assert.Throws<COMException>(() => kactus.Generic(new Object[] { "a" }, out sal));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLaSentenciaOElError()
        {
            using KNmNccla kactus = Conectar();
            Object sal;
            String error;
            Assert.Equal(0, kactus.EjecutarSQL(new Object[] { "SELECT 1" }, out sal, out error));
            Assert.Equal(new Object[] { "SELECT 1" }, (Object[])sal);
            // An empty statement gives 1 and the stub's message, not an exception.
            Assert.Equal(1, kactus.EjecutarSQL(new Object[] { "" }, out sal, out error));
            Assert.Equal("Sentencia vacía", error);
            AgotarTiempo(kactus, () => kactus.EjecutarSQL(new Object[] { "UPDATE Empleados" }, out sal, out error));
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMException()
        {
            using KNmNccla kactus = Conectar(false);
            // Without a login the stub throws a FaultException, and the test expects its text as
            // the COMException message.
            COMException e = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", e.Message);
        }

        [Fact]
        public void SesionCaida_SeReconectaConElMismoLogin()
        {
            using KNmNccla kactus = Conectar();
            Object sal;
            String error;
            int registros;
            Object owner = null;
            Object parametros = DBNull.Value;

            // Reiniciar kills the process and starts a new one on the same port, so the client's
            // session and every stored record are gone.
            servidor.Reiniciar();
            COMException e = Assert.Throws<COMException>(() => kactus.Generic(new Object[] { "a" }, out sal));
            // The first call after the restart fails with this message.
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            // The next call succeeds: the stub throws "Sesión no iniciada" to a session without a
            // login, so getting "" shows a new session that logged in again, with no records in
            // the new process.
            Assert.Equal("", kactus.AS_GetRecords("Empleados", -1, out registros, 0, "", ref parametros, ref owner));

            servidor.Reiniciar();
            // After a second restart the test expects the very first call to succeed.
            Assert.Equal(0, kactus.EjecutarSQL(new Object[] { "SELECT 1" }, out sal, out error));
        }
    }
}
