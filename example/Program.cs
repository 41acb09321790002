// Does the part of the Delphi MIDAS client that creates KNmPlaxiBD.KNmPlaxi and calls it.
// Usage: Example.exe <host:port> <service> <user> <password>
using System;
using System.Text;
using KNmPlaxiBD;

namespace Example
{
    class Program
    {
        /// <summary>
        /// args needs the four items of the usage line; with fewer, indexing throws
        /// IndexOutOfRangeException before anything connects.
        /// </summary>
        static int Main(string[] args)
        {
            KNmPlaxi plaxi = new KNmPlaxi();
            plaxi.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // Levels 0 and 1 both end the run with exit code 1 and the error text; the tests
            // expect 0 for an unreachable server and 1 for wrong credentials.
            int level = plaxi.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            if (level <= 1)
            {
                Console.WriteLine("Login: " + error);
                return 1;
            }
            Console.WriteLine("Level: " + level);
            Console.WriteLine("Server date: " + plaxi.BuscarFechaServidor());

            // A one-row XML data packet sent as UTF-8 bytes; AS_GetRecords below reads it back.
            byte[] packet = Encoding.UTF8.GetBytes("<DATAPACKET Version=\"2.0\"><ROWDATA><ROW NOMBRE=\"Ana\"/></ROWDATA></DATAPACKET>");
            int errorCount;
            object ownerData = null;
            plaxi.AS_ApplyUpdates("Clientes", packet, 0, out errorCount, ref ownerData);
            int recsOut;
            object parameters = DBNull.Value;
            object records = plaxi.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            // The cast needs the records as a byte array, as they were sent; any other type throws
            // InvalidCastException.
            Console.WriteLine("Records: " + Encoding.UTF8.GetString((byte[])records));
            Console.WriteLine("Providers: " + plaxi.AS_GetProviderNames());
            plaxi.Dispose();
            return 0;
        }
    }
}
