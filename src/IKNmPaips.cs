/*
 * Declares the COM-visible contract, under a fixed interface GUID, that COM clients use to point
 * the component at a server, log in, and exchange data with the remote operations.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmPaipsBD
{
    [Guid("BA7006A7-BEA8-4E14-AB5D-D85A47C7B278")]
    [ComVisible(true)]
    public interface IKNmPaips
    {
        /// <summary>
        /// Must be called before the other members, because KNmPaips builds its service channel
        /// here.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
