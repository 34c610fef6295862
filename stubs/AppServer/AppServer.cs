// Stand-in for the application server: answers KNmPlipr's contract over net.tcp, each answer computed from the inputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPliprBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static int logins;
        private string user;
        private readonly List<string> providers = new List<string>();

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Text(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Text)) + "}";
        }

        private void Log(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + " " + string.Join(" ", inputs.Select(Text)));
            if (user == null)
            {
                throw new FaultException(operation + ": no login in this session");
            }
        }

        private void Provider(string name)
        {
            if (!providers.Contains(name))
            {
                providers.Add(name);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Text(pDataIN));
            pDataOUT = null;
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "user and password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, Interlocked.Increment(ref logins) };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN);
            pDataOUT = null;
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "no statement to run";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            Provider(ProviderName);
            RecsOut = Params.Length;
            return ProviderName + ";" + CommandText + ";" + string.Join(",", Params.Select(Text));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            Provider(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            Provider(ProviderName);
            return string.Join(",", Data.Select(Text));
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            Provider(ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType);
            Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
            Provider(ProviderName);
            Params = CommandText;
        }
    }
}
