using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmAacumBD.Tests
{
    /// <summary>One test a job of JOBS.md, through KNmAacum to the stand-in server and back.</summary>
    public class JobsTests : IClassFixture<Server>
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so these out and ref targets are fresh in
        /// every test, and owner starts as "owner" each time.
        /// </summary>
        private readonly Server server;
        private object data, owner = "owner";
        private string error;
        private int count;

        public JobsTests(Server server) { this.server = server; }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            KNmAacum client = server.Connect("ana");
            client.Dispose();
            // An exception that is not a server fault reaches the caller as a COMException whose
            // text starts with the exception's type name.
            COMException ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            Assert.StartsWith("System.ObjectDisposedException", ex.Message);
        }

        [Fact]
        public void ProgramLogin_returns_the_servers_answer_and_its_rejection()
        {
            using (KNmAacum client = server.Connect(""))
            {
                Assert.Equal(1, client.ProgramLogin(new object[] { "" }, out data, out error));
                Assert.Equal("User is empty", error);
                Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out data, out error));
                Assert.Equal(new object[] { "ana" }, data);
            }
        }

        [Fact]
        public void ProgramLogin_with_no_server_returns_0_and_the_connection_error()
        {
            KNmAacum client = new KNmAacum();
            // FreePort returns a port whose listener was already stopped, so nothing answers
            // there.
            client.Set_Appserver("localhost", Server.FreePort().ToString());
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana" }, out data, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Provider_calls_send_null_DBNull_and_single_values_as_the_contract_expects()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                object parameters = DBNull.Value;
                Assert.Null(client.AS_GetRecords("clients", -1, out count, 0, null, ref parameters, ref owner));
                Assert.Equal(new object[] { "", new object[] { "" } }, owner);
                parameters = 5;
                client.AS_GetRecords("clients", -1, out count, 0, "all", ref parameters, ref owner);
                Assert.Equal(new object[] { "all", new object[] { 5 } }, owner);
                // After the call the client leaves parameters as an empty string, not the 5 it
                // sent.
                Assert.Equal("", parameters);
                Assert.Equal(owner, client.AS_GetParams("clients", ref owner));
                Assert.Equal("row", client.AS_RowRequest("clients", "row", 1, ref owner));
                Assert.Equal(new object[] { "" }, client.AS_DataRequest("clients", DBNull.Value));
                Assert.Equal(new object[] { 1, 2 }, client.AS_DataRequest("clients", new object[] { 1, 2 }));
            }
        }

        [Fact]
        public void AS_ApplyUpdates_keeps_the_delta_hands_a_null_result_back_as_DBNull_and_applies_it_once()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                object parameters = DBNull.Value;
                Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("clients", new object[] { "r1", "r2" }, 0, out count, ref owner));
                Assert.Equal(0, count);
                Assert.Equal("clients", client.AS_GetProviderNames());
                Assert.Equal(new object[] { "r1", "r2" }, client.AS_GetRecords("clients", -1, out count, 0, "", ref parameters, ref owner));
                Assert.Equal(2, count);
                // Delay cuts this client's timeout to half a second while the server sleeps a
                // second before replying, so the call uses up its whole timeout and stays a
                // TimeoutException; Requests of 1 shows it was not sent again.
                server.Replies.Delay(client, "AS_ApplyUpdates");
                COMException ex = Assert.Throws<COMException>(() => client.AS_ApplyUpdates("clients", new object[] { "r3" }, 0, out count, ref owner));
                // Cleared so that later calls to this operation are answered at once.
                server.Replies.Action = null;
                Assert.StartsWith("System.TimeoutException", ex.Message);
                Assert.Equal(1, server.Replies.Requests);
            }
            // After a delayed reply the listener can lose the next connection, so the host is
            // replaced before the next test.
            server.Restart();
        }

        [Fact]
        public void AS_Execute_runs_the_command_and_a_server_fault_becomes_a_COMException()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                object parameters = new object[] { 1 };
                client.AS_Execute("clients", "DELETE", ref parameters, ref owner);
                Assert.Equal("DELETE", owner);
                COMException ex = Assert.Throws<COMException>(() => client.AS_Execute("clients", "", ref parameters, ref owner));
                // A server fault reaches the caller with its own text alone, with no type name in
                // front.
                Assert.Equal("Empty command text", ex.Message);
            }
        }

        [Fact]
        public void Generic_sends_DBNull_as_an_empty_string()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out data));
                Assert.Equal(new object[] { "a", "b" }, data);
                Assert.Equal(1, client.Generic(DBNull.Value, out data));
                Assert.Equal(new object[] { "" }, data);
            }
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_servers_clock()
        {
            using (KNmAacum client = server.Connect("ana"))
                Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_needs_a_logged_in_session()
        {
            using (KNmAacum client = server.Connect(""))
            {
                COMException ex = Assert.Throws<COMException>(() => client.ActualizarSalidas("P01"));
                Assert.Equal("No login in this session", ex.Message);
                client.ProgramLogin(new object[] { "ana" }, out data, out error);
                client.ActualizarSalidas("P01");
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_sends_the_programs_and_the_user()
        {
            using (KNmAacum client = server.Connect("ana"))
                client.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "x=1", "A", "ana", out data);
            // The out value was filled before the client was disposed, so it can be checked after
            // the using block.
            Assert.Equal(new object[] { new object[] { "P01", "P02" }, "x=1", "A", "ana" }, data);
        }

        [Fact]
        public void GenerarRMT_returns_the_servers_count()
        {
            using (KNmAacum client = server.Connect("ana"))
                Assert.Equal(3, client.GenerarRMT(new object[] { "x", "y", "z" }));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                client.AsignaEmpresa(new object[] { "E01" });
                client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
                // The company is kept per session, and EjecutarSQL returns it as the first element
                // of data.
                Assert.Equal("E01", ((object[])data)[0]);
            }
        }

        [Fact]
        public void EjecutarSQL_returns_the_rows_and_runs_a_timed_out_statement_once()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
                // No AsignaEmpresa ran in this session, so the company comes back null.
                Assert.Equal(new object[] { null, new object[] { "SELECT 1" } }, data);
                Assert.Equal("", error);
                server.Replies.Delay(client, "EjecutarSQL");
                COMException ex = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "DELETE" }, out data, out error));
                server.Replies.Action = null;
                Assert.StartsWith("System.TimeoutException", ex.Message);
                Assert.Equal(1, server.Replies.Requests);
            }
            server.Restart();
        }
    }
}
