// Does the part of the Delphi MIDAS client that loads KSoTComiBD.KSoTComi through COM:
// KSoTComiHost.exe host port user password [sql]
using System;
using System.Runtime.InteropServices;
using KSoTComiBD;

namespace KSoTComiHost
{

    public class Program
    {

        public static void Main(string[] args)
        {
            KSoTComi com = new KSoTComi();
            try
            {
                object dataOut;
                string txtError;
                // args[0] is the server host and args[1] its port, both passed as strings.
                com.Set_Appserver(args[0], args[1]);
                // A return of 1 means the login failed; txtError then holds the reason and the
                // program stops before any other call.
                if (com.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError) == 1)
                {
                    Console.WriteLine(txtError);
                    return;
                }
                // dataOut comes back as an object array, printed with its items separated by
                // spaces.
                Console.WriteLine("Login: " + string.Join(" ", (object[])dataOut));
                if (args.Length > 4)
                {
                    // A fifth argument is run as SQL; on success, element 0 of dataOut holds the
                    // result.
                    if (com.EjecutarSQL(new object[] { args[4] }, out dataOut, out txtError) == 1)
                        Console.WriteLine(txtError);
                    else
                        Console.WriteLine(((object[])dataOut)[0]);
                }
                Console.WriteLine("Fecha del servidor: " + com.BuscarFechaServidor());
                // Provider names arrive as one comma-separated string. Each provider is fetched
                // with Count -1 and an empty CommandText, with Params starting as DBNull.Value.
                foreach (string proveedor in com.AS_GetProviderNames().ToString().Split(','))
                {
                    int recsOut;
                    object parametros = DBNull.Value;
                    object ownerData = null;
                    Console.WriteLine(proveedor + ":");
                    Console.WriteLine(com.AS_GetRecords(proveedor, -1, out recsOut, 0, "", ref parametros, ref ownerData));
                }
                com.ActualizarSalidas("KSoTComiHost");
                com.Dispose();
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
