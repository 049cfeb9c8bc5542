/*
 * Declares the COM-visible calls other than the AS_ provider calls. KNmPefie implements them by
 * forwarding each one to a WCF channel, so Set_Appserver must run before any other method and
 * ProgramLogin's input is kept for reconnects.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPefieBD
{
    [ComVisible(true), Guid("69F04439-078F-4C20-9DD0-AA0461DC599E")]
    public interface IKNmPefie
    {
        void Set_Appserver(string servidor, string servicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
