/*
 * Declares the COM-visible contract that KNmFaPGe implements, so COM clients can reach the
 * service's login, generic, SQL and program-lookup operations through a fixed interface
 * identifier.
 */
namespace KNmFaPGeBD
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("0D494A2E-4F30-4782-9B70-73FB4CB77DD3"), ComVisible(true)]
    public interface IAppServerBridge
    {
        
        /// <summary>
        /// Must run before any other member, because the implementation builds its service channel
        /// here.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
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
