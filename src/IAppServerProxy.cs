/*
 * Declares the COM-visible interface for the non-AS_ operations that AppServerProxy exposes to COM
 * clients, under a fixed interface GUID. Set_Appserver has to be called before any other member so
 * that a service channel exists.
 */
using System;
using System.Runtime.InteropServices;

namespace Kactus.DataService
{
    [ComVisible(true)]
    [Guid("C9B8C650-84D1-440F-9269-5B4CDE642638")]
    public interface IAppServerProxy
    {
        #region IAppServerProxy Members

        void Set_Appserver(string servidor, string servicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);


        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }
}
