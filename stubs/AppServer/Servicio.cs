// Stand-in for the application server: the operations of IKNmPaipsWCF for one session, on the
// SQLite database created from datos.sql. Data providers are its tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.Data.Sqlite;
using KNmPaipsBD.ServiceReference;

namespace KNmPaipsBD.AppServer
{
    public class Servicio : IKNmPaipsWCF, IDisposable
    {
        readonly SqliteConnection db;
        string usuario;
        object empresa;

        public Servicio(string conexion)
        {
            db = new SqliteConnection(conexion);
            db.Open();
        }

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a session that has logged in.
        /// </summary>
        public void Comprobar(string operacion)
        {
            if (usuario == null && operacion != nameof(ProgramLogin))
                throw new FaultException("Debe ingresar primero con ProgramLogin");
        }

        /// <summary>
        /// Runs sql with valores bound to $1, $2, ... A query returns its row count (at most max
        /// rows when max >= 0) with the rows in filas; any other statement returns the rows affected.
        /// </summary>
        int Ejecutar(string sql, IEnumerable<object> valores, int max, out object[] filas)
        {
            using var comando = db.CreateCommand();
            comando.CommandText = sql;
            int i = 0;
            foreach (var valor in valores)
                comando.Parameters.AddWithValue("$" + ++i, valor ?? DBNull.Value);
            using var lector = comando.ExecuteReader();
            var lista = new List<object>();
            while (lector.FieldCount > 0 && (max < 0 || lista.Count < max) && lector.Read())
            {
                var fila = new object[lector.FieldCount];
                for (int c = 0; c < fila.Length; c++)
                    fila[c] = lector.IsDBNull(c) ? null : lector.GetValue(c);
                lista.Add(fila);
            }
            filas = lista.ToArray();
            return lector.FieldCount > 0 ? filas.Length : lector.RecordsAffected;
        }

        static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Ejecutar("SELECT usuario FROM usuarios WHERE usuario = $1 AND clave = $2", pDataIN.Take(2), 1, out _) == 1)
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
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

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO salidas (programa, usuario, empresa, fecha) VALUES ($1, $2, $3, $4)",
                new[] { pStCodProg, usuario, empresa, DateTime.Now }, -1, out _);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo =>
                Ejecutar("SELECT ruta FROM programas WHERE codigo = $1", new[] { codigo }, 1, out var filas) == 1 ? ((object[])filas[0])[0] : "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pStError = "";
                return Ejecutar((string)pDataIN[0], pDataIN.Skip(1), -1, out pDataOUT);
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// The table names in one comma-separated string: the operation declares no known type, so
        /// an array can't travel.
        /// </summary>
        public object AS_GetProviderNames()
        {
            Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name", new object[0], -1, out var filas);
            return string.Join(",", filas.Select(fila => ((object[])fila)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Ejecutar(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Nombre(ProviderName) : CommandText, Params, Count, out var filas);
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("INSERT INTO " + Nombre(ProviderName) + " VALUES (" + string.Join(", ", fila.Select((_, i) => "$" + (i + 1))) + ")", fila, -1, out _);
                }
                catch (SqliteException)
                {
                    fallidas.Add(fila);
                }
            }
            ErrorCount = fallidas.Count;
            return ErrorCount == 0 ? null : fallidas.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params as object[] ?? new object[0], -1, out _);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Ejecutar("SELECT name FROM pragma_table_info($1)", new[] { ProviderName }, -1, out var filas);
            return filas.Select(fila => ((object[])fila)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var columna = (string)((object[])AS_GetParams(ProviderName, ref OwnerData))[0];
            Ejecutar("SELECT * FROM " + Nombre(ProviderName) + " WHERE " + Nombre(columna) + " = $1",
                new[] { Row is object[] fila ? fila[0] : Row }, 1, out var filas);
            return filas.FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }
    }
}
