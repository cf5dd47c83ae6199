using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBpCapSSBD.Tests
{
    /// <summary>
    /// The calls of KBpCapSS, made as a COM client makes them, against the stand-in server.
    /// </summary>
    public class KBpCapSSTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer server;

        public KBpCapSSTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// A client made with Set_Appserver and logged in as user.
        /// </summary>
        private KBpCapSS Connect(string user = "ana")
        {
            var client = new KBpCapSS();
            client.Set_Appserver("localhost", server.Port);
            object dataOut;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user }, out dataOut, out error));
            return client;
        }

        [Fact]
        public void ProgramLoginHandsBackTheServersCodeDataAndError()
        {
            using (var client = new KBpCapSS())
            {
                client.Set_Appserver("localhost", server.Port);
                object dataOut;
                string error;
                Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out dataOut, out error));
                Assert.Equal("Usuario vacio", error);
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                Assert.Equal("ana", ((object[])dataOut)[0]);
                Assert.Equal("", error);

                // A link failure returns 0 with the message: nothing listens on port 1.
                client.Set_Appserver("localhost", "1");
                // The code is the same as for a successful login, so error is the only sign of the
                // failure.
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
                Assert.NotEmpty(error);
            }
        }

        [Fact]
        public void ServerFaultBecomesComExceptionWithItsText()
        {
            using (var client = new KBpCapSS())
            {
                client.Set_Appserver("localhost", server.Port);
                var exception = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
                Assert.Equal("Sesion sin ingreso: llame a ProgramLogin", exception.Message);
            }
        }

        [Fact]
        public void GetRecordsSendsParamsAsArrayAndClearsThem()
        {
            using (var client = Connect())
            {
                object owner = "owner";
                int recsOut;
                object parameters = DBNull.Value;
                var result = (object[])client.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parameters, ref owner);
                Assert.Equal(new object[] { "", new object[] { "" } }, result);
                // Params comes back as an empty string, not as the array that was sent.
                Assert.Equal("", parameters);

                parameters = 7;
                result = (object[])client.AS_GetRecords("Empleados", -1, out recsOut, 0, "SELECT", ref parameters, ref owner);
                // A single value is wrapped into a one-element array.
                Assert.Equal(new object[] { "SELECT", new object[] { 7 } }, result);

                parameters = new object[] { "a", "b" };
                result = (object[])client.AS_GetRecords("Empleados", -1, out recsOut, 0, "SELECT", ref parameters, ref owner);
                Assert.Equal(new object[] { "a", "b" }, result[1]);
                Assert.Equal(2, recsOut);
                Assert.Equal("", parameters);
                Assert.Equal("owner", owner);
            }
        }

        [Fact]
        public void ApplyUpdatesTurnsNullResultIntoDBNull()
        {
            using (var client = Connect())
            {
                object owner = "owner";
                int errorCount;
                var result = client.AS_ApplyUpdates("Empleados", new object[] { 1, 2, 3 }, 0, out errorCount, ref owner);
                Assert.Same(DBNull.Value, result);
                Assert.Equal(3, errorCount);
                Assert.Equal("owner", owner);
            }
        }

        [Fact]
        public void DataRequestAndGenericSendDBNullAsEmptyString()
        {
            using (var client = Connect())
            {
                Assert.Equal(new object[] { "" }, client.AS_DataRequest("Empleados", DBNull.Value));
                Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Empleados", "no array"));
                object dataOut;
                Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            using (var client = Connect())
            {
                object owner = "owner";
                object parameters = new object[] { 1 };
                Assert.Equal("Cargos", client.AS_GetParams("Cargos", ref owner));
                Assert.Equal(new object[] { 5 }, client.AS_RowRequest("Nomina", new object[] { 5 }, 1, ref owner));
                client.AS_Execute("Empleados", "UPDATE", ref parameters, ref owner);
                // AS_Execute leaves Params as it was sent, unlike AS_GetRecords.
                Assert.Equal(new object[] { 1 }, parameters);
                Assert.Equal("owner", owner);
                Assert.Equal("Cargos,Nomina,Empleados", client.AS_GetProviderNames());
            }
        }

        [Fact]
        public void ServerCallsHandTheirDataThrough()
        {
            using (var client = Connect())
            {
                var data = new object[] { "x", 2 };
                object dataOut;
                string error;
                // Only the date is compared, because the server's DateTime.Now is read at a
                // different moment.
                Assert.Equal(DateTime.Today, client.BuscarFechaServidor().Date);
                client.ActualizarSalidas("P01");
                client.AsignaEmpresa(data);
                client.BuscarPathProgramaArreglo(data, "", "A", "ana", out dataOut);
                Assert.Equal(data, dataOut);
                Assert.Equal(2, client.GenerarRMT(data));
                Assert.Equal(2, client.EjecutarSQL(data, out dataOut, out error));
                Assert.Equal(data, dataOut);
                Assert.Equal(2, client.Procesar(data, out dataOut, out error));
                Assert.Equal(2, client.Progreso(data, out dataOut, out error));
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void DroppedLinkReconnectsLogsInAgainAndRetriesOnce()
        {
            // Each client checks one case after the link drops, so each one gets its own session.
            var sql = Connect();
            var names = Connect();
            var generic = Connect();
            var procesar = Connect();
            var refused = Connect();
            var idle = Connect();
            var apply = Connect();
            var update = Connect();
            object dataOut;
            string error;
            object owner = null;
            int errorCount;
            names.AS_GetParams("Cargos", ref owner);
            refused.ProgramLogin(new object[] { "" }, out dataOut, out error);

            // A call that times out may have reached the server, so it is not sent again.
            foreach (var client in new[] { apply, update })
                ((IContextChannel)typeof(KBpCapSS).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromSeconds(1);
            // While the process is paused, apply and update get no reply and time out after one
            // second.
            server.Signal("STOP");
            try
            {
                // The AS_ApplyUpdates message joins the type name straight to the text, while
                // EjecutarSQL puts two spaces between them.
                Assert.Equal("System.TimeoutExceptionEl tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                             Assert.Throws<COMException>(() => apply.AS_ApplyUpdates("Empleados", new object[] { 1 }, 0, out errorCount, ref owner)).Message);
                Assert.Equal("System.TimeoutException  El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
                             Assert.Throws<COMException>(() => update.EjecutarSQL(new object[] { "x" }, out dataOut, out error)).Message);
            }
            finally
            {
                // The signal is sent in finally so that the shared process is not left paused if
                // an assertion fails.
                server.Signal("CONT");
            }

            // Every link made so far drops; the new server knows none of their sessions.
            server.Restart();

            Assert.Equal(1, sql.EjecutarSQL(new object[] { "x" }, out dataOut, out error));
            // The new session has named no provider yet, so the list is empty.
            Assert.Equal("", names.AS_GetProviderNames());
            // Generic instead raises a COMException: its message starts with the ServiceModel
            // exception's type name and ends with the idle text.
            var exception = Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out dataOut));
            Assert.StartsWith("System.ServiceModel.", exception.Message);
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", exception.Message);
            // Procesar reports the failure with code 0 and the text in error.
            Assert.Equal(0, procesar.Procesar(new object[] { 1 }, out dataOut, out error));
            Assert.NotEmpty(error);
            // The client logs in again with the empty user it last sent, and the refusal's text
            // becomes the COMException message.
            Assert.Equal("Usuario vacio", Assert.Throws<COMException>(() => refused.Progreso(new object[] { 1 }, out dataOut, out error)).Message);
            // Channels are closed or aborted without throwing after the server ended, whether a
            // call on them failed or not.
            idle.Dispose();
            foreach (var client in new[] { sql, names, generic, procesar, refused, apply, update })
                client.Dispose();
        }
    }
}
