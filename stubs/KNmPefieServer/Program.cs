// Stand-in for the application server's WCF service (IKNmPefieWCF), whose back end, with its
// providers and database, can't be had here. It answers every call from the call's own input and
// keeps the providers' rows in memory. Under Mono an object slot carries only a primitive or null,
// so rows travel as strings "key;fields".
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPefieBD.ServiceReference;

namespace KNmPefieServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmPefie : IKNmPefieWCF
    {
        // One store for all sessions: provider name to its rows by key.
        static readonly Dictionary<string, SortedDictionary<string, string>> proveedores =
            new Dictionary<string, SortedDictionary<string, string>>();

        bool sesionIniciada;
        string empresa = "";

        void Registrar(string operacion, bool requiereSesion = true)
        {
            Console.WriteLine(operacion);
            if (requiereSesion && !sesionIniciada)
                throw new FaultException("Sesión no iniciada");
        }

        static SortedDictionary<string, string> Proveedor(string ProviderName)
        {
            SortedDictionary<string, string> filas;
            if (!proveedores.TryGetValue(ProviderName, out filas))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates " + ProviderName);
            ErrorCount = 0;
            lock (proveedores)
            {
                SortedDictionary<string, string> filas;
                if (!proveedores.TryGetValue(ProviderName, out filas))
                    proveedores[ProviderName] = filas = new SortedDictionary<string, string>(StringComparer.Ordinal);
                foreach (string fila in ((string)Delta).Split('\n'))
                {
                    string clave = fila.Split(';')[0];
                    if (clave == "")
                        ErrorCount++;
                    else
                        filas[clave] = fila;
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords " + ProviderName);
            lock (proveedores)
            {
                string prefijo = Convert.ToString(Params[0]);
                IEnumerable<string> filas = Proveedor(ProviderName).Where(f => f.Key.StartsWith(prefijo, StringComparison.Ordinal)).Select(f => f.Value);
                List<string> registros = (Count == -1 ? filas : filas.Take(Count)).ToList();
                RecsOut = registros.Count;
                return string.Join("\n", registros);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest " + ProviderName);
            lock (proveedores)
            {
                SortedDictionary<string, string> filas = Proveedor(ProviderName);
                return string.Join("\n", Data.Select(Convert.ToString).Where(filas.ContainsKey).Select(k => filas[k]));
            }
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams " + ProviderName);
            lock (proveedores)
                return Proveedor(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest " + ProviderName);
            lock (proveedores)
            {
                string fila;
                return Proveedor(ProviderName).TryGetValue(Convert.ToString(Row), out fila) ? fila : null;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute " + ProviderName);
            lock (proveedores)
                Proveedor(ProviderName).Remove(CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", false);
            string usuario = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            string clave = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            sesionIniciada = usuario != "" && clave != "";
            pDataOUT = sesionIniciada ? new object[] { usuario } : null;
            pStError = sesionIniciada ? "" : "Usuario o clave inválidos";
            return sesionIniciada ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", false);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa");
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL");
            string sql = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            pDataOUT = sql == "" ? null : new object[] { empresa, sql };
            pStError = sql == "" ? "Sentencia vacía" : "";
            return sql == "" ? 1 : 0;
        }
    }

    public static class Programa
    {
        /// <summary>
        /// Hosts the service at net.tcp://localhost:{port}/KNmPefie until the process is stopped.
        /// </summary>
        public static ServiceHost Hospedar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKNmPefie));
            host.AddServiceEndpoint(typeof(IKNmPefieWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmPefie");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8808;
            Hospedar(puerto);
            Console.WriteLine("Servidor KNmPefie en net.tcp://localhost:" + puerto + "/KNmPefie");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
