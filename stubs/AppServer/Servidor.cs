// Stand-in for the application server's logic (see Program.cs): every answer is computed from
// what the call sent; providers hold their rows in memory for the server's life.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KNmFaPGeBD.ServiceReference;

    /// <summary>
    /// A provider named on the command line: its rows and its last command.
    /// </summary>
    public class Proveedor
    {
        public readonly List<object> Filas = new List<object>();
        public object[] Comando;
    }

    /// <summary>
    /// One session's side of <see cref="IKNmFaPGeWCF"/>: the logged-in user and the company.
    /// </summary>
    public class Servidor : IKNmFaPGeWCF
    {
        /// <summary>
        /// The providers, shared by every session.
        /// </summary>
        public static readonly Dictionary<string, Proveedor> Proveedores = new Dictionary<string, Proveedor>();

        public string Usuario { get; private set; }

        public string Empresa { get; private set; }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor proveedor = this.Buscar(ProviderName);
            lock (proveedor)
            {
                proveedor.Filas.AddRange(Delta as object[] ?? new object[] { Delta });
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Proveedor proveedor = this.Buscar(ProviderName);
            object[] filas;
            lock (proveedor)
            {
                filas = (Count == -1 ? proveedor.Filas : proveedor.Filas.Take(Count)).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Buscar(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            this.Ingresado();
            return Proveedores.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return this.Buscar(ProviderName).Comando;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Buscar(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Buscar(ProviderName).Comando = new object[] { CommandText, Params };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN.Length > 1 ? pDataIN[0] as string : null;
            string clave = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(clave))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario o la clave";
                return 1;
            }
            this.Usuario = usuario;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Ingresado();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            this.Ingresado();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Ingresado();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Ingresado();
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Ingresado();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Ingresado();
            this.Empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return this.Generic(pDataIN, out pDataOUT);
        }

        private void Ingresado()
        {
            if (this.Usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private Proveedor Buscar(string nombre)
        {
            this.Ingresado();
            Proveedor proveedor;
            if (!Proveedores.TryGetValue(nombre, out proveedor))
            {
                throw new FaultException("El proveedor " + nombre + " no existe");
            }
            return proveedor;
        }
    }
}
