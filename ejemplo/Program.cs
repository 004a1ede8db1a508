/*
 * Command-line client that logs in to the server and port in args[0] and args[1] with user args[2]
 * and key args[3], prints the server date, then runs the SQL in args[4] and prints each row or the
 * error.
 */
using System;
using System.Linq;
using KSlJurexBD;

namespace Ejemplo
{
    // Hace la parte del cliente Delphi de Kactus: servidor puerto usuario clave "select"
    class Program
    {
        static void Main(string[] args)
        {
            IKSlJurex jurex = new KSlJurex();
            jurex.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // A result of 1 means failure, with the message in error, and the program stops before
            // making any other call.
            if (jurex.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return;
            }
            Console.WriteLine(jurex.BuscarFechaServidor());

            if (jurex.EjecutarSQL(new object[] { args[4] }, out datos, out error) == 1)
                Console.WriteLine(error);
            else
                foreach (object[] fila in (object[])datos)
                    Console.WriteLine(string.Join(" | ", fila.Select(v => Convert.ToString(v))));
            ((IDisposable)jurex).Dispose();
        }
    }
}
