/*
 * Console program that drives KNmPdfna as a COM client would. It points the client at the
 * appserver and service given in the first two arguments, then logs in as the third argument and
 * stops if the login is refused. It appends any further arguments as rows of provider "Empleados"
 * and reads every row back. Last, it prints the provider names and the server's date. Dispose runs
 * in the finally block on every path.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmPdfnaBD;

namespace Example
{
    /// <summary>
    /// Hace el papel del cliente COM: Example.exe servidor servicio usuario [valores...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmPdfna vServidor = new KNmPdfna();
            try
            {
                // Fewer than three arguments raise IndexOutOfRangeException here or at the login.
                // The catch block only takes COMException, so only the finally block runs for that
                // error.
                vServidor.Set_Appserver(args[0], args[1]);

                object vDataOut;
                string vError;
                // A nonzero result means the login was refused and vError holds the reason.
                // Returning here still passes through the finally block.
                int vLogin = vServidor.ProgramLogin(new object[] { args[2] }, out vDataOut, out vError);
                Console.WriteLine("ProgramLogin: " + vLogin + " " + vError);
                if (vLogin != 0)
                {
                    return;
                }

                int vErrores;
                object vOwner = null;
                // With arguments "h:9000 KNmPdfna ana a b", the Delta sent is {"a", "b"}. With no
                // values after the user, it is an empty array.
                vServidor.AS_ApplyUpdates("Empleados", args.Skip(3).ToArray<object>(), 0, out vErrores, ref vOwner);

                int vRecs;
                object vParams = DBNull.Value;
                // A Count of -1 asks for every row. The cast assumes the result comes back as an
                // object array.
                object[] vFilas = (object[])vServidor.AS_GetRecords("Empleados", -1, out vRecs, 0, null, ref vParams, ref vOwner);
                Console.WriteLine("RecsOut: " + vRecs);
                foreach (object vFila in vFilas)
                {
                    Console.WriteLine("  " + vFila);
                }

                Console.WriteLine("Proveedores: " + vServidor.AS_GetProviderNames());
                Console.WriteLine("Fecha del servidor: " + vServidor.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                vServidor.Dispose();
            }
        }
    }
}
