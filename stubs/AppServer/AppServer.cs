// Stand-in for the application server, which can't be had here; it is not rebuilt. It answers each
// call of the library's contract from that call's input and from what its session was given before,
// with no database and no fixed data.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using KNmAacumBD.ServiceReference;
using ValreviaDiscovery;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IKNmAacumWCF
    {
        private string user, company;
        private readonly Dictionary<string, object> deltas = new Dictionary<string, object>();

        public static ServiceHost Open(int port, params IServiceBehavior[] behaviors)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerStandIn));
            foreach (IServiceBehavior behavior in behaviors) host.Description.Behaviors.Add(behavior);
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmAacumWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmAacumWCF"));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("Stand-in application server on port " + args[0] + "; stop it with Ctrl+C");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private void LoggedIn()
        {
            if (user == null) throw new FaultException("No login in this session");
        }

        private static void NotEmpty(string commandText)
        {
            if (string.IsNullOrEmpty(commandText)) throw new FaultException("Empty command text");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name)) { pStError = "User is empty"; return 1; }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            deltas[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
                                    ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            object records;
            deltas.TryGetValue(ProviderName, out records);
            RecsOut = records is object[] ? ((object[])records).Length : records == null ? 0 : 1;
            OwnerData = new object[] { CommandText, Params };
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return string.Join(",", deltas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            NotEmpty(CommandText);
            OwnerData = CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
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
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0] as string;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            NotEmpty(pDataIN[0] as string);
            pDataOUT = new object[] { company, pDataIN };
            pStError = "";
            return pDataIN.Length;
        }
    }
}
