/*
 * Integration tests that drive KNmModal against the KactusServer process run by ServidorKactus,
 * checking what each call returns and how server faults, a restarted server, a lost reply and
 * disposal reach the caller as COMException. Most tests share the class fixture's single server,
 * and that server keeps applied provider data in a static dictionary, so data one test applies
 * stays visible to the others. The dropped-session test starts its own process so it can restart
 * it, and swaps KNmModal's private com field for RespuestaPerdida.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using KNmModalBD.ServiceReference;
using Xunit;

namespace KNmModalBD.Tests
{
    public class KNmModalTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;

        public KNmModalTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Connects to the given server and logs in with the user and a fixed password, failing the
        /// test unless ProgramLogin returns 0; the server accepts any non-empty first element.
        /// </summary>
        private static KNmModal Ingresar(ServidorKactus servidor, string usuario)
        {
            var modal = servidor.Conectar();
            object dataOut;
            string txtError;
            Assert.Equal(0, modal.ProgramLogin(new object[] {usuario, "clave"}, out dataOut, out txtError));
            return modal;
        }

        [Fact]
        public void ProgramLogin_AnswersTheServersDataOrItsErrorText()
        {
            using (var modal = servidor.Conectar())
            {
                object dataOut;
                string txtError;
                Assert.Equal(0, modal.ProgramLogin(new object[] {"ana", "clave"}, out dataOut, out txtError));
                // On success the server echoes the login data back as pDataOUT.
                Assert.Equal(new object[] {"ana", "clave"}, (object[]) dataOut);
                // An empty user makes the server return 1, a null pDataOUT and its own text, all
                // expected to pass through unchanged.
                Assert.Equal(1, modal.ProgramLogin(new object[] {""}, out dataOut, out txtError));
                Assert.Null(dataOut);
                Assert.Equal("Se requiere el usuario", txtError);

                // Nothing listens on port 1, so the connection failure is expected as return 1
                // with a non-empty text rather than as an exception.
                var sinServidor = new KNmModal();
                sinServidor.Set_Appserver("localhost", "1");
                Assert.Equal(1, sinServidor.ProgramLogin(new object[] {"ana"}, out dataOut, out txtError));
                Assert.NotEmpty(txtError);
                sinServidor.Dispose();
            }
        }

        [Fact]
        public void ProviderData_IsAppliedReadBackAndListed()
        {
            using (var modal = Ingresar(servidor, "ana"))
            {
                int errorCount, recsOut;
                object ownerData = null, parametros = DBNull.Value;
                // The server returns null here; the test expects KNmModal to hand it to the caller
                // as DBNull.Value.
                Assert.Equal(DBNull.Value, modal.AS_ApplyUpdates("Nomina", "42", 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                // Count -1 makes the server's Count >= 0 check false, so nothing is cut and every
                // value stored for Nomina comes back; expecting exactly {"42"} relies on no other
                // test on the shared server applying to Nomina.
                var registros = modal.AS_GetRecords("Nomina", -1, out recsOut, 0, null, ref parametros, ref ownerData);
                Assert.Equal(new object[] {"42"}, (object[]) registros);
                Assert.Equal(1, recsOut);
                // The DBNull parameters sent in are expected back as an empty string.
                Assert.Equal("", parametros);
                Assert.Contains("Nomina", (object[]) modal.AS_GetProviderNames());
            }
        }

        [Fact]
        public void OtherProviderCalls_AreForwarded()
        {
            using (var modal = Ingresar(servidor, "ana"))
            {
                object ownerData = "dueño", parametros = new object[] {"p1", 2};
                Assert.Equal("dueño", modal.AS_GetParams("Cargos", ref ownerData));
                Assert.Equal("fila", modal.AS_RowRequest("Cargos", "fila", 1, ref ownerData));
                // AS_DataRequest echoes what arrived, so a DBNull argument is expected to reach
                // the server as the one-element array {""}.
                Assert.Equal(new object[] {""}, (object[]) modal.AS_DataRequest("Cargos", DBNull.Value));
                modal.AS_Execute("Cargos", "select 1", ref parametros, ref ownerData);
                // The server leaves ref Params untouched, so the same two elements must come back.
                Assert.Equal(new object[] {"p1", 2}, (object[]) parametros);
            }
        }

        [Fact]
        public void KactusCalls_AreForwarded()
        {
            using (var modal = Ingresar(servidor, "ana"))
            {
                object dataOut;
                string txtError;
                // Generic answers pDataIN.Length, so 1 shows the DBNull went out as a one-element
                // array.
                Assert.Equal(1, modal.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] {""}, (object[]) dataOut);
                // The server answers DateTime.Now of its own process, so a one-minute window
                // either side absorbs the call's delay.
                Assert.InRange(modal.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                modal.ActualizarSalidas("NM001");
                modal.BuscarPathProgramaArreglo(new object[] {"NM001"}, "", "U", "ana", out dataOut);
                Assert.Equal(new object[] {"NM001"}, (object[]) dataOut);
                // GenerarRMT answers the array length: 2 for two elements.
                Assert.Equal(2, modal.GenerarRMT(new object[] {"a", "b"}));
                modal.AsignaEmpresa(new object[] {1});
                Assert.Equal(0, modal.EjecutarSQL(new object[] {"select 1"}, out dataOut, out txtError));
                Assert.Equal(new object[] {"select 1"}, (object[]) dataOut);
                Assert.Equal("", txtError);
            }
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            using (var modal = servidor.Conectar())
            {
                // Without ProgramLogin the server's Llamada throws a FaultException; its text is
                // expected inside the COMException's message.
                var ex = Assert.Throws<COMException>(() => modal.AS_GetProviderNames());
                Assert.Contains("llame primero a ProgramLogin", ex.Message);
            }
        }

        [Fact]
        public void DroppedSession_IsOpenedAgainWithTheFirstLogin()
        {
            // A private server, because Reiniciar kills the process, which would drop the shared
            // fixture's logins and stored providers.
            using (var propio = new ServidorKactus())
            using (var modal = Ingresar(propio, "ana"))
            {
                int recsOut, errorCount;
                object ownerData = null, parametros = DBNull.Value, dataOut;
                string txtError;
                // The new process has no login flag and no providers.
                propio.Reiniciar();
                var ex = Assert.Throws<COMException>(() => modal.Generic(new object[] {"a"}, out dataOut));
                // This text does not come from the server, which would say it has no login; it is
                // expected from KNmModal when it finds the session dropped.
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
                // The next call is expected to work once the session is reopened, and to find
                // nothing because the new process holds no providers.
                Assert.Empty((object[]) modal.AS_GetRecords("Nomina", -1, out recsOut, 0, "", ref parametros, ref ownerData));

                // A call that the server ran but whose reply timed out is not sent again.
                var campo = typeof(KNmModal).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
                // The private com field holds the object whose IKNmModalWCF methods are called; it
                // is saved here so it can be restored below.
                var canal = campo.GetValue(modal);
                // Create returns the proxy typed as IKNmModalWCF, so it is cast through object to
                // reach RespuestaPerdida's Canal field.
                var perdida = DispatchProxy.Create<IKNmModalWCF, RespuestaPerdida>();
                ((RespuestaPerdida) (object) perdida).Canal = canal;
                campo.SetValue(modal, perdida);
                // The server stores "42" before the proxy throws TimeoutException, and the timeout
                // is expected to reach the caller inside a COMException.
                ex = Assert.Throws<COMException>(() => modal.AS_ApplyUpdates("Nomina", "42", 0, out errorCount, ref ownerData));
                Assert.Contains("TimeoutException", ex.Message);
                // EjecutarSQL through the same proxy is also expected to raise rather than return.
                Assert.Throws<COMException>(() => modal.EjecutarSQL(new object[] {"update"}, out dataOut, out txtError));
                campo.SetValue(modal, canal);
                // Exactly one "42" shows the timed-out AS_ApplyUpdates reached the server once; a
                // resend would have stored {"42", "42"}.
                Assert.Equal(new object[] {"42"},
                    (object[]) modal.AS_GetRecords("Nomina", -1, out recsOut, 0, "", ref parametros, ref ownerData));

                // The server rejects this empty user; after the next restart the session is
                // reopened with it, so the server's rejection text becomes the whole exception
                // message.
                Assert.Equal(1, modal.ProgramLogin(new object[] {""}, out dataOut, out txtError));
                propio.Reiniciar();
                ex = Assert.Throws<COMException>(() =>
                    modal.AS_GetRecords("Nomina", -1, out recsOut, 0, "", ref parametros, ref ownerData));
                Assert.Equal("Se requiere el usuario", ex.Message);
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannelAndAbortsAFaultedOne()
        {
            var modal = Ingresar(servidor, "ana");
            modal.Dispose();
            object dataOut;
            // After Dispose a call is expected to fail with ObjectDisposedException named in the
            // COMException's message.
            var ex = Assert.Throws<COMException>(() => modal.Generic(new object[] {"a"}, out dataOut));
            Assert.Contains("ObjectDisposedException", ex.Message);

            var sinServidor = new KNmModal();
            sinServidor.Set_Appserver("localhost", "1");
            // The failed call to port 1 leaves the channel faulted; the Dispose that follows must
            // return without throwing, or the test fails.
            Assert.Throws<COMException>(() => sinServidor.Generic(new object[] {"a"}, out dataOut));
            sinServidor.Dispose();
        }
    }

    // Hands each call to the real channel, then loses its reply as a timeout does.
    public class RespuestaPerdida : DispatchProxy
    {
        /// <summary>
        /// Set to the saved channel before the proxy is installed; every call is made on it by
        /// reflection.
        /// </summary>
        public object Canal;

        protected override object Invoke(MethodInfo metodo, object[] argumentos)
        {
            // MethodInfo.Invoke runs the call on the server and writes any out and ref results
            // into argumentos; throwing afterwards throws away the reply while the server keeps
            // the call's effect.
            metodo.Invoke(Canal, argumentos);
            throw new TimeoutException();
        }
    }
}
