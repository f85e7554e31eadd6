/*
 * Runs xUnit tests of KSoTComi against the in-process KSoTComiWCF server, which starts once on a
 * free loopback port and is shared by every test through static fields. xUnit builds a new
 * instance for each test, so each test gets its own client, pointed at that port and logged in as
 * "ana" in the constructor, and Dispose releases it afterwards. The server keeps one SQLite
 * database in a static field, so tables outlive single tests and host restarts. For that reason
 * each test seeds a table under its own name. ReiniciarHost closes and reopens the host to test
 * how the client behaves when its connection drops.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KSoTComiBD.Tests
{

    public class KSoTComiTests : IDisposable
    {

        /// <summary>
        /// Static initializers run in text order, so port is set before host is started on it.
        /// </summary>
        static int port = PuertoLibre();
        static ServiceHost host = KSoTComiWCF.Program.Start(port);
        KSoTComi com = new KSoTComi();
        /// <summary>
        /// Passed by ref to every AS_ call that takes OwnerData.
        /// </summary>
        object ownerData = null;

        public KSoTComiTests()
        {
            com.Set_Appserver("localhost", port.ToString());
            Login(com, "secreto");
        }

        public void Dispose()
        {
            com.Dispose();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The listener is stopped again so the
        /// host can bind that port itself.
        /// </summary>
        static int PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int libre = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return libre;
        }

        /// <summary>
        /// Fails the calling test unless ProgramLogin returns 0. The stub server fills dataOut with
        /// the user name and its current time.
        /// </summary>
        static object[] Login(KSoTComi cliente, string clave)
        {
            object dataOut;
            string txtError;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", clave }, out dataOut, out txtError));
            return (object[])dataOut;
        }

        string Sql(params object[] dataIn)
        {
            object dataOut;
            string txtError;
            Assert.Equal(0, com.EjecutarSQL(dataIn, out dataOut, out txtError));
            return (string)((object[])dataOut)[0];
        }

        /// <summary>
        /// The table is new, so rows a, b and c get rowids 1, 2 and 3. AS_RowRequest_DevuelveLaFila
        /// relies on rowid 2 being b.
        /// </summary>
        void Tabla(string nombre)
        {
            Sql("CREATE TABLE " + nombre + " (N, V); INSERT INTO " + nombre + " VALUES ('a', 1), ('b', 2), ('c', 3)");
        }

        /// <summary>
        /// The static database survives the restart, but clients lose the old server. xUnit runs
        /// one class's tests one after another, so a restart never overlaps another test.
        /// </summary>
        static void ReiniciarHost()
        {
            host.Close();
            host = KSoTComiWCF.Program.Start(port);
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOErrorConClaveVacia()
        {
            object[] data = Login(com, "secreto");
            Assert.Equal("ana", data[0]);
            Assert.IsType<DateTime>(data[1]);

            object dataOut;
            string txtError;
            Assert.Equal(1, com.ProgramLogin(new object[] { "ana", "" }, out dataOut, out txtError));
            Assert.Equal("Usuario o clave vacíos", txtError);

            // After the empty-password login above, the test expects even a valid login on the
            // same client to report 1 once the host restarts, with dataOut 0.
            ReiniciarHost();
            Assert.Equal(1, com.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out txtError));
            Assert.Equal(0, dataOut);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOError()
        {
            Sql("CREATE TABLE SQL1 (N)");
            Sql("INSERT INTO SQL1 VALUES (@1)", "uno");
            // DataTable.WriteXml writes each column as an element named after it.
            Assert.Contains("<N>uno</N>", Sql("SELECT N FROM SQL1"));

            object dataOut;
            string txtError;
            Assert.Equal(1, com.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out dataOut, out txtError));
            // The message text comes from SQLite's own error.
            Assert.Contains("no such table: NADA", txtError);
        }

        [Fact]
        public void AS_GetProviderNames_ListaLasTablas()
        {
            Tabla("PROV1");
            // Other tests add tables to the same database, so only membership is checked.
            Assert.Contains("PROV1", ((string)com.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecords_LimitaYFiltra()
        {
            Tabla("REC1");
            int recsOut;
            object parametros = DBNull.Value;
            // Count 2 keeps the first two rows, a and b, and drops c. The test passes a null
            // CommandText and expects parametros to come back as an empty string.
            string xml = (string)com.AS_GetRecords("REC1", 2, out recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Contains("<N>b</N>", xml);
            Assert.DoesNotContain("<N>c</N>", xml);
            Assert.Equal("", parametros);

            parametros = new object[] { "c" };
            // @1 is bound to "c", so only the row with V 3 is returned.
            xml = (string)com.AS_GetRecords("REC1", -1, out recsOut, 0, "SELECT V FROM REC1 WHERE N = @1", ref parametros, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Contains("<V>3</V>", xml);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLasFilas()
        {
            Tabla("UPD1");
            int errorCount;
            // The delta's row elements are named after the table, with one child per column, so N
            // and V become the insert's columns. The stub's null result for zero errors is
            // expected to arrive as DBNull.Value.
            object result = com.AS_ApplyUpdates("UPD1", "<DocumentElement><UPD1><N>d</N><V>4</V></UPD1></DocumentElement>", 0, out errorCount, ref ownerData);
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errorCount);
            Assert.Contains("<V>4</V>", Sql("SELECT V FROM UPD1 WHERE N = 'd'"));
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            Tabla("PAR1");
            // WHERE 0 returns no rows but keeps the columns. SELECT * omits rowid, so only N and V
            // appear.
            Assert.Equal("N,V", com.AS_GetParams("PAR1", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            Tabla("ROW1");
            string xml = (string)com.AS_RowRequest("ROW1", 2, 0, ref ownerData);
            Assert.Contains("<N>b</N>", xml);
            Assert.DoesNotContain("<N>a</N>", xml);
        }

        [Fact]
        public void AS_Execute_DevuelveFilasCambiadas()
        {
            Tabla("EXE1");
            object parametros = "a";
            // Rows b and c differ from "a" and are deleted. The changed-row count of 2 comes back
            // through parametros.
            com.AS_Execute("EXE1", "DELETE FROM EXE1 WHERE N <> @1", ref parametros, ref ownerData);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void AS_DataRequest_CuentaFilas()
        {
            Tabla("DAT1");
            // Only c has V above 2. With DBNull.Value there is no condition, so all three rows are
            // counted.
            Assert.Equal(1, com.AS_DataRequest("DAT1", new object[] { "V > 2" }));
            Assert.Equal(3, com.AS_DataRequest("DAT1", DBNull.Value));
        }

        [Fact]
        public void Generic_DevuelveUsuarioYEmpresa()
        {
            com.AsignaEmpresa(new object[] { "EMP1" });
            object dataOut;
            // The output is the user and the company followed by the inputs: 2 + 1 = 3 items.
            Assert.Equal(3, com.Generic(new object[] { "x" }, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP1", "x" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHora()
        {
            // The server runs on the same machine, so its clock matches the local one within the
            // one-minute margin.
            Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraElPrograma()
        {
            com.ActualizarSalidas("SAL1");
            // SALIDAS is counted like any other table, filtered by the condition string.
            Assert.Equal(1, com.AS_DataRequest("SALIDAS", new object[] { "USUARIO = 'ana' AND PROGRAMA = 'SAL1'" }));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutas()
        {
            object dataOut;
            com.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "-p", "", "", out dataOut);
            // Only the suffix is checked, because the prefix is the server's base directory.
            Assert.EndsWith("NOMINA.exe -p", (string)((object[])dataOut)[0]);
        }

        [Fact]
        public void GenerarRMT_GuardaLosDatos()
        {
            com.AsignaEmpresa(new object[] { "EMP2" });
            // The returned number is the new RMT row's rowid, used as the row key for
            // AS_RowRequest.
            int fila = com.GenerarRMT(new object[] { "r", "m" });
            string xml = (string)com.AS_RowRequest("RMT", fila, 0, ref ownerData);
            Assert.Contains("<EMPRESA>EMP2</EMPRESA>", xml);
            Assert.Contains("<DATOS>r,m</DATOS>", xml);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // xUnit still calls the class's Dispose after this test, so this client is disposed
            // twice.
            com.Dispose();
            Assert.Throws<COMException>(() => com.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            int recsOut;
            object parametros = DBNull.Value;
            // The stub puts exception details in its faults, and the test expects the SQLite
            // message to reach the COMException.
            COMException ex = Assert.Throws<COMException>(() => com.AS_GetRecords("NADA", -1, out recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Contains("no such table: NADA", ex.Message);
        }

        [Fact]
        public void ConexionCaida_ReconectaYRepite()
        {
            Tabla("REC2");
            ReiniciarHost();
            int recsOut;
            object parametros = DBNull.Value;
            // The client still holds its channel to the closed host. The test expects the call to
            // reconnect and repeat, and to see 3 rows because REC2 survived.
            com.AS_GetRecords("REC2", -1, out recsOut, 0, "", ref parametros, ref ownerData);
            Assert.Equal(3, recsOut);

            ReiniciarHost();
            Assert.Contains("<N>c</N>", Sql("SELECT N FROM REC2"));
        }

        [Fact]
        public void ConexionCaida_LoginFallido_DaElErrorDelLogin()
        {
            object dataOut;
            string txtError;
            // The client's last login fails. After the restart, the next call is expected to throw
            // with that login's error message instead of returning rows.
            com.ProgramLogin(new object[] { "ana", "" }, out dataOut, out txtError);
            ReiniciarHost();
            int recsOut;
            object parametros = DBNull.Value;
            COMException ex = Assert.Throws<COMException>(() => com.AS_GetRecords("SALIDAS", -1, out recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Equal("Usuario o clave vacíos", ex.Message);
        }
    }
}
