namespace KNmFaPGeBD.Example
{
    using System;
    using Midas;

    /// <summary>
    /// Does the COM client's part: creates the bridge, points it at the application server, logs in,
    /// then makes application and provider calls through its two COM interfaces.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Example SERVER PORT USER PASSWORD PROVIDER
        /// </summary>
        public static int Main(string[] args)
        {
            KNmFaPGe objeto = new KNmFaPGe();
            IAppServerBridge bridge = objeto;
            IAppServer appServer = objeto;
            bridge.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Ingreso: " + string.Join(", ", (object[])datos));
            Console.WriteLine("Fecha del servidor: " + bridge.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + string.Join(", ", (object[])appServer.AS_GetProviderNames()));
            object ownerData = null;
            int errores;
            appServer.AS_ApplyUpdates(args[4], new object[] { "fila 1", "fila 2" }, 0, out errores, ref ownerData);
            object parametros = DBNull.Value;
            int registros;
            object[] filas = (object[])appServer.AS_GetRecords(args[4], -1, out registros, 0, null, ref parametros, ref ownerData);
            Console.WriteLine(registros + " registros en " + args[4] + ": " + string.Join(", ", filas));
            objeto.Dispose();
            return 0;
        }
    }
}
