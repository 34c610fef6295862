/*
 * xUnit tests that host the stub application server in this same process on a free loopback port
 * and drive KNmPlipr against it. xUnit builds a new instance per test, so each test gets its own
 * host, client and session. The server logs every call to the console, so tests redirect
 * Console.Out to see what reached it. A writer that sleeps after each log line, together with a
 * shortened channel timeout, produces timeouts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using KNmPliprBD;
using Xunit;

namespace KNmPliprBD.Tests
{
    public class KNmPliprTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly KNmPlipr plipr = new KNmPlipr();

        public KNmPliprTests()
        {
            // Port 0 lets the system pick a free port. The listener is released at once, and the
            // port is kept so the lost-session test can reopen the host on it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerService.Open(port);
            plipr.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            plipr.Dispose();
            host.Close();
        }

        /// <summary>
        /// The server faults any call in a session without a login, so most tests log in first. The
        /// out data is {user, the server's login count}.
        /// </summary>
        private object[] Login()
        {
            object data;
            string error;
            Assert.Equal(0, plipr.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            return (object[])data;
        }

        /// <summary>
        /// The line is written before the 2 s sleep, so it is captured even though the reply is
        /// delayed. ProgramLogin lines are not delayed, so a replayed login would still go through.
        /// </summary>
        private class SlowWriter : StringWriter
        {
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (!value.StartsWith("ProgramLogin"))
                {
                    Thread.Sleep(2000);
                }
            }
        }

        // The server takes 2 s over the call and the channel waits 1 s; returns what the server logged.
        private string TimedOut(Action call)
        {
            // This reads the private channel field "com" and cuts its operation timeout to 1 s,
            // less than the server's 2 s delay.
            object channel = typeof(KNmPlipr).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plipr);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            TextWriter console = Console.Out;
            SlowWriter output = new SlowWriter();
            Console.SetOut(output);
            try
            {
                // The test expects the client to report the timeout as a COMException whose
                // message names TimeoutException.
                Assert.Contains("TimeoutException", Assert.Throws<COMException>(call).Message);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ProgramLoginAcceptsAUserAndRefusesAnEmptyOne()
        {
            object data;
            string error;
            Assert.Equal(1, plipr.ProgramLogin(new object[] { "", "secret" }, out data, out error));
            Assert.Equal("user and password are required", error);
            object[] result = Login();
            Assert.Equal("ana", result[0]);
            Assert.IsType<int>(result[1]);
        }

        [Fact]
        public void ACallBeforeTheLoginCarriesTheServersFault()
        {
            object data;
            // The server's fault text is expected inside the COMException message.
            COMException e = Assert.Throws<COMException>(() => plipr.Generic(new object[] { "a" }, out data));
            Assert.Contains("no login in this session", e.Message);
        }

        [Fact]
        public void GenericSendsTheArrayAndDBNullAsAnEmptyString()
        {
            Login();
            object data;
            Assert.Equal(2, plipr.Generic(new object[] { "a", 7 }, out data));
            Assert.Equal(new object[] { "a", 7 }, data);
            // The echo shows DBNull.Value reaching the server as {""}. A plain string fails on the
            // client with InvalidCastException itself, not a COMException.
            Assert.Equal(1, plipr.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
            Assert.Throws<InvalidCastException>(() => plipr.Generic("a", out data));
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersTime()
        {
            Login();
            Assert.InRange(plipr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresaReachTheServer()
        {
            Login();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                plipr.ActualizarSalidas("P01");
                plipr.AsignaEmpresa(new object[] { "E01" });
            }
            finally
            {
                Console.SetOut(console);
            }
            // The server logs an array as its elements joined by spaces, so {"E01"} logs as
            // "AsignaEmpresa E01".
            Assert.Contains("ActualizarSalidas P01", output.ToString());
            Assert.Contains("AsignaEmpresa E01", output.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsAPathPerProgram()
        {
            Login();
            object data;
            plipr.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "p=1", "ADM", "ana", out data);
            Assert.Equal(new object[] { "ADM/ana/NOM?p=1", "ADM/ana/CON?p=1" }, data);
        }

        [Fact]
        public void GenerarRMTSendsTheArrayAndReportsAWrongType()
        {
            Login();
            Assert.Equal(3, plipr.GenerarRMT(new object[] { 1, 2, 3 }));
            // Unlike in Generic, a wrong type here comes back as a COMException whose message
            // names InvalidCastException.
            COMException e = Assert.Throws<COMException>(() => plipr.GenerarRMT("a"));
            Assert.Contains("InvalidCastException", e.Message);
        }

        [Fact]
        public void EjecutarSQLRunsAStatementAndRefusesAnEmptyOne()
        {
            Login();
            object data;
            string error;
            Assert.Equal(0, plipr.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            Assert.Equal(new object[] { "select 1" }, data);
            Assert.Equal(1, plipr.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("no statement to run", error);
            // Exactly one logged EjecutarSQL line means the timed-out call reached the server once
            // and was not sent again.
            Assert.Single(TimedOut(() => plipr.EjecutarSQL(new object[] { "insert x" }, out data, out error)).Split('\n'), line => line.StartsWith("EjecutarSQL"));
        }

        [Fact]
        public void AS_GetRecordsWrapsAScalarAndHandsBackAnEmptyParams()
        {
            Login();
            object param = 5, owner = null;
            int recs;
            // The scalar 5 travels as {5}. The server joins "emp", the null command as "" and "5"
            // into "emp;;5" and sets RecsOut to 1. The client hands back "" in param.
            Assert.Equal("emp;;5", plipr.AS_GetRecords("emp", -1, out recs, 0, null, ref param, ref owner));
            Assert.Equal(1, recs);
            Assert.Equal("", param);
        }

        [Fact]
        public void TheOtherProviderCallsFollowTheirArgumentRules()
        {
            Login();
            object owner = null, param = "p";
            int errors;
            // The server returns null here, and the client gives it back as DBNull.Value.
            Assert.Equal(DBNull.Value, plipr.AS_ApplyUpdates("upd", "delta", 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal("", plipr.AS_DataRequest("req", DBNull.Value));
            Assert.Equal("par", plipr.AS_GetParams("par", ref owner));
            Assert.Equal("row1", plipr.AS_RowRequest("row", "row1", 3, ref owner));
            plipr.AS_Execute("exe", "update x", ref param, ref owner);
            Assert.Equal("update x", param);
            // The server keeps each provider name once, in first-use order.
            Assert.Equal("upd,req,par,row,exe", plipr.AS_GetProviderNames());
            Assert.Single(TimedOut(() => plipr.AS_ApplyUpdates("upd", "delta", 0, out errors, ref owner)).Split('\n'), line => line.StartsWith("AS_ApplyUpdates"));
        }

        [Fact]
        public void ALostSessionIsRebuiltWithTheLoginReplayed()
        {
            Login();
            // Reopening the host ends the session, and the new session has no login. The call
            // passes only if KNmPlipr reconnects and replays the login.
            host.Close();
            host = AppServerService.Open(port);
            object param = new object[] { "a", "b" }, owner = null;
            int recs;
            Assert.Equal("emp;all;a,b", plipr.AS_GetRecords("emp", -1, out recs, 0, "all", ref param, ref owner));
            Assert.Equal(2, recs);
        }

        [Fact]
        public void ACallAfterDisposeFails()
        {
            Login();
            plipr.Dispose();
            Assert.Throws<COMException>(() => plipr.BuscarFechaServidor());
        }
    }
}
