// Stand-in for the application server, which can't be had here. It implements the project's own
// contract and answers from what each request holds: it is not the server.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KBpCapSSBD.ServiceReference;

namespace KBpCapSSWCF
{
    /// <summary>
    /// One instance a session. ProgramLogin keeps the user; every other call but
    /// BuscarFechaServidor is refused with a fault until then.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KBpCapSSWCF : IKBpCapSSWCF
    {
        private string user;
        private readonly List<string> providers = new List<string>();

        /// <summary>
        /// Refuses the call while the session has no login, and notes the provider it names.
        /// </summary>
        private void Check(string providerName)
        {
            if (user == null)
                throw new FaultException("Sesion sin ingreso: llame a ProgramLogin");
            if (providerName != null && !providers.Contains(providerName))
                providers.Add(providerName);
        }

        /// <summary>
        /// Counts the elements of an array; any other value counts as one, null as none.
        /// </summary>
        private static int Count(object value)
        {
            var array = value as object[];
            return array != null ? array.Length : value == null ? 0 : 1;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var name = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "Usuario vacio";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check(ProviderName);
            ErrorCount = Count(Delta);
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check(ProviderName);
            RecsOut = Params.Length;
            return new object[] { CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Check(null);
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check(ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check(ProviderName);
            Console.WriteLine("AS_Execute " + ProviderName + ": " + CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check(null);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check(null);
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check(null);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check(null);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check(null);
            Console.WriteLine("AsignaEmpresa " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo(pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo(pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo(pDataIn, out pDataOut, out pStError);
        }

        /// <summary>
        /// Hands the data back with no error, and counts it.
        /// </summary>
        private int Echo(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Check(null);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }
    }
}
