// Stand-in for the application server's service IKNmDefSPWCF: each call does its work on the
// SQLite database of the running stand-in, for the session's logged-in user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Kactus.DataService.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class AppServerService : IAppServerService
    {
        private readonly SqliteConnection db;

        public AppServerService(SqliteConnection db)
        {
            this.db = db;
        }

        /// <summary>
        /// User of the session's successful login; null until then, so Host refuses other calls.
        /// </summary>
        public string Usuario { get; private set; }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                if (MaxErrors >= 0 && errores.Count > MaxErrors)
                {
                    break;
                }
                string marcas = string.Join(", ", fila.Select((v, i) => "?" + (i + 1)));
                try
                {
                    Ejecutar("INSERT INTO " + tabla + " VALUES (" + marcas + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            object[] filas = Consultar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + tabla : CommandText,
                Params, Count);
            RecsOut = filas.Length - 1;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Tablas());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Consultar("SELECT * FROM " + Tabla(ProviderName), null, 0)[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            object[] columnas = (object[])Consultar("SELECT * FROM " + tabla, null, 0)[0];
            object[] filas = Consultar("SELECT * FROM " + tabla + " WHERE " + columnas[0] + " = ?1", new[] { Row },
                1);
            return filas.Length > 1 ? filas[1] : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] filas = Consultar("SELECT usuario, empresa FROM USUARIOS WHERE usuario = ?1 AND clave = ?2",
                pDataIN, 1);
            if (filas.Length == 1)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = (object[])filas[1];
            pStError = "";
            Usuario = (string)pDataOUT[0];
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS VALUES (?1, ?2, ?3)", new object[] { Usuario, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma
                .Select(codigo => Consultar("SELECT ruta FROM PROGRAMAS WHERE codigo = ?1", new[] { codigo }, 1))
                .Select(filas => filas.Length > 1 ? ((object[])filas[1])[0] : "")
                .ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Ejecutar("UPDATE USUARIOS SET empresa = ?1 WHERE usuario = ?2", new[] { pDataIN[0], Usuario });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        /// <summary>
        /// A provider is a table; checking its name also keeps it from carrying SQL of its own.
        /// </summary>
        private string Tabla(string ProviderName)
        {
            string tabla = Tablas()
                .FirstOrDefault(t => string.Equals(t, ProviderName, StringComparison.OrdinalIgnoreCase));
            if (tabla == null)
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            return tabla;
        }

        private IEnumerable<string> Tablas()
        {
            return Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1)
                .Skip(1).Select(fila => (string)((object[])fila)[0]);
        }

        /// <summary>
        /// Column names first, then one object[] per row, at most cuantas rows (negative: all);
        /// SQL NULL becomes null so it can travel.
        /// </summary>
        private object[] Consultar(string sql, object[] valores, int cuantas)
        {
            using (SqliteCommand cmd = Comando(sql, valores))
            using (SqliteDataReader lector = cmd.ExecuteReader())
            {
                var filas = new List<object>
                {
                    Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray<object>()
                };
                while ((cuantas < 0 || filas.Count <= cuantas) && lector.Read())
                {
                    filas.Add(Enumerable.Range(0, lector.FieldCount)
                        .Select(i => lector.IsDBNull(i) ? null : lector.GetValue(i)).ToArray());
                }
                return filas.ToArray();
            }
        }

        private int Ejecutar(string sql, object[] valores)
        {
            using (SqliteCommand cmd = Comando(sql, valores))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Values are bound in order to ?1, ?2…
        /// </summary>
        private SqliteCommand Comando(string sql, object[] valores)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; valores != null && i < valores.Length; i++)
            {
                cmd.Parameters.AddWithValue("?" + (i + 1), valores[i] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
