// A plain stand-in for the Kactus application server: it hosts the contract IKNmPlaxiWCF
// over net.tcp and answers each call from what the call sent, so that KNmPlaxi can run.
// Usage: KNmLord.exe <port> <user=password>...
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPlaxiBD.ServiceReference;

namespace KNmLord
{
    // IncludeExceptionDetailInFaults: Mono's WCF hands a FaultException's text to the client only so.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmLordService : IKNmPlaxiWCF
    {
        static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        static readonly Dictionary<string, object> Data = new Dictionary<string, object>();
        static readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        string user;
        object company;

        public static ServiceHost Start(int port, IEnumerable<string> users)
        {
            foreach (string pair in users)
                Users[pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
            ServiceHost host = new ServiceHost(typeof(KNmLordService));
            host.AddServiceEndpoint(typeof(IKNmPlaxiWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/KNmPlaxiWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Skip(1));
            Console.WriteLine("KNmLord listening on net.tcp://localhost:" + args[0] + "/KNmPlaxiWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("Debe ingresar primero");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            pDataOUT = null;
            if (!Users.TryGetValue("" + pDataIN[0], out password) || password != "" + pDataIN[1])
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            user = "" + pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 2;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            lock (Data)
                Data[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            object data;
            lock (Data)
                if (!Data.TryGetValue(ProviderName, out data))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
            RecsOut = 1;
            OwnerData = CommandText + "|" + Params[0];
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (Data)
                return string.Join(",", Data.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            object kept;
            lock (Params)
                return Params.TryGetValue(ProviderName, out kept) ? kept : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            lock (KNmLordService.Params)
                KNmLordService.Params[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " " + user);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(program => (object)(pStCodUsua + "/" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = new object[] { company, pDataIN[0] };
            pStError = "";
            return 1;
        }
    }
}
