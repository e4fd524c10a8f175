/*
 * Declares the COM-visible contract that KNmAacum implements. It covers channel setup, login, and
 * the generic, date, path, SQL and company calls that are relayed to a WCF service.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmAacumBD
{
    [ComVisible(true)]
    [Guid("EDBCBE2F-0AB0-4670-8C00-6D69E7236D26")]
    public interface IKNmAacum
    {

        /// <summary>
        /// Must be called before the other members, because it creates the channel they use.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
