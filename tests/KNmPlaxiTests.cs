/*
 * Runs KNmPlaxi end to end against a KNmLordService host opened in this process on a fixed port,
 * with the single account ana/secret. xUnit creates a new instance of the class for each test and
 * disposes it afterwards, so each test opens its own host and Dispose aborts it. Most tests log in
 * through Connect and then check what one contract member sends and receives. The server keeps
 * users, provider data and params in static dictionaries that outlive a host, while the login and
 * the company belong to the session; RestartServer relies on that to drop sessions but keep data.
 * Server faults and local failures are expected to reach the caller as COMException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmLord;
using KNmPlaxiBD;
using Xunit;

namespace KNmPlaxiBD.Tests
{
    // Drives KNmPlaxi as the COM client does, against the stand-in server hosted in this process.
    public class KNmPlaxiTests : IDisposable
    {
        const int Port = 18523;
        /// <summary>
        /// Runs once per test instance, so the host is already listening when the test body starts.
        /// </summary>
        ServiceHost host = KNmLordService.Start(Port, new[] { "ana=secret" });

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// The login result is ignored, so a wrong password still yields a KNmPlaxi that keeps
        /// those credentials.
        /// </summary>
        static KNmPlaxi Connect(string password = "secret")
        {
            KNmPlaxi plaxi = new KNmPlaxi();
            plaxi.Set_Appserver("localhost:" + Port, "KNmPlaxiWCF");
            object dataOut;
            string error;
            plaxi.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
            return plaxi;
        }

        /// <summary>
        /// The new host starts with no users, but Users is static, so ana=secret still logs in;
        /// only the sessions and their company are lost.
        /// </summary>
        void RestartServer()
        {
            host.Abort();
            host = KNmLordService.Start(Port, new string[0]);
        }

        [Fact]
        public void EachClientHasItsOwnSessionAndFaultsBecomeComExceptions()
        {
            using (KNmPlaxi loggedIn = Connect())
            using (KNmPlaxi other = new KNmPlaxi())
            {
                other.Set_Appserver("localhost:" + Port, "KNmPlaxiWCF");
                Assert.Equal(DateTime.Today, loggedIn.BuscarFechaServidor().Date);
                // other never logged in, so its server session has no user and LoggedIn faults,
                // while loggedIn's session is unaffected.
                COMException e = Assert.Throws<COMException>(() => other.BuscarFechaServidor());
                Assert.Equal("Debe ingresar primero", e.Message);
            }
        }

        [Fact]
        public void ProgramLoginReturnsTheLevelOrTheError()
        {
            using (KNmPlaxi plaxi = new KNmPlaxi())
            {
                plaxi.Set_Appserver("localhost:" + Port, "KNmPlaxiWCF");
                object dataOut;
                string error;
                Assert.Equal(1, plaxi.ProgramLogin(new object[] { "ana", "wrong" }, out dataOut, out error));
                Assert.Equal("Usuario o clave incorrectos", error);
                // A failed login does not spoil the object: the same KNmPlaxi then gets level 2,
                // and dataOut holds the user name the server echoes.
                Assert.Equal(2, plaxi.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);
            }
        }

        [Fact]
        public void ProgramLoginReturnsZeroWhenTheServerWentAway()
        {
            KNmPlaxi plaxi = Connect();
            host.Abort();
            object dataOut;
            string error;
            // Unlike the other calls, a login that cannot reach the server is expected to return 0
            // and give its reason in error rather than throw.
            Assert.Equal(0, plaxi.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ApplyUpdatesThenGetRecordsBringsThePacketBack()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                byte[] packet = { 1, 2, 3 };
                int errorCount;
                object ownerData = "mine";
                // The server returns null and leaves OwnerData alone, so the client is expected to
                // hand back DBNull.Value and the unchanged "mine".
                Assert.Equal(DBNull.Value, plaxi.AS_ApplyUpdates("Records", packet, 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                Assert.Equal("mine", ownerData);

                int recsOut;
                object parameters = DBNull.Value;
                Assert.Equal(packet, plaxi.AS_GetRecords("Records", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(1, recsOut);
                // The server builds CommandText + "|" + Params[0]; with a null command and DBNull
                // parameters both halves are empty, giving "|".
                Assert.Equal("|", ownerData);
                Assert.Equal("", parameters);

                parameters = "x";
                plaxi.AS_GetRecords("Records", -1, out recsOut, 0, "cmd", ref parameters, ref ownerData);
                Assert.Equal("cmd|x", ownerData);
                parameters = new object[] { "p1", "p2" };
                plaxi.AS_GetRecords("Records", -1, out recsOut, 0, "cmd", ref parameters, ref ownerData);
                // Only the first item of an array reaches the text: { "p1", "p2" } gives "cmd|p1".
                Assert.Equal("cmd|p1", ownerData);

                COMException e = Assert.Throws<COMException>(() => plaxi.AS_GetRecords("Nobody", -1, out recsOut, 0, "", ref parameters, ref ownerData));
                Assert.Contains("Nobody", e.Message);
            }
        }

        [Fact]
        public void DataRequestSendsTheDataOrAnEmptyItem()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                Assert.Equal("a,b", plaxi.AS_DataRequest("P", new object[] { "a", "b" }));
                // The server joins the items it gets with commas; the empty result shows
                // DBNull.Value arriving as a single empty item.
                Assert.Equal("", plaxi.AS_DataRequest("P", DBNull.Value));
            }
        }

        [Fact]
        public void GetProviderNamesListsTheProvidersWithData()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                int errorCount;
                object ownerData = null;
                plaxi.AS_ApplyUpdates("Names", new byte[] { 1 }, 0, out errorCount, ref ownerData);
                // Contains rather than Equal, because the static Data also holds providers written
                // by other tests.
                Assert.Contains("Names", ((string)plaxi.AS_GetProviderNames()).Split(','));
            }
        }

        [Fact]
        public void ExecuteKeepsParamsThatGetParamsReturns()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                object parameters = "p";
                object ownerData = "mine";
                plaxi.AS_Execute("Exec", "run", ref parameters, ref ownerData);
                Assert.Equal("p", parameters);
                Assert.Equal("run", ownerData);
                Assert.Equal("p", plaxi.AS_GetParams("Exec", ref ownerData));
                // AS_Execute stores parameters per provider in the server's static Params, which
                // AS_GetParams returns; the server does not set OwnerData there, so "run" stays.
                Assert.Equal("run", ownerData);
            }
        }

        [Fact]
        public void RowRequestReturnsTheRowAndOwnerData()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                object ownerData = null;
                Assert.Equal(new byte[] { 7 }, plaxi.AS_RowRequest("P", new byte[] { 7 }, 3, ref ownerData));
                // The server echoes the row and puts RequestType into OwnerData, so 3 comes back
                // as a boxed int.
                Assert.Equal(3, ownerData);
            }
        }

        [Fact]
        public void GenericSendsTheDataOrAnEmptyItem()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                object dataOut;
                Assert.Equal(3, plaxi.Generic(new object[] { "a", "b", "c" }, out dataOut));
                Assert.Equal(new object[] { "c", "b", "a" }, dataOut);
                // DBNull.Value goes across as one empty item: the length is 1 and the reversed
                // array is { "" }.
                Assert.Equal(1, plaxi.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // The server runs in this process and writes to Console, so its output is captured
            // here; the finally block restores the real writer for later tests.
            Console.SetOut(output);
            try
            {
                using (KNmPlaxi plaxi = Connect())
                    plaxi.ActualizarSalidas("P01");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The user name in the line comes from the server session set by the login.
            Assert.Contains("ActualizarSalidas P01 ana", output.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsOnePathPerProgram()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                object dataOut;
                plaxi.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "", "U", "ana", out dataOut);
                // The server builds code/program.exe for each program from pStCodUsua and ignores
                // pStParams and pStTipUsua.
                Assert.Equal(new object[] { "ana/A.exe", "ana/B.exe" }, dataOut);
            }
        }

        [Fact]
        public void GenerarRMTReturnsTheServersResultAndNamesOtherFailures()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                Assert.Equal(2, plaxi.GenerarRMT(new object[] { 1, 2 }));
                COMException e = Assert.Throws<COMException>(() => plaxi.GenerarRMT("not an array"));
                // A non-array argument fails on the client side, and its COMException message is
                // expected to begin with the .NET exception type.
                Assert.StartsWith("System.InvalidCastException", e.Message);
            }
        }

        [Fact]
        public void EjecutarSQLRunsForTheAssignedCompany()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                plaxi.AsignaEmpresa(new object[] { "E01" });
                object dataOut;
                string error;
                Assert.Equal(1, plaxi.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                // The company set by AsignaEmpresa is kept in the server session and returned
                // first by EjecutarSQL.
                Assert.Equal(new object[] { "E01", "select 1" }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void ALostSessionIsRetriedAfterANewLogin()
        {
            using (KNmPlaxi plaxi = Connect())
            {
                int errorCount, recsOut;
                object ownerData = null, parameters = "";
                plaxi.AS_ApplyUpdates("Lost", new byte[] { 1 }, 0, out errorCount, ref ownerData);
                RestartServer();
                // The restart drops the session; AS_GetRecords is expected to log in again, retry,
                // and still find the bytes kept in the static Data.
                Assert.Equal(new byte[] { 1 }, plaxi.AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref ownerData));

                // A timed-out statement or update may have run: it is reported, not sent again,
                // and the next call goes through the new session.
                RestartServer();
                object dataOut;
                string error;
                Assert.Throws<COMException>(() => plaxi.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                Assert.Equal(1, plaxi.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
                // The company is null because the new session never received AsignaEmpresa.
                Assert.Equal(new object[] { null, "select 1" }, dataOut);
                RestartServer();
                Assert.Throws<COMException>(() => plaxi.AS_ApplyUpdates("Lost", new byte[] { 2 }, 0, out errorCount, ref ownerData));
            }
        }

        [Fact]
        public void AWrongLoginOnReconnectBecomesAComException()
        {
            using (KNmPlaxi plaxi = Connect("wrong"))
            {
                RestartServer();
                int errorCount;
                object ownerData = null;
                COMException e = Assert.Throws<COMException>(() => plaxi.AS_ApplyUpdates("P", new byte[] { 1 }, 0, out errorCount, ref ownerData));
                // The expected text is the login failure, not "Debe ingresar primero", so after
                // the restart the client is expected to log in again with the wrong password it
                // kept and report that.
                Assert.Equal("Usuario o clave incorrectos", e.Message);
            }
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmPlaxi plaxi = Connect();
            plaxi.Dispose();
            COMException e = Assert.Throws<COMException>(() => plaxi.BuscarFechaServidor());
            // After Dispose, a call is expected to fail with a COMException naming
            // ObjectDisposedException.
            Assert.StartsWith("System.ObjectDisposedException", e.Message);
        }
    }
}
