// Stand-in for the Kactus application server: serves IKSoTComiWCF over net.tcp for KSoTComi,
// keeping its data in one in-memory SQLite database shared by all sessions.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KSoTComiBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSoTComiWCF
{

    public class Program
    {

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKSoTComiWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKSoTComiWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Start(port);
            Console.WriteLine("KSoTComiWCF escuchando en net.tcp://localhost:" + port + "/IKSoTComiWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servicio : IKSoTComiWCF
    {

        static SqliteConnection conexion = Abrir();
        string usuario = "";
        string empresa = "";

        static SqliteConnection Abrir()
        {
            SqliteConnection con = new SqliteConnection("Data Source=:memory:");
            con.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (USUARIO, PROGRAMA, FECHA); CREATE TABLE RMT (USUARIO, EMPRESA, DATOS)", con).ExecuteNonQuery();
            return con;
        }

        static SqliteCommand Comando(string sql, object[] args)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conexion);
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@" + (i + 1), args[i]);
            }
            return cmd;
        }

        static object Escalar(string sql, params object[] args)
        {
            lock (conexion)
            {
                return Comando(sql, args).ExecuteScalar();
            }
        }

        static int Ejecutar(string sql, params object[] args)
        {
            lock (conexion)
            {
                return Comando(sql, args).ExecuteNonQuery();
            }
        }

        static DataTable Consultar(string tabla, int maximo, string sql, params object[] args)
        {
            DataTable datos = new DataTable(tabla);
            lock (conexion)
            {
                datos.Load(Comando(sql, args).ExecuteReader());
            }
            while (maximo >= 0 && datos.Rows.Count > maximo)
            {
                datos.Rows.RemoveAt(maximo);
            }
            return datos;
        }

        static string Xml(DataTable datos)
        {
            StringWriter texto = new StringWriter();
            datos.WriteXml(texto);
            return texto.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0].ToString();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS VALUES (@1, @2, @3)", usuario, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            lock (conexion)
            {
                Ejecutar("INSERT INTO RMT VALUES (@1, @2, @3)", usuario, empresa, string.Join(",", pDataIN));
                return Convert.ToInt32(Escalar("SELECT last_insert_rowid()"));
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = new object[] { Xml(Consultar("EjecutarSQL", -1, (string)pDataIN[0], pDataIN.Skip(1).ToArray())) };
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            DataTable tablas = Consultar("sqlite_master", -1, "SELECT name FROM sqlite_master WHERE type = 'table'");
            return string.Join(",", tablas.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable datos = Consultar(ProviderName, Count, CommandText == "" ? "SELECT rowid, * FROM " + ProviderName : CommandText, Params);
            RecsOut = datos.Rows.Count;
            return Xml(datos);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataSet delta = new DataSet();
            delta.ReadXml(new StringReader((string)Delta));
            string errores = "";
            ErrorCount = 0;
            string[] columnas = delta.Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string insert = "INSERT INTO " + ProviderName + " (" + string.Join(", ", columnas) + ") VALUES (" + string.Join(", ", columnas.Select((c, i) => "@" + (i + 1))) + ")";
            foreach (DataRow fila in delta.Tables[0].Rows)
            {
                try
                {
                    Ejecutar(insert, fila.ItemArray);
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    errores += ex.Message + "\n";
                }
            }
            return ErrorCount == 0 ? null : errores;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            DataTable datos = Consultar(ProviderName, -1, "SELECT * FROM " + ProviderName + " WHERE 0");
            return string.Join(",", datos.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Xml(Consultar(ProviderName, -1, "SELECT rowid, * FROM " + ProviderName + " WHERE rowid = @1", Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(CommandText, Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string condicion = Data[0] as string;
            return Convert.ToInt32(Escalar("SELECT COUNT(*) FROM " + ProviderName + (string.IsNullOrEmpty(condicion) ? "" : " WHERE " + condicion)));
        }
    }
}
