/*
 * COM-visible interface with a fixed GUID that COM clients bind to. Arrays travel as plain object
 * values. In the implementing class, Set_Appserver has to run before any other member, because it
 * builds the channel the other members use.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPlaxiBD
{
    [ComVisible(true)]
    [Guid("DF37794D-FF13-44BD-85FC-4E11700C9631")]
    public interface IKNmPlaxi
    {
        void Set_Appserver(string host, string serviceName);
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
