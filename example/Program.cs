// Does what the COM client does:
// dotnet run --project example -- localhost:8523 KNmDefSPWCF <usuario> <clave> <provider>
using System;
using Kactus.DataService;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var proxy = new AppServerProxy();
            try
            {
                proxy.Set_Appserver(args[0], args[1]);
                int codigo = proxy.ProgramLogin(new object[] { args[2], args[3] }, out object datos,
                    out string error);
                Console.WriteLine("ProgramLogin: " + codigo + " " + error);
                if (codigo != 0)
                {
                    return codigo;
                }
                Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
                object parametros = DBNull.Value;
                object owner = null;
                // Count -1 asks for every row; element 0 of the result holds the column names, so
                // the first printed line is the header.
                var filas = (object[])proxy.AS_GetRecords(args[4], -1, out int leidas, 0, null, ref parametros,
                    ref owner);
                foreach (object[] fila in filas)
                {
                    Console.WriteLine(string.Join(" | ", fila));
                }
                return 0;
            }
            finally
            {
                // Disposing in finally closes the channel even when the login or a call throws.
                proxy.Dispose();
            }
        }
    }
}
