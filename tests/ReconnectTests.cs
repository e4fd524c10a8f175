using System.Runtime.InteropServices;
using Xunit;

namespace KNmAacumBD.Tests
{
    /// <summary>Sessions that the server dropped: its host stops and a new one opens on the same port.</summary>
    public class ReconnectTests : IClassFixture<Server>
    {
        private readonly Server server;
        private object data, owner;
        private string error;

        public ReconnectTests(Server server) { this.server = server; }

        [Fact]
        public void Retrying_calls_rebuild_the_channel_and_log_in_again()
        {
            using (KNmAacum client = server.Connect("ana"))
            {
                server.Restart();
                // This succeeds only if the client replays the login made by Connect on the new
                // host.
                Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
                server.Restart();
                Assert.Equal(new object[] { 1 }, client.AS_DataRequest("clients", new object[] { 1 }));
            }
        }

        [Fact]
        public void Calls_without_retry_fail_and_leave_a_channel_that_disposes()
        {
            KNmAacum client = server.Connect("ana");
            server.Restart();
            COMException ex = Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out data));
            // The dropped session surfaces as a CommunicationException rather than as a socket or
            // IO error.
            Assert.StartsWith("System.ServiceModel.CommunicationException", ex.Message);
            object parameters = null;
            Assert.Throws<COMException>(() => client.AS_Execute("clients", "DELETE", ref parameters, ref owner));
            // A retrying call still gets through after those failures.
            Assert.Equal("row", client.AS_RowRequest("clients", "row", 1, ref owner));
            server.Restart();
            Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out data));
            client.Dispose();
        }

        [Fact]
        public void A_rejected_replayed_login_raises_the_servers_text()
        {
            using (KNmAacum client = server.Connect(""))
            {
                server.Restart();
                COMException ex = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
                // The replayed login with an empty user is rejected, and the server's error text
                // becomes the exception's message.
                Assert.Equal("User is empty", ex.Message);
            }
        }
    }
}
