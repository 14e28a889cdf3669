/*
 * Logs in to the application server given on the command line, then prints the login result, the
 * server's date and the result of one SQL statement, followed by each returned row with its
 * columns joined by " | ".
 */
using System;

namespace KNmPaipsBD.Example
{
    /// <summary>
    /// Plays the client program's part: example host port usuario clave "sql".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var paips = new KNmPaips();
            paips.Set_Appserver(args[0], args[1]);
            int res = paips.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
            Console.WriteLine("ProgramLogin: " + res + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + paips.BuscarFechaServidor());
            res = paips.EjecutarSQL(new object[] { args[4] }, out object filas, out error);
            Console.WriteLine("EjecutarSQL: " + res + " " + error);
            // Each item of the returned array is one row, held as an array of column values.
            foreach (object[] fila in (object[])filas)
                Console.WriteLine(string.Join(" | ", fila));
        }
    }
}
