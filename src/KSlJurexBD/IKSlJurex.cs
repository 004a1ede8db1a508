using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using Midas;
using KSlJurexBD.ServiceReference;

namespace KSlJurexBD
{
    /// <summary>
    /// COM clients bind to this Guid and to the member order below, so renaming, reordering or
    /// inserting members changes the interface they were built against. A result of 1 from
    /// ProgramLogin and EjecutarSQL means failure, with the text in the error out parameter, and
    /// the example client reads them that way.
    /// </summary>
    [ComVisible(true), Guid("ADDB809C-3556-4457-9021-A99C04F42B64")]
    public interface IKSlJurex
    {
        /// <summary>
        /// Asigna el servidor de aplicaciones y crea el canal de comunicacion
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

        /// <summary>
        /// Metodo para conexion del servidor wcf
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Metodo que ejecuta funciones en SQL
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
              
        /// <summary>
        /// Metodo para obtener la fecha del servidor
        /// </summary>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualiza el estado de salida del programa
        /// </summary>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Buscar la ubicacion del programa dentro del arbol
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Metodo para ejecutar el reporte de rmt
        /// </summary>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Metodo para asignar empresa a programa
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Metodo que ejecuta select en SQL
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
