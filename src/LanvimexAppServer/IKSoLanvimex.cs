/*
 * COM-visible contract, fixed by its Guid, for the calls KSoLanvimex forwards to the WCF service.
 * Parameters typed object carry COM variants that the implementation casts to object arrays, and
 * the reconnect logic treats a ProgramLogin result of 1 as a failed login.
 */
using System;
using System.Runtime.InteropServices;

namespace KSoLanvimexBD
{
    [ComVisible(true)]
    [Guid("CF0645FF-08FF-415B-98AC-0F56DBC4FCC6")]
    public interface IKSoLanvimex
    {

        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
